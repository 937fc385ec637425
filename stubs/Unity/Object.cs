// Stand-in for Unity's Object (UnityEngine), written for the Combat Modes plugin's host here:
// names, Unity's "a destroyed object equals null" rule, Destroy, DontDestroyOnLoad and Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0,
    HideInHierarchy = 1,
    DontSaveInEditor = 4,
    NotEditable = 8,
    DontSaveInBuild = 16,
    DontUnloadUnusedAsset = 32,
    DontSave = DontSaveInEditor | DontSaveInBuild | DontUnloadUnusedAsset,
    HideAndDontSave = HideInHierarchy | DontSave | NotEditable,
}

public class Object
{
    private static int _nextId;

    /// <summary>Every object made so far, in creation order; destroyed ones are dropped at frame end.</summary>
    internal static readonly List<Object> Live = new();

    private int _id;
    private string _name = "";
    internal bool _destroyed;

    public Object()
    {
        _id = ++_nextId;
        Live.Add(this);
    }

    public string name
    {
        get => GetName();
        set => SetName(value);
    }

    internal virtual string GetName() => _name;

    internal virtual void SetName(string value) => _name = value ?? "";

    public HideFlags hideFlags { get; set; }

    /// <summary>Unity's null: a missing reference or an object that has been destroyed.</summary>
    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = IsNull(a), bNull = IsNull(b);
        if (aNull || bNull) return aNull && bNull;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

    public override int GetHashCode() => _id;

    // ---- Destroy ----

    /// <summary>Queued until the end of the frame; outside a frame it is done at once.</summary>
    public static void Destroy(Object obj)
    {
        if (IsNull(obj)) return;
        if (FrameDriver.InFrame) FrameDriver.QueueDestroy(obj);
        else DestroyNow(obj);
    }

    internal static void DestroyNow(Object obj)
    {
        if (IsNull(obj)) return;
        switch (obj)
        {
            case GameObject go:
                go.DestroyHierarchy();
                break;
            case Transform t:
                Debug.LogError($"Can't destroy Transform component of '{t.gameObject.name}'. Destroy the GameObject instead.");
                break;
            case Component c:
                c.gameObject.RemoveComponent(c);
                c.DestroyComponent();
                break;
            default:
                obj._destroyed = true;
                break;
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (IsNull(go)) return;
        if (go.transform.parent != null)
        {
            Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            return;
        }
        go._scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
    }

    // ---- Instantiate ----

    public static T Instantiate<T>(T original, Transform parent) where T : Object
        => (T)Instantiator.Copy(original, parent, false, null, null);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => (T)Instantiator.Copy(original, parent, worldPositionStays, null, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => (T)Instantiator.Copy(original, null, false, position, rotation);

    /// <summary>A plain member-wise copy, for objects that are not GameObjects or components (assets).</summary>
    internal Object CloneAsset()
    {
        var copy = (Object)MemberwiseClone();
        copy._id = ++_nextId;
        Live.Add(copy);
        copy._name = _name + "(Clone)";
        return copy;
    }
}
