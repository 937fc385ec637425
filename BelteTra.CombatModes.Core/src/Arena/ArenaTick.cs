/*
 * Arena event with no data, so any two instances compare equal.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaTick : ArenaEvent;
