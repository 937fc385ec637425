// Stand-in helper (not a Unity API) for the Combat Modes plugin's host here: runs one Unity frame
// at a time (Start, Update, coroutines, OnGUI, end-of-frame Destroy) and records what IMGUI drew.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.InputSystem;

namespace UnityEngine;

public static class FrameDriver
{
    /// <summary>Seconds per frame.</summary>
    public static float Step { get; } = 0.05f;

    /// <summary>True while RunFrame runs; Destroy is then queued to the end of the frame.</summary>
    public static bool InFrame { get; private set; }

    /// <summary>Set by Application.Quit.</summary>
    public static bool QuitRequested { get; set; }

    /// <summary>What the last frame's OnGUI passes drew, one line per control.</summary>
    public static IReadOnlyList<string> ImguiLastFrame { get; private set; } = Array.Empty<string>();

    /// <summary>Whether a button took the click queued for the last frame.</summary>
    public static bool ImguiClickTaken { get; private set; }

    private static readonly List<MonoBehaviour> Behaviours = new();
    private static readonly List<Object> DestroyQueue = new();
    private static string _queuedClick;

    /// <summary>The next frame's first enabled IMGUI button with exactly this text returns true, once.</summary>
    public static void QueueImguiClick(string label) => _queuedClick = label;

    public static void RunFrame()
    {
        if (InFrame) throw new InvalidOperationException("RunFrame called from inside a frame");
        InFrame = true;
        try
        {
            Time.Advance(Step);
            MonoBehaviour[] frame = Behaviours.ToArray(); // added during the frame: from the next one

            foreach (MonoBehaviour b in frame)
            {
                if (b._started || !Eligible(b)) continue;
                b._started = true;
                if (Invoke(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in frame)
                if (b._started && Eligible(b)) Invoke(b, "Update");

            CoroutineRunner.Step();

            Imgui.BeginFrame(_queuedClick);
            _queuedClick = null;
            foreach (MonoBehaviour b in frame)
            {
                if (!b._started || !Eligible(b) || Lifecycle.Find(b.GetType(), "OnGUI") == null) continue;
                Imgui.ResetState();
                Invoke(b, "OnGUI");
            }
            ImguiLastFrame = Imgui.Lines.ToArray();
            ImguiClickTaken = Imgui.EndFrame();

            FlushDestroyQueue();
            Keyboard.current.EndFrame();
            Behaviours.RemoveAll(b => b._destroyed);
            Object.Live.RemoveAll(o => o._destroyed);
        }
        finally
        {
            InFrame = false;
        }
    }

    private static bool Eligible(MonoBehaviour b) => !b._destroyed && b._enabled && b.gameObject.activeInHierarchy;

    internal static void Register(MonoBehaviour b) => Behaviours.Add(b);

    internal static void QueueDestroy(Object obj)
    {
        if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj);
    }

    private static void FlushDestroyQueue()
    {
        // OnDestroy may queue more; those go in the same flush.
        while (DestroyQueue.Count > 0)
        {
            Object obj = DestroyQueue[0];
            DestroyQueue.RemoveAt(0);
            Object.DestroyNow(obj);
        }
    }

    internal static void CallAwake(MonoBehaviour b) => Invoke(b, "Awake");

    internal static void CallOnDestroy(MonoBehaviour b) => Invoke(b, "OnDestroy");

    /// <summary>Calls a lifecycle method if the type has one; exceptions are logged, as Unity does.</summary>
    private static object Invoke(MonoBehaviour b, string method)
    {
        MethodInfo info = Lifecycle.Find(b.GetType(), method);
        if (info == null) return null;
        try
        {
            return info.Invoke(b, null);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            Debug.LogException(e.InnerException);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return null;
    }

    /// <summary>Rethrows the exception a reflected call threw, keeping its stack.</summary>
    internal static object Call(MethodInfo method, object target, object[] args)
    {
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}

/// <summary>Finds Awake/Start/Update/OnGUI/OnDestroy, public or private, walking up from the most
/// derived type: the most derived declaration wins, as in Unity.</summary>
internal static class Lifecycle
{
    private static readonly Dictionary<(Type, string), MethodInfo> Cache = new();

    public static MethodInfo Find(Type type, string name)
    {
        if (Cache.TryGetValue((type, name), out MethodInfo found)) return found;
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
            if (found != null) break;
        }
        Cache[(type, name)] = found;
        return found;
    }
}
