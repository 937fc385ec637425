/*
 * Computes spawn positions for the arena. Ring spreads count points evenly on a horizontal circle
 * at the center's height. Farthest chooses the candidate whose nearest occupied point is farthest
 * away, comparing squared distances, which keeps the same ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BelteTra.CombatModes.Core.Arena;

public static class SpawnPicker
{
    public static IReadOnlyList<Vector3> Ring(Vector3 center, float radius, int count) =>
        Enumerable.Range(0, count)
            .Select(i =>
            {
                // With count 4 the angles are 0, π/2, π and 3π/2. A count of 0 yields an empty
                // list.
                double a = 2 * Math.PI * i / count;
                return new Vector3(center.X + radius * (float)Math.Cos(a), center.Y,
                                   center.Z + radius * (float)Math.Sin(a));
            })
            .ToList();

    /// <summary>Spawn com maior distância mínima aos ocupados; com empate, o de menor índice.</summary>
    public static int Farthest(IReadOnlyList<Vector3> candidates, IReadOnlyList<Vector3> occupied)
    {
        if (candidates.Count == 0)
            throw new ArgumentException("At least one spawn is required.", nameof(candidates));
        if (occupied.Count == 0)
            return 0;
        int bestIndex = 0;
        // Squared distances are never negative, so the first candidate always replaces this -1.
        float bestDist = -1;
        for (int i = 0; i < candidates.Count; i++)
        {
            float d = occupied.Min(o => Vector3.DistanceSquared(candidates[i], o));
            // Replaces only on a strictly greater distance, so ties keep the lower index.
            if (!(d <= bestDist))
            {
                bestDist = d;
                bestIndex = i;
            }
        }
        return bestIndex;
    }
}
