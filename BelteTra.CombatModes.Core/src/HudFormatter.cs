/*
 * Builds HUD strings and banner tones from a WireState as seen by the local side. Scores are
 * looked up by side, so the local player's number is always written first, and the localized words
 * come from UiText.
 */
using System.Collections.Generic;

namespace BelteTra.CombatModes.Core;

public static class HudFormatter
{
    public static string Clock(double seconds)
    {
        // Rounds up and clamps at zero. For example, 125.2 becomes 126, shown as "2:06", and a
        // negative time shows "0:00".
        int s = (int)System.Math.Ceiling(System.Math.Max(0, seconds));
        return string.Format("{0}:{1:00}", s / 60, s % 60);
    }

    /// <summary>
    /// Uses the same rounding as Clock, so 2.1 seconds left shows 3.
    /// </summary>
    public static int CountdownNumber(double seconds) =>
        (int)System.Math.Ceiling(System.Math.Max(0, seconds));

    public static string ScoreLine(WireState s, Side local, string localName, string opponentName) =>
        string.Format("{0} {1} - {2} {3}", localName, Score(s, local), Score(s, local.Other()), opponentName);

    private static int Score(WireState s, Side side) => side == Side.Host ? s.HostScore : s.GuestScore;

    public static string RoundBanner(UiText t, WireState s, Side local)
    {
        // A missing round winner is shown as a draw, even when LastRoundDraw is false.
        if (s.LastRoundDraw || s.LastRoundWinner is null)
        {
            return t.RoundDraw;
        }

        return s.LastRoundWinner == local ? t.RoundWon : t.RoundLost;
    }

    public static string MatchBanner(UiText t, WireState s, Side local) =>
        string.Format("{0} {1} - {2}",
            s.MatchWinner == local ? t.Victory : t.Defeat,
            Score(s, local),
            Score(s, local.Other()));

    /// <summary>
    /// Only this method tolerates a null state, and in that case it shows just the waiting text.
    /// </summary>
    public static string WaitingText(UiText t, WireState s, Side local) =>
        s is not null && s.Forfeit && s.MatchWinner == local
            ? t.ForfeitWin + " " + t.WaitingForOpponent
            : t.WaitingForOpponent;

    public static BannerTone RoundTone(WireState s, Side local)
    {
        if (s.LastRoundDraw || s.LastRoundWinner is null)
        {
            return BannerTone.Neutral;
        }
        return s.LastRoundWinner == local ? BannerTone.Good : BannerTone.Bad;
    }

    /// <summary>
    /// There is no draw case here: any MatchWinner other than the local side gives Bad.
    /// </summary>
    public static BannerTone MatchTone(WireState s, Side local) =>
        s.MatchWinner == local ? BannerTone.Good : BannerTone.Bad;

    public static IReadOnlyList<string> ScoreboardRows(UiText t, WireState s, Side local,
        string localName, string opponentName) => new[]
    {
        localName + " — " + t.Rounds(Score(s, local)),
        opponentName + " — " + t.Rounds(Score(s, local.Other())),
        t.RoundKit(s.Round, s.KitName),
    };
}
