// Stand-in for the host game's world loading and player spawning (what its network manager does
// when a server starts or a client connects), written for the Combat Modes plugin's host here.
using System;
using System.Collections;
using System.Linq;
using Steamworks;
using UnityEngine;

internal static class GameLog
{
    public static void Print(string text) => Console.WriteLine("[Game] " + text);

    public static string Format(Vector3 v) => FormattableString.Invariant($"({v.x:F1}, {v.y:F1}, {v.z:F1})");
}

/// <summary>The loaded world: server objects, start island, players. Loads over a few frames.</summary>
internal static class GameWorld
{
    private const int SpawnFrames = 2;

    private static int _generation;

    public static GameObject Root { get; private set; }

    /// <summary>True from the start of a load until the world is torn down.</summary>
    public static bool Active { get; private set; }

    public static void Load(string name, bool asHost)
    {
        Unload();
        Active = true;
        SteamManager.Instance.StartCoroutine(LoadRoutine(name, asHost, ++_generation));
    }

    private static IEnumerator LoadRoutine(string name, bool asHost, int generation)
    {
        yield return null;
        if (generation != _generation) yield break;
        MainMenuManager.ToggleMenu(false);
        Root = new GameObject("World");
        Server.Instance = Root.AddComponent<Server>();
        ServerSettings.Instance = Root.AddComponent<ServerSettings>();
        ConnectionManager.Instance = Root.AddComponent<ConnectionManager>();
        Root.AddComponent<OnlineIslandManager>();
        var start = new GameObject("Start Island");
        start.transform.SetParent(Root.transform, false);
        var island = start.AddComponent<Island>();
        island.Index = -1;
        UseIsland(island);
        GameLog.Print($"world loaded: {name} ({(asHost ? "host" : "client")})");

        for (int i = 0; i < SpawnFrames; i++)
        {
            yield return null;
            if (generation != _generation) yield break;
        }
        SpawnPlayer(SteamUser.GetSteamID().m_SteamID, SteamFriends.GetPersonaName(), true);
        SpawnLobbyMembers();
        bool finished = SaveManager.PlayerHasFinishedTutorial();
        GameLog.Print($"tutorial asked: {finished}");
        if (!finished) SaveManager.StartTutorial();
    }

    /// <summary>A player for every member of the current lobby that has none yet.</summary>
    public static void SpawnLobbyMembers()
    {
        var lobby = SteamManager.CurrentLobby;
        if (lobby == CSteamID.Nil) return;
        int count = SteamMatchmaking.GetNumLobbyMembers(lobby);
        for (int i = 0; i < count; i++)
        {
            var member = SteamMatchmaking.GetLobbyMemberByIndex(lobby, i);
            if (GameHost.Find(member.m_SteamID) == null)
                SpawnPlayer(member.m_SteamID, SteamFriends.GetFriendPersonaName(member), false);
        }
    }

    public static Player SpawnPlayer(ulong steamId, string steamName, bool local)
    {
        if (Root == null) return null;
        var go = new GameObject(local ? "Local Player" : "Player " + steamName);
        go.transform.SetParent(Root.transform, false);
        var player = go.AddComponent<Player>();
        player.Setup(steamId, steamName, local);
        PlayerManager.Players.Add(player);
        if (local) Player.LocalPlayer = player;
        player.Place(SpawnPoint(PlayerManager.Players.Count - 1), 0f);
        GameLog.Print($"player spawned: {steamName} ({steamId}) at {GameLog.Format(player.transform.position)}, {player.Vitals.Health} health");
        return player;
    }

    public static void Despawn(Player player)
    {
        if (player == null || player.Despawned) return;
        player.Despawned = true;
        // As a network despawn: the player leaves the lists when his object is destroyed (OnDestroy),
        // at the end of the frame.
        GameLog.Print($"player removed: {player.SteamName}");
        UnityEngine.Object.Destroy(player.gameObject);
    }

    /// <summary>Spawn slot i: the island centre, then a ring of 4 m around it.</summary>
    public static Vector3 SpawnPoint(int slot)
    {
        var centre = Island.IslandPos;
        if (slot <= 0) return centre;
        float angle = slot * 60f * Mathf.Deg2Rad;
        return centre + new Vector3(Mathf.Cos(angle) * 4f, 0f, Mathf.Sin(angle) * 4f);
    }

    /// <summary>Makes an island current: its centre and ground (the start island's ground stays).</summary>
    public static void UseIsland(Island island)
    {
        Island.CurIsland = island;
        Island.IslandPos = IslandManager.CentreOf(island.Index);
        Physics.ClearGround();
        Physics.AddGround(IslandManager.CentreOf(-1), Island.Radius);
        if (island.Index >= 0) Physics.AddGround(Island.IslandPos, Island.Radius);
    }

    /// <summary>Tears the world down: players, items, islands, server objects.</summary>
    public static bool Unload()
    {
        if (!Active) return false;
        Active = false;
        _generation++;
        foreach (var player in PlayerManager.Players.ToList())
            if (player != null) UnityEngine.Object.Destroy(player.gameObject);
        PlayerManager.Players.Clear();
        Player.LocalPlayer = null;
        foreach (var item in Resources.FindObjectsOfTypeAll<Item>())
            if (!GameInfo.IsTemplate(item) && !item.IsDestroying) UnityEngine.Object.Destroy(item.gameObject);
        OnlineIslandManager.Reset();
        Physics.ClearGround();
        Island.CurIsland = null;
        Island.IslandPos = Vector3.zero;
        if (Root != null) UnityEngine.Object.Destroy(Root);
        Root = null;
        Server.Instance = null;
        ServerSettings.Instance = null;
        ConnectionManager.Instance = null;
        PauseManager.Close();
        if (DeathUI.Instance != null) DeathUI.Instance.ToggleDeathUI(false);
        SaveManager.CurServerSave = null;
        GameLog.Print("world unloaded");
        return true;
    }
}
