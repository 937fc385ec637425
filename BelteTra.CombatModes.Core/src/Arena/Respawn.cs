/*
 * Arena action with the same id-and-kit shape as Equip, yet never equal to an Equip.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record Respawn(ulong Id, Kit Kit) : ArenaAction;
