// Stand-in for the host game's servers and saves (SaveManager, SaveSystem, ServerSave,
// Difficulty), written for the Combat Modes plugin's host here. Saves live in memory.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public enum Difficulty
{
    NORMAL,
}

public class ServerSave
{
    public string Name;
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
            ? new ServerSave { Name = name }
            : saved;
        SaveServer();
        GameLog.Print($"creating server {name} ({difficulty}, public={isPublic})");
        GameWorld.Load(name, true);
    }

    /// <summary>Where the game resets its per-server session state before a server starts; none of
    /// that state is kept here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnServerLoaded()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool PlayerHasFinishedTutorial() => TutorialFinished;

    internal static void StartTutorial() => GameLog.Print("tutorial started");
}
