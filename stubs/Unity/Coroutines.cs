// Stand-in for Unity's coroutines (UnityEngine: YieldInstruction, WaitForSeconds, Coroutine,
// AsyncOperation), written for the Combat Modes plugin's host here; stepped by FrameDriver.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float Seconds;

    public WaitForSeconds(float seconds) => Seconds = seconds;
}

/// <summary>Scene unloads here finish at once.</summary>
public class AsyncOperation : YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour Owner;
    internal readonly IEnumerator Routine;
    internal bool Done;
    /// <summary>The inner coroutine this one waits for, if any.</summary>
    internal Coroutine WaitingOn;
    internal readonly List<Coroutine> Waiters = new();
    internal int ReadyFrame;
    internal float ResumeAt;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        Owner = owner;
        Routine = routine;
    }
}

internal static class CoroutineRunner
{
    private static readonly List<Coroutine> Running = new();

    /// <summary>Runs the routine at once up to its first yield, as Unity does.</summary>
    public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        var co = new Coroutine(owner, routine);
        Running.Add(co);
        Advance(co);
        return co;
    }

    public static void StopAll(MonoBehaviour owner)
    {
        foreach (Coroutine co in Running)
            if (ReferenceEquals(co.Owner, owner)) co.Done = true;
    }

    /// <summary>One frame's step: resumes every coroutine whose wait is over.</summary>
    public static void Step()
    {
        foreach (Coroutine co in Running.ToArray())
        {
            if (co.Done) continue;
            if (Object.IsNull(co.Owner) || !co.Owner.gameObject.activeInHierarchy)
            {
                co.Done = true; // Unity stops coroutines of destroyed or deactivated objects
                continue;
            }
            if (co.WaitingOn != null || Time.frameCount < co.ReadyFrame || Time.time < co.ResumeAt) continue;
            Advance(co);
        }
        Running.RemoveAll(c => c.Done);
    }

    private static void Advance(Coroutine co)
    {
        while (!co.Done)
        {
            bool more;
            try
            {
                more = co.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Finish(co);
                return;
            }

            object current = co.Routine.Current;
            co.ReadyFrame = Time.frameCount + 1;
            co.ResumeAt = 0f;
            switch (current)
            {
                case WaitForSeconds wait:
                    co.ResumeAt = Time.time + wait.Seconds;
                    return;
                case IEnumerator inner:
                    if (WaitFor(co, Start(co.Owner, inner))) return;
                    continue;
                case Coroutine other:
                    if (WaitFor(co, other)) return;
                    continue;
                default:
                    return; // null and anything else: next frame
            }
        }
    }

    /// <summary>True when the outer coroutine must wait; false when the inner one is already over.</summary>
    private static bool WaitFor(Coroutine outer, Coroutine inner)
    {
        if (inner == null || inner.Done) return false;
        outer.WaitingOn = inner;
        inner.Waiters.Add(outer);
        return true;
    }

    private static void Finish(Coroutine co)
    {
        co.Done = true;
        foreach (Coroutine waiter in co.Waiters)
        {
            waiter.WaitingOn = null;
            if (!waiter.Done) Advance(waiter);
        }
        co.Waiters.Clear();
    }
}
