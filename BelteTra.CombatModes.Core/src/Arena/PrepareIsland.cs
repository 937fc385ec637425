/*
 * Arena action that carries an island number as a plain int.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record PrepareIsland(int Island) : ArenaAction;
