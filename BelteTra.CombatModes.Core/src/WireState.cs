namespace BelteTra.CombatModes.Core;

/// <summary>Duel state as sent over the wire.</summary>
public sealed record WireState(
    DuelPhase Phase,
    int Round,
    int HostScore,
    int GuestScore,
    int RemainingMs,      // server-computed countdown, never sent as an end timestamp
    string KitName,       // empty until the kit is rolled
    Side? LastRoundWinner,
    bool LastRoundDraw,
    Side? MatchWinner,
    bool Forfeit,         // true when MatchWinner came from a disconnect, not a score
    bool HostAtSpawnA)
{
    /// <summary>Builds the wire state from an authoritative snapshot. Remaining time is computed
    /// here, so the guest never holds, or extrapolates, an end timestamp.</summary>
    public static WireState From(DuelSnapshot s, double now) => new(
        s.Phase, s.Round, s.HostScore, s.GuestScore,
        (int)System.Math.Round(System.Math.Max(0, s.PhaseEndsAt - now) * 1000),
        s.Kit?.Name ?? "",
        s.LastRoundWinner, s.LastRoundDraw, s.MatchWinner, s.Forfeit,
        s.HostAtSpawnA);
}
