/*
 * Arena action that carries only a kit, with no id attached.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record RotateKit(Kit Kit) : ArenaAction;
