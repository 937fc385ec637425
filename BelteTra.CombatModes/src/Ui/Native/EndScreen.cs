/*
 * Draws the end-of-match overlay for both duel and arena matches using the game's widgets.
 * ToneColors turns a banner tone into the banner text colour. EndScreen shows only on the End
 * screen. Key condenses the result values it displays into a string. Build lays a dim backdrop
 * under a panel filled either with the duel banner and score line, or with the arena ranking
 * followed by replay and quit controls.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelteTra.CombatModes.Ui.Native;

internal static class ToneColors
{
    /// <summary>
    /// Good is green, Bad is red and any other tone is orange.
    /// </summary>
    public static Color Of(BannerTone tone) => tone switch
    {
        BannerTone.Good => GameInfo.GreenColor,
        BannerTone.Bad => GameInfo.RedColor,
        _ => GameInfo.OrangeColor,
    };
}

internal sealed class EndScreen : NativeScreen
{
    private const float RowHeight = 40f;
    private static readonly Color Dim = new(0f, 0f, 0f, 0.55f);

    protected override bool ShouldShow(CombatScreen screen) => screen == CombatScreen.End;

    protected override string Key()
    {
        if (CombatUiState.IsDuel)
        {
            WireState? state = CombatSession.Display;
            // The duel key holds the winner and both scores. With no state yet it is just "duel",
            // and BuildDuel then draws only the dim layer.
            return state == null ? "duel" : $"duel|{state.MatchWinner}|{state.HostScore}-{state.GuestScore}";
        }

        // The arena key lists each player's id, kills and level, plus whether this client hosts,
        // because hosting decides between a replay button and a waiting label.
        ArenaWire? arena = CombatSession.ArenaDisplay;
        return arena == null
            ? "arena"
            : $"arena|{arena.Winner}|{string.Join(",", arena.Players.Select(
                p => $"{p.SteamId}:{p.Kills}:{p.Level}"))}|{CombatSession.IsHost}";
    }

    protected override void Build(RectTransform layer)
    {
        // The dim image is added first so the panel, a later sibling, is drawn over it.
        AddDim(layer);
        if (CombatUiState.IsDuel) BuildDuel(layer);
        else BuildArena(layer);
    }

    /// <summary>The drop area has no background of its own : the banner has to read.</summary>
    private static void AddDim(RectTransform layer)
    {
        var dim = new GameObject("HTF_Dim", typeof(RectTransform));
        dim.transform.SetParent(layer, false);
        var rect = (RectTransform)dim.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // Full anchors with zero offsets stretch the dim over the whole layer; raycastTarget false
        // keeps it from catching clicks.
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        var image = dim.AddComponent<Image>();
        image.color = Dim;
        image.raycastTarget = false;
    }

    private static void BuildDuel(RectTransform layer)
    {
        WireState? state = CombatSession.Display;
        if (state == null) return;
        Side side = CombatSession.LocalSide;

        Transform panel = GameUiKit.Panel(layer, new Vector2(700f, 360f)).transform;
        // Banner text and colour both come from the match result as seen from the local side.
        GameUiKit.Fit(GameUiKit.Label(panel, HudFormatter.MatchBanner(Lang.Text, state, side), 56f,
            ToneColors.Of(HudFormatter.MatchTone(state, side)), TextAlignmentOptions.Center), 90f);

        string names = HudFormatter.ScoreLine(state, side,
            CombatUiState.NameOf(CombatUiState.LocalId), CombatUiState.OpponentName);
        GameUiKit.Fit(GameUiKit.Label(panel, names, 30f, GameUiKit.TextColor, TextAlignmentOptions.Center), 50f);

        GameUiKit.Fit(GameUiKit.Button(panel, Lang.Text.Rematch, CombatActions.Replay), 64f);
        GameUiKit.Fit(GameUiKit.Button(panel, Lang.Text.Quit, CombatActions.Quit), 64f);
    }

    private static void BuildArena(RectTransform layer)
    {
        ArenaWire? arena = CombatSession.ArenaDisplay;
        if (arena == null) return;
        IReadOnlyList<ArenaWirePlayer> ranking = ArenaHudFormatter.Ranking(arena);

        // Panel height grows by one row per player. With 4 players it starts at 330 + 4 × 40 =
        // 490.
        Transform panel = GameUiKit.Panel(layer, new Vector2(760f, 330f + ranking.Count * RowHeight)).transform;

        // Only a local win gets the good tint; any other outcome, including a loss, uses the
        // neutral orange.
        BannerTone tone = arena.Winner == CombatUiState.LocalId ? BannerTone.Good : BannerTone.Neutral;
        GameUiKit.Fit(GameUiKit.Label(panel,
            ArenaHudFormatter.EndBanner(Lang.Text, arena, CombatUiState.LocalId, CombatUiState.NameOf),
            52f, ToneColors.Of(tone), TextAlignmentOptions.Center), 84f);

        // Rank numbers start at 1, and the local player's row is green.
        for (int index = 0; index < ranking.Count; index++)
        {
            bool isMe = ranking[index].SteamId == CombatUiState.LocalId;
            Color color = isMe ? GameInfo.GreenColor : GameUiKit.TextColor;
            GameUiKit.Fit(GameUiKit.Label(panel,
                ArenaHudFormatter.Row(Lang.Text, index + 1, ranking[index], arena.Mode, CombatUiState.NameOf),
                26f, color, TextAlignmentOptions.Center), RowHeight);
        }

        // Replay is allowed only when at least ArenaRules.MinPlayers players are still listed.
        AddReplay(panel, arena.Players.Count >= ArenaRules.MinPlayers);
        GameUiKit.Fit(GameUiKit.Button(panel, Lang.Text.Quit, CombatActions.Quit), 64f);
    }

    private static void AddReplay(Transform panel, bool enoughPlayers)
    {
        // Non-hosts get a waiting label in place of the replay button.
        if (!CombatSession.IsHost)
        {
            GameUiKit.Fit(GameUiKit.Label(panel, Lang.Text.WaitingForHost, 24f, GameInfo.OrangeColor,
                TextAlignmentOptions.Center), RowHeight);
            return;
        }

        Button button = GameUiKit.Button(panel, Lang.Text.PlayAgain, CombatActions.Replay);
        // With too few players the host still sees the button but cannot press it.
        button.interactable = enoughPlayers;
        GameUiKit.Fit(button, 64f);
    }
}
