// Stand-in for Unity's Time, Application, Screen, Cursor, Debug and Resources (UnityEngine),
// written for the Combat Modes plugin's host here. Time only moves when FrameDriver runs a frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Time
{
    private static double _time;

    public static float time => (float)_time;
    public static float unscaledTime => (float)_time;
    public static int frameCount { get; private set; }

    internal static void Advance(float step)
    {
        _time += step;
        frameCount++;
    }
}

public static class Application
{
    /// <summary>Settable here so the game stand-in can give its version.</summary>
    public static string version { get; set; } = "1.0.0";

    public static void Quit() => FrameDriver.QuitRequested = true;
}

public static class Screen
{
    public static int width => 1920;
    public static int height => 1080;
}

public enum CursorLockMode
{
    None,
    Locked,
}

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
}

/// <summary>Prints warnings and errors to stdout with their level: <c>[Warning: Unity] message</c>.</summary>
public static class Debug
{
    public static void LogWarning(object message) => Console.WriteLine($"[Warning: Unity] {message}");

    public static void LogError(object message) => Console.WriteLine($"[Error  : Unity] {message}");

    public static void LogException(Exception exception) => Console.WriteLine($"[Error  : Unity] {exception}");
}

public static class Resources
{
    /// <summary>Every live (not destroyed) object of that type, active or not, in creation order.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Alive().OfType<T>().ToArray();

    private static IEnumerable<Object> Alive()
        => Object.Live.Where(o => !o._destroyed && (o is not Component c || c._gameObject != null)).ToList();
}
