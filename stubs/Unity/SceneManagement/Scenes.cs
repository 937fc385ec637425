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
    public int Handle;
    public int BuildIndex;
    public string Name;
    public bool Loaded = true;
}

public struct Scene
{
    private readonly SceneData _data;

    internal Scene(SceneData data) => _data = data;

    public int handle => _data?.Handle ?? 0;

    public int buildIndex => _data?.BuildIndex ?? -1;

    public string name => _data?.Name;

    public bool isLoaded => _data != null && _data.Loaded;

    public bool IsValid() => _data != null && _data.Loaded;

    internal SceneData Data => _data;

    /// <summary>Root objects of this scene, in creation order.</summary>
    public GameObject[] GetRootGameObjects()
    {
        SceneData data = _data;
        return Object.Live.OfType<GameObject>()
            .Where(g => !g._destroyed && g.transform.parent == null && g._scene == data).ToArray();
    }

    public static bool operator ==(Scene a, Scene b) => a._data == b._data;
    public static bool operator !=(Scene a, Scene b) => a._data != b._data;
    public override bool Equals(object other) => other is Scene s && s._data == _data;
    public override int GetHashCode() => handle;
}

public static class SceneManager
{
    private static int _nextHandle;
    private static readonly List<SceneData> Loaded = new();
    private static SceneData _active;

    static SceneManager()
    {
        DontDestroyOnLoadScene = NewScene(-1, "DontDestroyOnLoad");
        _active = NewScene(0, SceneName(0));
        Loaded.Add(_active);
    }

    internal static SceneData DontDestroyOnLoadScene { get; }

    internal static SceneData ActiveData => _active;

    /// <summary>Loaded scenes, not counting DontDestroyOnLoad.</summary>
    public static int sceneCount => Loaded.Count;

    public static Scene GetSceneAt(int index) => new(Loaded[index]);

    public static Scene GetActiveScene() => new(_active);

    public static bool SetActiveScene(Scene scene)
    {
        if (!scene.IsValid() || !Loaded.Contains(scene.Data)) return false;
        _active = scene.Data;
        return true;
    }

    public static Scene GetSceneByBuildIndex(int buildIndex) => new(Loaded.FirstOrDefault(s => s.BuildIndex == buildIndex));

    /// <summary>Single unloads every loaded scene (destroying its objects, not DontDestroyOnLoad ones)
    /// and makes the new scene active; Additive adds it.</summary>
    public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
    {
        SceneData scene = NewScene(sceneBuildIndex, SceneName(sceneBuildIndex));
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
        => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
        if (!scene.IsValid() || !Loaded.Contains(scene.Data)) return null;
        if (Loaded.Count == 1)
        {
            Debug.LogError("Unloading the last loaded scene is not supported.");
            return null;
        }
        Unload(scene.Data);
        Loaded.Remove(scene.Data);
        if (_active == scene.Data) _active = Loaded[0];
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

    private static void Unload(SceneData scene)
    {
        foreach (GameObject root in new Scene(scene).GetRootGameObjects()) Object.DestroyNow(root);
        scene.Loaded = false;
    }

    private static SceneData NewScene(int buildIndex, string name)
        => new() { Handle = ++_nextHandle, BuildIndex = buildIndex, Name = name };

    private static string SceneName(int buildIndex) => $"Scene{buildIndex}";
}
