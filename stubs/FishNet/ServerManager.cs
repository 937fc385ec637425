// Stand-in for FishNet's ServerManager (spawning objects on the network), written for the Combat Modes
// plugin's host here. There is no network: Spawn only refuses a null or destroyed object.
using System;
using UnityEngine;

namespace FishNet.Managing.Server;

public sealed class ServerManager
{
    public void Spawn(GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go), "A null or destroyed object cannot be spawned");
    }
}
