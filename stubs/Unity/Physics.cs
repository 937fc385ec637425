// Stand-in for Unity's Physics.Raycast and RaycastHit (UnityEngine), written for the Combat Modes
// plugin's host here: rays hit horizontal ground discs that the game stand-in registers.
using System.Collections.Generic;

namespace UnityEngine;

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public float distance { get; set; }
}

public static class Physics
{
    private static readonly List<(Vector3 Center, float Radius)> Grounds = new();

    /// <summary>Stand-in helper: a horizontal ground disc at center.y.</summary>
    public static void AddGround(Vector3 center, float radius) => Grounds.Add((center, radius));

    /// <summary>Stand-in helper: removes every ground disc.</summary>
    public static void ClearGround() => Grounds.Clear();

    /// <summary>The nearest disc the ray crosses within maxDistance.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        Vector3 dir = direction.normalized;
        if (Mathf.Abs(dir.y) < 1e-6f) return false;
        bool found = false;
        foreach ((Vector3 center, float radius) in Grounds)
        {
            float t = (center.y - origin.y) / dir.y;
            if (t < 0f || t > maxDistance || (found && t >= hitInfo.distance)) continue;
            Vector3 point = origin + dir * t;
            float dx = point.x - center.x, dz = point.z - center.z;
            if (dx * dx + dz * dz > radius * radius) continue;
            hitInfo = new RaycastHit { point = new Vector3(point.x, center.y, point.z), distance = t };
            found = true;
        }
        return found;
    }
}
