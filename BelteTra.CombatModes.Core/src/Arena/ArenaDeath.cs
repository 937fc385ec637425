/*
 * Arena event that carries only the ulong id of the victim.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaDeath(ulong Victim) : ArenaEvent;
