/*
 * Bundles one arena snapshot with a read-only list of arena actions.
 */
using System.Collections.Generic;

namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaStep(ArenaSnapshot Snapshot, IReadOnlyList<ArenaAction> Actions);
