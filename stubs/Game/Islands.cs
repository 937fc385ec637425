// Stand-in for the host game's islands (IslandManager, OnlineIslandManager, Island), written for
// the Combat Modes plugin's host here. Island i lives in scene i + 1; the world's start island
// (index -1) is part of the world in scene 0.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class IslandManager
{
    public static int TotalIslands => 6;

    public static bool IsLoading { get; internal set; }

    public static bool IsMainIsland(byte index) => index == 0 || index == 2 || index == 3;

    /// <summary>Where island i lies (index -1: the start island).</summary>
    internal static Vector3 CentreOf(int index)
        => index < 0 ? Vector3.zero : new Vector3(1500f * (index + 1), 4f * index, 800f * -(index % 3));
}

public class Island : MonoBehaviour
{
    public const float Radius = 300f;

    public static Island CurIsland { get; internal set; }

    /// <summary>The centre of the current island, on its ground.</summary>
    public static Vector3 IslandPos { get; internal set; }

    public int Index;
}

/// <summary>Moves the whole world to another island; loading takes about a second.</summary>
public class OnlineIslandManager : MonoBehaviour
{
    private const float LoadSeconds = 1f;

    private static int _pending = -1;
    private static float _readyAt;

    public static int CurIsland { get; private set; } = -1;

    public static bool TeleportPlayers { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TpToSpecificIsland(byte index)
    {
        if (Server.Instance == null || index >= IslandManager.TotalIslands || _pending >= 0) return;
        GameLog.Print($"island teleport started: island {index}");
        _pending = index;
        _readyAt = Time.time + LoadSeconds;
        IslandManager.IsLoading = true;
        TeleportPlayers = true;
    }

    private void Update()
    {
        if (_pending < 0 || Time.time < _readyAt) return;
        int index = _pending;
        _pending = -1;
        if (CurIsland >= 0) SceneManager.UnloadSceneAsync(CurIsland + 1);
        SceneManager.LoadScene(index + 1, LoadSceneMode.Additive);
        var go = new GameObject($"Island {index}");
        SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByBuildIndex(index + 1));
        var island = go.AddComponent<Island>();
        island.Index = index;
        go.transform.position = IslandManager.CentreOf(index);
        GameWorld.UseIsland(island);
        CurIsland = index;
        var players = PlayerManager.Players;
        for (int i = 0; i < players.Count; i++)
            if (players[i] != null) players[i].Place(GameWorld.SpawnPoint(i), 0f);
        IslandManager.IsLoading = false;
        TeleportPlayers = false;
        GameLog.Print($"island {index} ready at {GameLog.Format(Island.IslandPos)}");
    }

    /// <summary>Back to no island when the world is torn down.</summary>
    internal static void Reset()
    {
        if (CurIsland >= 0) SceneManager.UnloadSceneAsync(CurIsland + 1);
        CurIsland = -1;
        _pending = -1;
        IslandManager.IsLoading = false;
        TeleportPlayers = false;
    }
}
