// Stand-in for Steamworks.NET's callback plumbing (Callback<T>, CallResult<T>, SteamAPI.RunCallbacks),
// written for the Combat Modes plugin's host here. Everything posted waits in one queue until
// SteamAPI.RunCallbacks() delivers it.
using System;
using System.Collections.Generic;

namespace Steamworks;

public static class SteamAPI
{
    /// <summary>Delivers every callback and call result posted before this call, in posting order.</summary>
    public static void RunCallbacks() => CallbackQueue.Run();
}

/// <summary>Receives every posted callback of type T while alive (until Dispose).</summary>
public sealed class Callback<T> : IDisposable
{
    public delegate void DispatchDelegate(T param);

    private static readonly List<Callback<T>> Live = new();

    private readonly DispatchDelegate _func;
    private bool _disposed;

    public Callback(DispatchDelegate func)
    {
        _func = func ?? throw new ArgumentNullException(nameof(func));
        Live.Add(this);
    }

    public static Callback<T> Create(DispatchDelegate func) => new(func);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Live.Remove(this);
    }

    internal static void Dispatch(T param)
    {
        foreach (var callback in Live.ToArray())
        {
            // One disposed by an earlier handler of the same delivery gets nothing.
            if (callback._disposed) continue;
            CallbackQueue.Guard(() => callback._func(param));
        }
    }
}

/// <summary>Receives the result of the one call it was Set to, once.</summary>
public sealed class CallResult<T> : IDisposable
{
    public delegate void APIDispatchDelegate(T param, bool bIOFailure);

    private static readonly List<CallResult<T>> Waiting = new();

    private APIDispatchDelegate _func;
    private SteamAPICall_t _call = SteamAPICall_t.Invalid;
    private bool _disposed;

    public CallResult(APIDispatchDelegate func = null)
    {
        _func = func;
    }

    public static CallResult<T> Create(APIDispatchDelegate func = null) => new(func);

    /// <summary>Waits for hAPICall instead of any earlier call; a null func keeps the current handler.</summary>
    public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(CallResult<T>));
        if (func != null) _func = func;
        Cancel();
        _call = hAPICall;
        if (hAPICall != SteamAPICall_t.Invalid) Waiting.Add(this);
    }

    public void Cancel()
    {
        if (_call == SteamAPICall_t.Invalid) return;
        _call = SteamAPICall_t.Invalid;
        Waiting.Remove(this);
    }

    public void Dispose()
    {
        Cancel();
        _disposed = true;
    }

    internal static void Complete(SteamAPICall_t call, T result, bool ioFailure)
    {
        foreach (var waiting in Waiting.ToArray())
        {
            if (waiting._call != call) continue;
            waiting.Cancel();
            var func = waiting._func;
            if (func != null) CallbackQueue.Guard(() => func(result, ioFailure));
        }
    }
}

/// <summary>The pending deliveries, run by SteamAPI.RunCallbacks.</summary>
internal static class CallbackQueue
{
    private static readonly Queue<Action> Pending = new();
    private static ulong _lastCall;
    private static bool _running;

    internal static SteamAPICall_t NewCall() => new(++_lastCall);

    internal static void PostCallback<T>(T param) => Pending.Enqueue(() => Callback<T>.Dispatch(param));

    internal static void PostResult<T>(SteamAPICall_t call, T result) =>
        Pending.Enqueue(() => CallResult<T>.Complete(call, result, false));

    /// <summary>Delivered by the runs-th RunCallbacks from now: a round trip to Steam's servers.</summary>
    internal static void PostLater(Action delivery, int runs) =>
        Pending.Enqueue(runs <= 1 ? delivery : () => PostLater(delivery, runs - 1));

    internal static void Run()
    {
        if (_running) return;
        _running = true;
        try
        {
            // What a handler posts now waits for the next RunCallbacks.
            for (int count = Pending.Count; count > 0; count--) Pending.Dequeue()();
        }
        finally
        {
            _running = false;
        }
    }

    /// <summary>A throwing handler is logged as Unity logs it and the others still run.</summary>
    internal static void Guard(Action handler)
    {
        try
        {
            handler();
        }
        catch (Exception e)
        {
            Console.WriteLine("[Error  : Unity] " + e);
        }
    }
}
