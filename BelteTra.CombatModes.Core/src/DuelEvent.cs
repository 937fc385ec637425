namespace BelteTra.CombatModes.Core;

// Events reported by the embedding host (e.g. the C# game).
// Timestamps are supplied by the host and every value is a plain number, so the rules stay
// deterministic and can be regression-tested outside the game

// Periodic clock event, carrying the health values used for timeout judgement
// (when there is no winner, the higher health survives; if equal, the round is a draw)
public sealed record Tick(int HostHealth, int GuestHealth) : DuelEvent;

// The rematch has been requested (sent only while MatchEnd)
public sealed record RematchRequested : DuelEvent;

// Result of applying an event: the next snapshot plus the effect to realise
public sealed record DuelStep(DuelSnapshot Snapshot, DuelEffect Effect);
