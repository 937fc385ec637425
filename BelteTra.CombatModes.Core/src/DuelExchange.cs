namespace BelteTra.CombatModes.Core;

/// <summary>
/// Aktueller Zustand eines Duells zum Anzeigen.
/// </summary>
public sealed record DuelSnapshot(
    DuelPhase Phase,
    int Round,
    int HostScore,
    int GuestScore,
    double PhaseEndsAt,
    Kit Kit,
    Side? LastRoundWinner,
    bool LastRoundDraw,
    Side? MatchWinner,
    bool Forfeit,
    bool HostAtSpawnA,
    double RoundDecidedAt,
    int Island)
{
    /// <summary>
    /// Kit is null until a match has started, so anything reading Initial must not use it.
    /// </summary>
    public static DuelSnapshot Initial { get; } = new(
        DuelPhase.Waiting, 0, 0, 0, 0, null!,
        null, false, null, false, HostAtSpawnA: true, RoundDecidedAt: 0, Island: 0);

    /// <summary>
    /// Every side other than Host counts as the guest.
    /// </summary>
    public int ScoreOf(Side side) => side == Side.Host ? HostScore : GuestScore;
}

/// <summary>
/// Ereignisse, die von aussen in das Duell hineingehen.
/// </summary>
public abstract record DuelEvent;

/// <summary>
/// This event carries no side, because it applies to the match as a whole.
/// </summary>
public sealed record PlayersReady : DuelEvent;
/// <summary>
/// The side that leaves is the one that drops out.
/// </summary>
public sealed record PlayerLeft(Side Side) : DuelEvent;
/// <summary>
/// Holds the side of the player who died, not the side that wins the round.
/// </summary>
public sealed record PlayerDied(Side Side) : DuelEvent;
