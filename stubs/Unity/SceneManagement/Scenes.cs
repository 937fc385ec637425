// Stand-in for Unity's scenes (UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode),
// written for the Combat Modes plugin's host here. Loads are synchronous; scene 0 is loaded at boot.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single,
    Additive,
}

/// <summary>One loaded scene instance (a Scene value is a handle to it).</summary>
internal sealed class SceneData
{
    public int BuildIndex;
    public bool Loaded = true;
}

public struct Scene
{
    private readonly SceneData _data;

    internal Scene(SceneData data) => _data = data;

    public int buildIndex => _data?.BuildIndex ?? -1;

    public bool IsValid() => _data != null && _data.Loaded;

    internal SceneData Data => _data;
}

public static class SceneManager
{
    private static readonly List<SceneData> Loaded = new();
    private static SceneData _active;

    static SceneManager()
    {
        DontDestroyOnLoadScene = NewScene(-1);
        _active = NewScene(0);
        Loaded.Add(_active);
    }

    internal static SceneData DontDestroyOnLoadScene { get; }

    internal static SceneData ActiveData => _active;

    public static Scene GetSceneByBuildIndex(int buildIndex) => new(Loaded.FirstOrDefault(s => s.BuildIndex == buildIndex));

    /// <summary>Single unloads every loaded scene (destroying its objects, not DontDestroyOnLoad ones)
    /// and makes the new scene active; Additive adds it.</summary>
    public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
    {
        SceneData scene = NewScene(sceneBuildIndex);
        if (mode == LoadSceneMode.Single)
        {
            foreach (SceneData old in Loaded.ToList()) Unload(old);
            Loaded.Clear();
            _active = scene;
        }
        Loaded.Add(scene);
    }

    /// <summary>Destroys the scene's objects; null when no such scene is loaded or it is the last one.</summary>
    public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
    {
        SceneData scene = GetSceneByBuildIndex(sceneBuildIndex).Data;
        if (scene == null) return null;
        if (Loaded.Count == 1)
        {
            Debug.LogError("Unloading the last loaded scene is not supported.");
            return null;
        }
        Unload(scene);
        Loaded.Remove(scene);
        if (_active == scene) _active = Loaded[0];
        return new AsyncOperation();
    }

    public static void MoveGameObjectToScene(GameObject go, Scene scene)
    {
        if (go == null || !scene.IsValid()) return;
        if (go.transform.parent != null)
        {
            Debug.LogError("Gameobject is not a root in a scene");
            return;
        }
        go._scene = scene.Data;
    }

    /// <summary>Destroys the scene's root objects, in creation order.</summary>
    private static void Unload(SceneData scene)
    {
        foreach (GameObject root in Object.Live.OfType<GameObject>()
                     .Where(g => !g._destroyed && g.transform.parent == null && g._scene == scene).ToArray())
            Object.DestroyNow(root);
        scene.Loaded = false;
    }

    private static SceneData NewScene(int buildIndex) => new() { BuildIndex = buildIndex };
}
