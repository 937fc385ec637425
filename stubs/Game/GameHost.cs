// Stand-in helper (not part of the game) for the Combat Modes plugin's host here: boots the game
// stand-in's main menu and plays the game's side of remote players (join, leave, hits, deaths).
using System.Linq;
using Steamworks;
using UnityEngine;

public static class GameHost
{
    /// <summary>Builds the main menu in scene 0; a second call just goes back to the menu.</summary>
    public static void Boot()
    {
        if (MainMenuManager.Instance != null)
        {
            BackToMenu();
            return;
        }
        Application.version = "1.4.2";
        if (!GameInfo.Built) GameInfo.Build();
        if (SteamManager.Instance == null)
        {
            var steam = new GameObject("SteamManager");
            Object.DontDestroyOnLoad(steam);
            steam.AddComponent<SteamManager>();
        }
        GameUi.BuildMenu();
        MainMenuManager.ToggleMenu(true);
        GameLog.Print($"booted, version {Application.version}");
    }

    /// <summary>Leaves any lobby and world, and shows the main menu's first panel.</summary>
    public static void BackToMenu()
    {
        SteamManager.LeaveLobby(DisconnectReason.ClientLeave);
        PauseManager.Close();
        MainMenuManager.ToggleMenu(true);
    }

    public static Player Find(ulong steamId)
        => PlayerManager.Players.FirstOrDefault(p => p != null && !p.Despawned && p.SteamID == steamId);

    /// <summary>A remote user enters the current lobby and, with a world loaded, gets a player in it.</summary>
    public static void RemoteJoin(ulong id, string name)
    {
        SteamStandIn.SetName(id, name);
        var lobby = SteamManager.CurrentLobby;
        if (lobby == CSteamID.Nil || !SteamStandIn.RemoteJoin(lobby, id, name))
        {
            GameLog.Print($"{name} could not join: no open lobby");
            return;
        }
        if (GameWorld.Root != null && Find(id) == null) GameWorld.SpawnPlayer(id, name, false);
    }

    /// <summary>A remote user leaves the world and the lobby he is in (the owner leaving closes it).</summary>
    public static void RemoteLeave(ulong id)
    {
        GameWorld.Despawn(Find(id));
        var lobby = SteamStandIn.LobbyOf(id);
        if (lobby != CSteamID.Nil) SteamStandIn.RemoteLeave(lobby, id);
    }

    /// <summary>The attacker takes that item of his bag in hand, then the server's hit RPC runs.</summary>
    public static void Hit(ulong victim, ulong attacker, int damage, string item)
    {
        Player target = Need(victim), shooter = Need(attacker);
        if (target == null || shooter == null || Server.Instance == null) return;
        if (!string.IsNullOrEmpty(item))
        {
            string key = GameInfo.KeyOf(item);
            var held = shooter.Inventory._items.Values.FirstOrDefault(i => i != null && !i.IsDestroying && GameInfo.KeyOf(i.name) == key);
            if (held != null) shooter.Holding.Hold(held);
            else GameLog.Print($"{shooter.SteamName} has no {item}");
        }
        Vector3 from = shooter.CamObject.position, to = target.CamObject.position;
        Vector3 direction = to - from;
        if (direction.magnitude > 0f) direction = direction / direction.magnitude;
        Server.Instance.HitPlayer(target, damage, to, direction, false, shooter);
    }

    public static void Die(ulong id) => Need(id)?.Dying.ServerDie();

    public static void Move(ulong id, Vector3 position)
    {
        var player = Need(id);
        if (player == null) return;
        player.Place(position, player.transform.eulerAngles.y);
        GameLog.Print($"{player.SteamName} moved to {GameLog.Format(position)}");
    }

    public static void RequestRespawn(ulong id)
    {
        var player = Need(id);
        if (player != null && Server.Instance != null) Server.Instance.RespawnPlayer(player);
    }

    public static void RequestResurrect(ulong id)
    {
        var player = Need(id);
        if (player != null && Server.Instance != null) Server.Instance.ResurrectPlayer(player);
    }

    /// <summary>The local player's click on the death screen.</summary>
    public static void GiveUpClick() => Player.LocalPlayer?.Dying.MouseClick();

    private static Player Need(ulong id)
    {
        var player = Find(id);
        if (player == null) GameLog.Print($"no player {id} in the world");
        return player;
    }
}
