/*
 * Arena action that carries only a ulong id, with no kit.
 */
namespace BelteTra.CombatModes.Core.Arena;

public sealed record Strip(ulong Id) : ArenaAction;
