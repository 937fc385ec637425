// Stand-in for Unity's GameObject (UnityEngine), written for the Combat Modes plugin's host here:
// components (Awake at AddComponent), activity, scene membership and component look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> _components = new();
    private bool _activeSelf = true;
    private string _goName = "";
    /// <summary>The scene of a root object; a child reports its root's.</summary>
    internal SceneData _scene;

    public GameObject(string name) : this(name, Type.EmptyTypes) { }

    public GameObject(string name, params Type[] components)
    {
        _goName = name ?? "";
        _scene = SceneManager.ActiveData;
        bool rect = components.Any(t => t == typeof(RectTransform));
        Attach(rect ? new RectTransform() : new Transform());
        foreach (Type type in components)
            if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
    }

    /// <summary>Used by Instantiate, which makes the transform and components itself.</summary>
    internal GameObject(string name, bool bare)
    {
        _goName = name;
        _scene = SceneManager.ActiveData;
    }

    internal override string GetName() => _goName;

    internal override void SetName(string value) => _goName = value ?? "";

    public Transform transform { get; private set; }

    public bool activeSelf => _activeSelf;

    public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the object's
    /// behaviours when its activity changes.
    /// </summary>
    public void SetActive(bool value) => _activeSelf = value;

    public Scene scene => new Scene(transform.root.gameObject._scene);

    // ---- Components ----

    internal void Attach(Component c)
    {
        c._gameObject = this;
        if (c is Transform t)
        {
            transform = t;
            _components.Insert(0, t);
        }
        else _components.Add(c);
        if (c is MonoBehaviour b) FrameDriver.Register(b);
    }

    internal void RemoveComponent(Component c) => _components.Remove(c);

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
        {
            Debug.LogError($"AddComponent: '{componentType}' is not a component type that can be added.");
            return null;
        }
        if (componentType == typeof(RectTransform)) return MakeRectTransform();
        if (componentType == typeof(Transform)) return transform;

        foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            if (require.Type != null && GetComponent(require.Type) == null) AddComponent(require.Type);

        var component = (Component)Activator.CreateInstance(componentType, nonPublic: true);
        Attach(component);
        // Awake runs at once in this stub, even on an inactive object; Unity holds Awake back
        // until the object first becomes active.
        if (component is MonoBehaviour b) FrameDriver.CallAwake(b);
        return component;
    }

    /// <summary>Adding a RectTransform replaces the plain Transform, keeping place and children.</summary>
    private RectTransform MakeRectTransform()
    {
        if (transform is RectTransform existing) return existing;
        Transform old = transform;
        var rect = new RectTransform();
        rect.TakeOver(old);
        _components.Remove(old);
        Attach(rect);
        old._destroyed = true;
        return rect;
    }

    public T GetComponent<T>()
    {
        foreach (Component c in _components)
            if (c is T found) return found;
        return default;
    }

    public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        foreach (T c in Descend<T>(includeInactive)) return c;
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive) => Descend<T>(includeInactive).ToArray();

    /// <summary>Depth first, this object first; inactive objects are skipped unless asked for.</summary>
    private IEnumerable<T> Descend<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) yield break;
        foreach (Component c in _components.ToList())
            if (c is T found) yield return found;
        foreach (Transform child in transform.Children.ToList())
            foreach (T found in child.gameObject.Descend<T>(includeInactive))
                yield return found;
    }

    // ---- Destruction ----

    internal void DestroyHierarchy()
    {
        if (_destroyed) return;
        foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyHierarchy();
        foreach (Component c in _components.ToList())
            if (c is not Transform) c.DestroyComponent();
        transform.Detach();
        transform._destroyed = true;
        _destroyed = true;
    }
}
