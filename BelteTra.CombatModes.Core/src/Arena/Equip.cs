/*
 * Arena action pairing a ulong id with a kit to equip.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record Equip(ulong Id, Kit Kit) : ArenaAction;
