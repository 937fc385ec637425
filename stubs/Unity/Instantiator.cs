// Stand-in for Unity's Object.Instantiate copy (UnityEngine), written for the Combat Modes plugin's
// host here: a deep copy of a GameObject hierarchy with references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

internal static class Instantiator
{
    public static Object Copy(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
    {
        if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null) return original.CloneAsset();

        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyHierarchy(source, map);
        copy.name = source.name + "(Clone)";

        // Remap after every object exists, so references anywhere inside the copy find their twin.
        foreach (KeyValuePair<Object, Object> pair in map)
            if (pair.Key is Component from && from is not Transform) CopyFields(from, (Component)pair.Value, map);

        Transform t = copy.transform;
        if (parent != null)
        {
            t.SetParent(parent, false);
            if (worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
        }
        else if (position == null)
        {
            t.position = source.transform.position;
            t.rotation = source.transform.rotation;
        }
        if (position is { } p) t.position = p;
        if (rotation is { } r) t.rotation = r;

        foreach (KeyValuePair<Object, Object> pair in map)
            if (pair.Value is MonoBehaviour b) FrameDriver.CallAwake(b);

        return original is GameObject ? copy : map[original];
    }

    private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(source.name, bare: true) { hideFlags = source.hideFlags };
        copy.SetActive(source.activeSelf);
        map[source] = copy;
        foreach (Component c in source._components)
        {
            var twin = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true);
            if (twin is Transform t) t.CopyFrom((Transform)c);
            copy.Attach(twin);
            map[c] = twin;
        }
        foreach (Transform child in source.transform.Children)
            CopyHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
        return copy;
    }

    /// <summary>Member-wise copy of the component's own fields (those of the stand-in base classes
    /// are bookkeeping), with object references inside the copied hierarchy remapped.</summary>
    private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        if (from is Behaviour fb && to is Behaviour tb) tb._enabled = fb._enabled;
        for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Delegates (C# events, callbacks) are not copied by Unity; the new object keeps its own.
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                object value = field.GetValue(from);
                // A plain class instance the new component's constructor already made (a dictionary,
                // a buffer) stays its own rather than being shared with the original.
                if (IsPlainReference(value) && field.GetValue(to) != null) continue;
                field.SetValue(to, CopyValue(value, map));
            }
        }
    }

    private static bool IsPlainReference(object value)
        => value != null && !value.GetType().IsValueType && value is not string && value is not Object
           && value is not UnityEventBase && value is not Array && !IsList(value);

    private static bool IsList(object value)
        => value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>);

    private static object CopyValue(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case null:
                return null;
            case Object o:
                return map.TryGetValue(o, out Object twin) ? twin : o;
            case UnityEventBase e:
                return e.CloneRemapped(map);
            case Array array:
                var newArray = (Array)array.Clone();
                for (int i = 0; i < newArray.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                return newArray;
            case IList list when IsList(value):
                var newList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) newList.Add(CopyValue(item, map));
                return newList;
            default:
                return value;
        }
    }
}
