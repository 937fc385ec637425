// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine), written for the
// Combat Modes plugin's host here. Lifecycle methods are found by reflection (see FrameDriver).
using System;
using System.Collections;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject _gameObject;

    public GameObject gameObject => _gameObject;

    public Transform transform => _gameObject?.transform;

    internal override string GetName() => _gameObject != null ? _gameObject.name : "";

    internal override void SetName(string value)
    {
        if (_gameObject != null) _gameObject.name = value;
    }

    public T GetComponent<T>() => _gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

    /// <summary>OnDestroy (for behaviours), then the component is gone.</summary>
    internal virtual void DestroyComponent()
    {
        if (_destroyed) return;
        if (this is MonoBehaviour b) FrameDriver.CallOnDestroy(b);
        _destroyed = true;
    }
}

public class Behaviour : Component
{
    internal bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        set => _enabled = value;
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool _started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
            return null;
        }
        return CoroutineRunner.Start(this, routine);
    }

    internal override void DestroyComponent()
    {
        if (_destroyed) return;
        base.DestroyComponent();
        CoroutineRunner.StopAll(this);
    }
}

/// <summary>AddComponent adds the listed components first when they are missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public RequireComponent(Type requiredComponent) => Type = requiredComponent;

    internal Type Type { get; }
}
