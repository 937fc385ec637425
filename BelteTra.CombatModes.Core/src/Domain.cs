/*
 * Declares the shared enums for mode, language, side, duel phase, screen, duel effect and message
 * kind, plus an interface for drawing random integers; each enum numbers its members from zero in
 * declaration order.
 */
namespace BelteTra.CombatModes.Core;

/// <summary>
/// None is declared last, so default(GameMode) is Duel, not None.
/// </summary>
public enum GameMode
{
    Duel,
    Deathmatch,
    GunGame,
    None
}

public enum Language
{
    English,
    French
}

public enum Side
{
    Host,
    Guest
}

public enum DuelPhase
{
    Waiting,
    Preparing,
    Countdown,
    Fighting,
    RoundEnd,
    MatchEnd
}

public enum CombatScreen
{
    None,
    Lobby,
    Countdown,
    Fight,
    End
}

public enum DuelEffect
{
    None,
    PrepareRound,
    StartFight,
    AnnounceRoundResult,
    AnnounceMatchResult,
    ResetToWaiting
}

public enum MessageKind
{
    Hello,
    State,
    Rematch
}

public interface IRandomSource
{
    int Next(int maxExclusive);
}
