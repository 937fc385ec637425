/*
 * Abstract base record shared by the hit, death, kill and tick event records.
 */
namespace BelteTra.CombatModes.Core.Arena;

public abstract record ArenaEvent;
