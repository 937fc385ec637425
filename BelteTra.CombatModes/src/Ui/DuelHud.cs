/*
 * Draws the duel HUD with IMGUI whenever the native HUD is not ready: a notice line, then either
 * the waiting text or a scoreboard with round clock and a phase-specific center display. Each
 * OnGUI pass rescales the GUI matrix so coordinates authored for a 1080-pixel-tall screen fit the
 * real one, and every rectangle width is given in that scaled space. Styles are built lazily on
 * the first draw, since GUI.skin may only be used inside OnGUI. At match end, rematch and quit
 * buttons call CombatActions.
 */
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using Steamworks;
using UnityEngine;
using BelteTra.CombatModes.Ui.Native;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// IMGUI fallback for the duel HUD: scoreboard, round banner and the centered
/// countdown.
/// </summary>
internal sealed class DuelHud : MonoBehaviour
{
    const float ReferenceHeight = 1080f; // GUI coordinates are authored at this height
    GUIStyle? _top, _big, _banner, _small;

    void OnGUI()
    {
        // Native combat UI active: never draw IMGUI on top of it.
        if (GameUiKit.HudReady) return;
        // IsDuelLobby also gates the arena screens, so the mode check is what keeps this HUD to
        // duels.
        if (!CombatSession.IsDuelLobby || CombatSession.Mode != GameMode.Duel) return;
        EnsureStyles();

        // Scale the authored coordinates to the actual screen height.
        var scale = Screen.height / ReferenceHeight;
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
        // Width in authored units: on a 2560x1440 screen the scale is 1.333 and width is 1920, so
        // width / 2 stays the horizontal center.
        var width = Screen.width / scale;

        DrawNotice(width);

        var s = CombatSession.Display;
        // With no wire yet, or while still waiting, only the waiting text is drawn, since the
        // scoreboard needs a wire.
        if (s == null || s.Phase == DuelPhase.Waiting)
        {
            GUI.Label(new Rect(0, 40, width, 60), HudFormatter.WaitingText(Lang.Text, s, CombatSession.LocalSide), _top!);
            return;
        }
        DrawTopBar(s, width);
        DrawCenter(s, width);
    }

    /// <summary>
    /// Extrapolates from when the wire was received, the same arithmetic CombatUiState.Remaining
    /// uses for duels.
    /// </summary>
    static double Remaining(WireState s)
        => s.RemainingMs / 1000.0 - (Time.time - CombatSession.DisplayReceivedAt);

    void DrawTopBar(WireState s, float width)
    {
        var opponent = SteamFriends.GetFriendPersonaName(CombatLobby.Opponent());
        var score = HudFormatter.ScoreLine(s, CombatSession.LocalSide, SteamFriends.GetPersonaName(), opponent);
        GUI.Box(new Rect(width / 2 - 260, 20, 520, 90), GUIContent.none);
        GUI.Label(new Rect(width / 2 - 260, 25, 520, 45), score, _top!);
        var clock = Lang.Text.RoundClockKit(s.Round, HudFormatter.Clock(Remaining(s)), s.KitName);
        GUI.Label(new Rect(width / 2 - 260, 65, 520, 40), clock, _top!);
        if (CombatControllers.LoadoutText.Length > 0)
            GUI.Label(new Rect(0, 115, width, 40), CombatControllers.LoadoutText, _small!);
    }

    void DrawCenter(WireState s, float width)
    {
        var center = new Rect(0, 380, width, 200);
        switch (s.Phase)
        {
            case DuelPhase.Countdown:
                // Countdown, RoundEnd and MatchEnd draw here; other phases leave the center empty.
                GUI.Label(center, HudFormatter.CountdownNumber(Remaining(s)).ToString(), _big!);
                break;
            case DuelPhase.RoundEnd:
                GUI.Label(center, HudFormatter.RoundBanner(Lang.Text, s, CombatSession.LocalSide), _banner!);
                break;
            case DuelPhase.MatchEnd:
                DrawMatchEnd(s, width);
                break;
        }
    }

    void DrawMatchEnd(WireState s, float width)
    {
        GUI.Label(new Rect(0, 360, width, 120), HudFormatter.MatchBanner(Lang.Text, s, CombatSession.LocalSide), _banner!);
        if (GUI.Button(new Rect(width / 2 - 220, 500, 200, 60), Lang.Text.Rematch)) CombatActions.Replay();
        if (GUI.Button(new Rect(width / 2 + 20, 500, 200, 60), Lang.Text.Quit)) CombatActions.Quit();
    }

    void DrawNotice(float width)
    {
        // The notice stays up until NoticeUntil passes; an empty notice draws nothing.
        if (Time.time > CombatSession.NoticeUntil || CombatSession.Notice.Length == 0) return;
        GUI.Label(new Rect(0, 130, width, 40), CombatSession.Notice, _top!);
    }

    void EnsureStyles()
    {
        // _top doubles as the built-once flag; the other styles copy its centering and bold
        // weight, and only _small drops back to normal weight.
        if (_top != null) return;
        _top = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold };
        _big = new GUIStyle(_top) { fontSize = 140 };
        _banner = new GUIStyle(_top) { fontSize = 60 };
        _small = new GUIStyle(_top) { fontSize = 20, fontStyle = FontStyle.Normal };
    }
}
