using System.Numerics;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Host;

namespace BelteTra.CombatModes.Arena;

/// Spawn points placed on the ground around the arena center.
/// The ring and the angle picking are pure (SpawnPicker); this adds the ground raycast.
internal sealed class ArenaSpawns
{
    // How many points are probed on the ring.
    private const int CandidateCount = 12;
    // At least this many points per island before trusting them, else fall back.
    private const int MinCandidates = 4;
    // The ring is drawn smaller than the arena so nobody starts at the edge or
    // over the boundary line.
    private const float RingFactor = 0.6f;
    // Where a fallback spawn is placed when no ground candidate could be found.
    private const float FallbackHeight = 2f;

    /// <summary>
    /// Never empty: Compute keeps either at least 4 grounded points or the single fallback point.
    /// </summary>
    private readonly IReadOnlyList<Vector3> _points;
    private readonly Vector3 _center;

    private ArenaSpawns(IReadOnlyList<Vector3> points, Vector3 center)
    {
        _points = points;
        _center = center;
    }

    private readonly List<(Vector3 Spot, float At)> _recent = [];

    // How long a freshly used spawn stays off-limits.
    private const float RecentSeconds = 3f;

    /// <summary>
    /// Example: radius 50 gives a ring of 12 probes at 30; fewer than 4 hits falls back to one spot
    /// 2 above the center.
    /// </summary>
    public static ArenaSpawns Compute(UnityEngine.Vector3 center, float radius)
    {
        var c = GameActions.ToNumerics(center);
        var points = new List<Vector3>();
        var ring = SpawnPicker.Ring(c, radius * RingFactor, CandidateCount);
        foreach (var probe in ring)
        {
            if (GameActions.TryGround(GameActions.ToUnity(probe), out var ground))
                points.Add(GameActions.ToNumerics(ground));
        }
        if (points.Count >= MinCandidates) return new ArenaSpawns(points, c);

        CombatModesPlugin.Log.LogWarning($"Only {points.Count} grounded spawns, using island center");
        return new ArenaSpawns([c + new Vector3(0, FallbackHeight, 0)], c);
    }

    /// Picks the spawn farthest from the others, facing the island center, and reserves it for a moment.
    public SpawnPoint PickFor(Player self, float now)
    {
        // Reservations older than 3 s are dropped first so they no longer push new spawns away.
        _recent.RemoveAll(r => now - r.At > RecentSeconds);
        var others = PlayerManager.AlivePlayers
            .Where(p => p != null && p != self)
            .Select(p => GameActions.ToNumerics(p.Transform.position))
            .Concat(_recent.Select(r => r.Spot)).ToList();
        var spot = _points[SpawnPicker.Farthest(_points, others)];
        _recent.Add((spot, now));
        return new SpawnPoint(spot, ArenaGeometry.YawTowards(spot, _center));
    }

    /// <summary>
    /// Single point at the origin for use before any island has been prepared.
    /// </summary>
    public static ArenaSpawns Empty { get; } = new([Vector3.Zero], Vector3.Zero);
}
