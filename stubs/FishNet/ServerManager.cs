// Stand-in for FishNet's ServerManager (spawning objects on the network), written for the Combat Modes
// plugin's host here. There is no network: Spawn records the object as spawned.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FishNet.Managing.Server;

public sealed class ServerManager
{
    // Weak keys: an object dropped by everyone else is forgotten with it.
    private static readonly object Marker = new();
    private readonly ConditionalWeakTable<GameObject, object> _spawned = new();

    public void Spawn(GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go), "A null or destroyed object cannot be spawned");
        _spawned.AddOrUpdate(go, Marker);
    }

    /// <summary>Stand-in helper: whether Spawn was called for this object and it is not destroyed.</summary>
    public bool IsSpawned(GameObject go) => go != null && _spawned.TryGetValue(go, out _);
}
