/*
 * Shows a score table during a fight while the PlayerTab input is held. Duel rows come from the
 * duel display through HudFormatter with the first row green; arena rows come from the arena
 * display ranked by ArenaHudFormatter, with the local player's row green. The key is the joined
 * row text, so any change of text rebuilds the panel while a colour-only change does not.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using UnityEngine;

namespace BelteTra.CombatModes.Ui.Native
{
    /// <summary>Tab, once in combat : everyone with their score.</summary>
    internal sealed class ScoreboardScreen : NativeScreen
    {
        private const float RowHeight = 40f;

        protected override bool ShouldShow(CombatScreen screen)
        {
            return screen == CombatScreen.Fight && TabHeld();
        }

        private static bool TabHeld()
        {
            try
            {
                UnityEngine.InputSystem.PlayerInput input = GameInfo.Input;
                // A failure while reading input, such as no "PlayerTab" action, counts as not held
                // rather than breaking the screen.
                return input != null && input.actions["PlayerTab"].IsPressed();
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        protected override string Key() =>
            string.Join("\n", Rows().Select(r => r.Text));

        protected override void Build(RectTransform layer)
        {
            IReadOnlyList<(string Text, Color Color)> rows = Rows();
            // Height is 130 plus 40 per row: four rows give 130 + 4 × 40 = 290.
            Transform panel = GameUiKit.Panel(layer, new Vector2(720f, 130f + rows.Count * RowHeight)).transform;

            string title = CombatUiState.IsDuel ? Lang.Text.DuelTitle : Lang.Text.Scoreboard;
            GameUiKit.Fit(GameUiKit.Label(panel, title, 40f, GameUiKit.TextColor), 60f);

            foreach ((string text, Color color) in rows)
            {
                GameUiKit.Fit(GameUiKit.Label(panel, text, 26f, color), RowHeight);
            }
        }

        private static IReadOnlyList<(string Text, Color Color)> Rows()
        {
            if (CombatUiState.IsDuel)
            {
                WireState display = CombatSession.Display;
                // Before any duel state has arrived the table is empty and the panel shows only
                // its title.
                if (display == null) return new List<(string, Color)>();
                // The first row is drawn in green.
                return HudFormatter.ScoreboardRows(
                    Lang.Text, display, CombatSession.LocalSide,
                    CombatUiState.NameOf(CombatUiState.LocalId), CombatUiState.OpponentName)
                    .Select((text, i) => (text, i == 0 ? GameInfo.GreenColor : GameUiKit.TextColor)).ToList();
            }

            ArenaWire wire = CombatSession.ArenaDisplay;
            if (wire == null) return new List<(string, Color)>();
            // Ranks start at 1 for the first entry of the ranking, and ranking order is the order
            // drawn.
            return ArenaHudFormatter.Ranking(wire)
                .Select((p, i) => (
                    ArenaHudFormatter.Row(Lang.Text, i + 1, p, wire.Mode, CombatUiState.NameOf),
                    p.SteamId == CombatUiState.LocalId ? GameInfo.GreenColor : GameUiKit.TextColor))
                .ToList();
        }
    }
}
