/*
 * Lists the arena states as an enum; Lobby is declared first, so a default ArenaPhase value is
 * Lobby.
 */
namespace BelteTra.CombatModes.Core.Arena;

public enum ArenaPhase
{
    Lobby,
    Preparing,
    Countdown,
    Playing,
    Ended
}
