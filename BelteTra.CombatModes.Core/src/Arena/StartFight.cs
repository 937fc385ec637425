/*
 * Arena action with no data, so all instances compare equal.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record StartFight : ArenaAction;
