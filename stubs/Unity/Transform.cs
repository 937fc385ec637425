// Stand-in for Unity's Transform and RectTransform (UnityEngine), written for the Combat Modes
// plugin's host here: the hierarchy, sibling order, local/world placement and UI rectangles.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    private Transform _parent;
    private readonly List<Transform> _children = new();
    private Vector3 _localPosition = Vector3.zero;
    private Quaternion _localRotation = Quaternion.identity;
    private Vector3 _localScale = Vector3.one;

    internal IReadOnlyList<Transform> Children => _children;

    // ---- Hierarchy ----

    public Transform parent => _parent;

    public Transform root
    {
        get
        {
            Transform t = this;
            while (t._parent != null) t = t._parent;
            return t;
        }
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, _parent)) return;
        Vector3 worldPos = position;
        Quaternion worldRot = rotation;
        Detach();
        _parent = p;
        p?._children.Add(this);
        // With worldPositionStays this stub restores only world position and rotation, while Unity
        // also changes the local scale to keep the world scale.
        if (worldPositionStays)
        {
            position = worldPos;
            rotation = worldRot;
        }
    }

    /// <summary>Leaves the parent without touching local placement; a root keeps the scene it had as a child.</summary>
    internal void Detach()
    {
        if (_parent == null) return;
        gameObject._scene = root.gameObject._scene;
        _parent._children.Remove(this);
        _parent = null;
    }

    public int childCount => _children.Count;

    /// <summary>
    /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
    /// Unity throws a UnityException.
    /// </summary>
    public Transform GetChild(int index) => _children[index];

    /// <summary>
    /// A root always gives 0 in this stub, unlike Unity, which gives its index among the scene's
    /// root objects.
    /// </summary>
    public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        // On a root this stub does nothing, unlike Unity, which reorders the scene's root objects.
        if (_parent == null) return;
        List<Transform> list = _parent._children;
        list.Remove(this);
        list.Insert(Mathf.Clamp(index, 0, list.Count), this);
    }

    /// <summary>Enumerates a copy of the children, so the loop may destroy or move them.</summary>
    public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

    // ---- Placement ----

    public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

    public Vector3 localScale { get => _localScale; set => _localScale = value; }

    public Vector3 position
    {
        get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
        set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 eulerAngles => rotation.eulerAngles;

    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 local)
    {
        Vector3 inParent = _localRotation * Vector3.Scale(_localScale, local) + _localPosition;
        return _parent == null ? inParent : _parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 world)
    {
        Vector3 inParent = _parent == null ? world : _parent.InverseTransformPoint(world);
        Vector3 unrotated = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
        return new Vector3(Div(unrotated.x, _localScale.x), Div(unrotated.y, _localScale.y), Div(unrotated.z, _localScale.z));
    }

    private static float Div(float a, float b) => b == 0f ? 0f : a / b;

    /// <summary>Copies the local placement (used by Instantiate).</summary>
    internal virtual void CopyFrom(Transform source)
    {
        _localPosition = source._localPosition;
        _localRotation = source._localRotation;
        _localScale = source._localScale;
    }

    /// <summary>Takes the place of a plain Transform that a RectTransform replaces.</summary>
    internal void TakeOver(Transform old)
    {
        CopyFrom(old);
        _parent = old._parent;
        if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
        foreach (Transform child in old._children)
        {
            child._parent = this;
            _children.Add(child);
        }
        old._children.Clear();
        old._parent = null;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);

    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);

    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);

    public Vector2 anchoredPosition { get; set; } = Vector2.zero;

    public Vector2 sizeDelta { get; set; } = new(100f, 100f);

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            Vector2 change = value - offsetMin;
            sizeDelta -= change;
            anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            Vector2 change = value - offsetMax;
            sizeDelta += change;
            anchoredPosition += Vector2.Scale(change, pivot);
        }
    }

    /// <summary>The rectangle in local space, sized from sizeDelta (parent sizes are not laid out here).</summary>
    public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    internal override void CopyFrom(Transform source)
    {
        base.CopyFrom(source);
        if (source is not RectTransform r) return;
        anchorMin = r.anchorMin;
        anchorMax = r.anchorMax;
        pivot = r.pivot;
        anchoredPosition = r.anchoredPosition;
        sizeDelta = r.sizeDelta;
    }
}
