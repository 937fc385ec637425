// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events), written for the Combat
// Modes plugin's host here: persistent (editor-set) listeners that Instantiate copies, and runtime ones.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public delegate void UnityAction();

public abstract class UnityEventBase
{
    /// <summary>A listener as the editor would have saved it: a target and a method.</summary>
    internal sealed class PersistentCall
    {
        public object Target;
        public MethodInfo Method;
    }

    internal List<PersistentCall> _persistent = new();

    public int GetPersistentEventCount() => _persistent.Count;

    public string GetPersistentMethodName(int index) => _persistent[index].Method.Name;

    /// <summary>A copy for Instantiate: persistent listeners kept and rebound to copied targets;
    /// runtime listeners are not part of the copy.</summary>
    internal UnityEventBase CloneRemapped(Dictionary<Object, Object> map)
    {
        var copy = (UnityEventBase)System.Activator.CreateInstance(GetType(), nonPublic: true);
        foreach (PersistentCall call in _persistent)
        {
            object target = call.Target is Object o && map.TryGetValue(o, out Object twin) ? twin : call.Target;
            copy._persistent.Add(new PersistentCall { Target = target, Method = call.Method });
        }
        return copy;
    }

    protected void InvokePersistent(object[] args)
    {
        foreach (PersistentCall call in _persistent.ToArray())
        {
            // A listener whose target object was destroyed is skipped.
            if (call.Target is Object o && o == null) continue;
            FrameDriver.Call(call.Method, call.Method.IsStatic ? null : call.Target, args);
        }
    }
}

public class UnityEvent : UnityEventBase
{
    private readonly List<UnityAction> _runtime = new();

    public void AddListener(UnityAction call) => _runtime.Add(call);

    /// <summary>Stand-in helper: records a persistent listener (method name = call.Method.Name,
    /// target = call.Target), as if set in the editor.</summary>
    public void AddPersistentListener(UnityAction call)
        => _persistent.Add(new PersistentCall { Target = call.Target, Method = call.Method });

    /// <summary>Persistent listeners first, then runtime ones.</summary>
    public void Invoke()
    {
        InvokePersistent(null);
        foreach (UnityAction action in _runtime.ToArray()) action();
    }
}
