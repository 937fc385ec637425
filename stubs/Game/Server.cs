// Stand-in for the host game's server side (Server with its RPCs, ServerSettings,
// ConnectionManager), written for the Combat Modes plugin's host here.
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;

public class Server : MonoBehaviour
{
    public static Server Instance { get; internal set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TeleportPlayer(Player player, Vector3 position, float yaw)
    {
        if (player == null) return;
        player.Place(position, yaw);
        GameLog.Print($"teleported {player.SteamName} to {GameLog.Format(position)}");
    }

    /// <summary>A client's respawn request; runs the server side below.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RespawnPlayer(Player player) => RpcLogic___RespawnPlayer___2210451296(player);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResurrectPlayer(Player player) => RpcLogic___ResurrectPlayer___2247010027(player);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitPlayer(Player victim, int damage, Vector3 point, Vector3 direction, bool headshot, Player attacker)
        => RpcLogic___HitPlayer___2449261505(victim, damage, point, direction, headshot, attacker);

    /// <summary>Brings a dead player back at the world spawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RpcLogic___RespawnPlayer___2210451296(Player player)
    {
        if (player == null || !player.Dying.IsDead) return;
        player.Place(GameWorld.SpawnPoint(PlayerManager.Players.IndexOf(player)), 0f);
        GameLog.Print($"{player.SteamName} respawned at {GameLog.Format(player.transform.position)}");
        player.Vitals.ServerResetVitals();
    }

    /// <summary>Brings a dead player back where his corpse lies, using the corpse up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RpcLogic___ResurrectPlayer___2247010027(Player player)
    {
        if (player == null || !player.Dying.IsDead) return;
        var corpse = player.Dying.DeadPlayer;
        if (corpse != null)
        {
            player.Place(corpse.transform.position, player.transform.eulerAngles.y);
            corpse.DestroyItem(1);
        }
        GameLog.Print($"{player.SteamName} resurrected at {GameLog.Format(player.transform.position)}");
        player.Vitals.ServerResetVitals();
    }

    /// <summary>A hit on a player: damage applies only with friendly fire on, never to the dead.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RpcLogic___HitPlayer___2449261505(Player victim, int damage, Vector3 point, Vector3 direction, bool headshot, Player attacker)
    {
        if (victim == null || victim.Dying.IsDead) return;
        if (ServerSettings.Instance == null || !ServerSettings.Instance.FriendlyFire)
        {
            GameLog.Print($"hit on {victim.SteamName} ignored (friendly fire off)");
            return;
        }
        victim.Vitals.TakeDamage(headshot ? damage * 2 : damage);
    }
}

public class ServerSettings : MonoBehaviour
{
    public static ServerSettings Instance { get; internal set; }

    public bool FriendlyFire { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleFriendlyFire(bool on)
    {
        FriendlyFire = on;
        GameLog.Print($"friendly fire {(on ? "on" : "off")}");
    }
}

public class ConnectionManager : MonoBehaviour
{
    public static ConnectionManager Instance { get; internal set; }

    /// <summary>Disconnects that user: his player leaves the world and he leaves the lobby.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KickSteamUserIfConnected(CSteamID steamId)
    {
        var player = GameHost.Find(steamId.m_SteamID);
        if (player == null || player == Player.LocalPlayer) return;
        string name = player.SteamName;
        GameWorld.Despawn(player);
        if (SteamManager.CurrentLobby != CSteamID.Nil) SteamStandIn.RemoteLeave(SteamManager.CurrentLobby, steamId.m_SteamID);
        GameLog.Print($"kicked {name}");
    }
}
