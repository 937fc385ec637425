// Stand-in for FishNet's InstanceFinder (the static access to the network managers), written for the
// Combat Modes plugin's host here.
using FishNet.Managing.Server;

namespace FishNet;

public static class InstanceFinder
{
    public static ServerManager ServerManager { get; } = new();
}
