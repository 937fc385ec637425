// Stand-in for the host game's servers and saves (SaveManager, SaveSystem, ServerSave,
// Difficulty), written for the Combat Modes plugin's host here. Saves live in memory.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum Difficulty
{
    EASY,
    NORMAL,
    HARD,
}

public class ServerSave
{
    public string Name;
    public bool IsPublic;
    public Difficulty Difficulty;
    public float CreatedAt;
}

public static class SaveSystem
{
    /// <summary>What has been written, by server name.</summary>
    internal static readonly Dictionary<string, ServerSave> Store = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DeleteServer(string name)
    {
        if (name == null || !Store.Remove(name)) return;
        SaveManager.ServerSaves.RemoveAll(s => s.Name == name);
        GameLog.Print($"save deleted: {name}");
    }
}

public static class SaveManager
{
    public static List<ServerSave> ServerSaves { get; } = new();

    public static ServerSave CurServerSave { get; internal set; }

    /// <summary>Profile state: whether the local player went through the tutorial.</summary>
    public static bool TutorialFinished { get; set; }

    public static bool TutorialRunning { get; private set; }

    /// <summary>Servers started since boot, and when the last one started.</summary>
    public static int ServersLoaded { get; private set; }

    public static float LastServerLoadTime { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadAllServers()
    {
        ServerSaves.Clear();
        ServerSaves.AddRange(SaveSystem.Store.Values.OrderBy(s => s.Name));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveServer()
    {
        if (CurServerSave == null) return;
        SaveSystem.Store[CurServerSave.Name] = CurServerSave;
        GameLog.Print($"save written: {CurServerSave.Name}");
    }

    /// <summary>Starts a new server from the menu: the save is made and written, then the world loads
    /// over the next frames.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CreateServer(string name, bool isNew, bool isPublic, Difficulty difficulty)
    {
        CurServerSave = isNew || !SaveSystem.Store.TryGetValue(name, out var saved)
            ? new ServerSave { Name = name, IsPublic = isPublic, Difficulty = difficulty, CreatedAt = Time.time }
            : saved;
        SaveServer();
        GameLog.Print($"creating server {name} ({difficulty}, public={isPublic})");
        GameWorld.Load(name, true);
    }

    /// <summary>Resets the per-server session state before a server starts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnServerLoaded()
    {
        ServersLoaded++;
        LastServerLoadTime = Time.time;
        TutorialRunning = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool PlayerHasFinishedTutorial() => TutorialFinished;

    internal static void StartTutorial()
    {
        TutorialRunning = true;
        GameLog.Print("tutorial started");
    }
}
