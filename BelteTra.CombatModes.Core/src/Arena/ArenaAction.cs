/*
 * Abstract base record from which the arena action records derive, giving them one shared type.
 */
namespace BelteTra.CombatModes.Core.Arena;

public abstract record ArenaAction;
