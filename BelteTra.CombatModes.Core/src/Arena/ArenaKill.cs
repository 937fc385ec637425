/*
 * Arena event pairing killer and victim ids with a weapon name string.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaKill(ulong Killer, ulong Victim, string Weapon) : ArenaEvent;
