/*
 * Arena action that carries a single ulong winner id.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record EndGame(ulong Winner) : ArenaAction;
