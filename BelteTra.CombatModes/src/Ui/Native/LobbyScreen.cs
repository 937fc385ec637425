/*
 * Draws the waiting room for the Lobby combat screen: a panel with a title, one row per player, a
 * status line or start button, and a quit button. Key joins title, names, host flag and start
 * readiness, so the base class rebuilds the panel whenever any of them changes. In a duel the rows
 * are the local player and the opponent with a waiting status; otherwise the rows come from the
 * arena display and only the host gets a start button.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using UnityEngine;
using UnityEngine.UI;
using BelteTra.CombatModes.Core.Arena;

namespace BelteTra.CombatModes.Ui.Native
{
    /// <summary>
    /// Shown while waiting for the other players (and for the host to start).
    /// Works for the two modes : one fixed side each in a duel, an open roster otherwise.
    /// </summary>
    internal sealed class LobbyScreen : NativeScreen
    {
        private const float RowHeight = 44f;

        protected override bool ShouldShow(CombatScreen screen) => screen == CombatScreen.Lobby;

        protected override string Key() =>
            $"{Title()}|{string.Join(",", Names())}|{CombatSession.IsHost}|{CanStart()}";

        protected override void Build(RectTransform layer)
        {
            IReadOnlyList<string> names = Names();
            // The panel grows by one RowHeight per name: with three names it is 300 + 3 × 44 = 432
            // high.
            Transform panel = GameUiKit.Panel(layer, new Vector2(640f, 300f + names.Count * RowHeight)).transform;

            GameUiKit.Fit(GameUiKit.Label(panel, Title(), 40f, GameUiKit.TextColor), 60f);
            foreach (string name in names)
            {
                GameUiKit.Fit(GameUiKit.Label(panel, name, 28f, GameUiKit.TextColor), RowHeight);
            }

            AddStatusOrStart(panel);
            GameUiKit.Fit(GameUiKit.Button(panel, Lang.Text.Quit, CombatActions.Quit), 64f);
        }

        private static void AddStatusOrStart(Transform panel)
        {
            if (CombatUiState.IsDuel)
            {
                string status = HudFormatter.WaitingText(Lang.Text, CombatSession.Display, CombatSession.LocalSide);
                GameUiKit.Fit(GameUiKit.Label(panel, status, 24f, GameInfo.OrangeColor), 40f);
                return;
            }

            if (!CombatSession.IsHost)
            {
                GameUiKit.Fit(GameUiKit.Label(panel, Lang.Text.WaitingForHost, 24f, GameInfo.OrangeColor), 40f);
                return;
            }

            // Start runs the replay action; the button always shows for the host but stays
            // disabled until enough players are present.
            Button start = GameUiKit.Button(panel, Lang.Text.Start, CombatActions.Replay);
            start.interactable = CanStart();
            GameUiKit.Fit(start, 64f);
        }

        private static string Title()
        {
            if (CombatUiState.IsDuel) return Lang.Text.DuelTitle;
            int players = CombatSession.ArenaDisplay?.Players.Count ?? 0;
            return Lang.Text.LobbyTitle(Lang.Text.ModeLabel(CombatSession.Mode), players, ArenaSettings.MaxPlayers);
        }

        /// <summary>
        /// With no arena display yet the count is zero, so starting stays disabled.
        /// </summary>
        private static bool CanStart() => (CombatSession.ArenaDisplay?.Players.Count ?? 0) >= ArenaRules.MinPlayers;

        private static IReadOnlyList<string> Names()
        {
            ulong owner = CombatUiState.OwnerId;
            // A Nil opponent id is dropped, so a duel lobby waiting for its second player lists
            // only one name.
            IEnumerable<ulong> ids = CombatUiState.IsDuel
                ? new[] { CombatUiState.LocalId, CombatLobby.Opponent().m_SteamID }.Where(id => id != Steamworks.CSteamID.Nil.m_SteamID)
                : CombatSession.ArenaDisplay?.Players.Select(p => p.SteamId) ?? Enumerable.Empty<ulong>();
            // The lobby owner's name gets the host suffix, whichever mode is running.
            return ids.Select(id => id == owner ? CombatUiState.NameOf(id) + Lang.Text.HostSuffix : CombatUiState.NameOf(id)).ToList();
        }
    }
}
