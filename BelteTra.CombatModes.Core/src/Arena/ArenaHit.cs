/*
 * Arena event that carries only the ulong id of the attacker.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaHit(ulong Attacker) : ArenaEvent;
