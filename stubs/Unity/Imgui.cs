// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUIStyle, GUIContent,
// GUISkin), written for the Combat Modes plugin's host here. Nothing is drawn: each control is
// recorded as a line, and a button returns true for a click queued on its text (FrameDriver).
using System.Collections.Generic;

namespace UnityEngine;

public class GUIContent
{
    public string text { get; } = "";

    public static GUIContent none => new();
}

public class GUIStyle
{
    public GUIStyle() { }

    public GUIStyle(GUIStyle other)
    {
        alignment = other.alignment;
        fontSize = other.fontSize;
        fontStyle = other.fontStyle;
    }

    public TextAnchor alignment { get; set; }
    public int fontSize { get; set; }
    public FontStyle fontStyle { get; set; }
}

public sealed class GUISkin
{
    public GUIStyle label { get; } = new();
}

public static class GUI
{
    public delegate void WindowFunction(int id);

    public static bool enabled { get; set; } = true;

    public static Matrix4x4 matrix { get; set; }

    public static GUISkin skin { get; } = new();

    public static void Label(Rect position, string text, GUIStyle style) => Imgui.Record("label", text);

    public static void Box(Rect position, GUIContent content) => Imgui.Record("box", content?.text);

    public static bool Button(Rect position, string text) => Imgui.Button(text);

    /// <summary>Records the window and calls its function at once.</summary>
    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
    {
        Imgui.Record("window", text);
        func?.Invoke(id);
        return clientRect;
    }
}

public sealed class GUILayoutOption
{
    internal GUILayoutOption() { }
}

public static class GUILayout
{
    public static void Label(string text, params GUILayoutOption[] options) => Imgui.Record("label", text);

    public static bool Button(string text, params GUILayoutOption[] options) => Imgui.Button(text);

    public static void Space(float pixels) { }

    public static void FlexibleSpace() { }

    public static GUILayoutOption Height(float height) => new();
}

/// <summary>The recording behind GUI and GUILayout, driven by FrameDriver.</summary>
internal static class Imgui
{
    public static readonly List<string> Lines = new();
    private static string _click;
    private static bool _taken;

    public static void BeginFrame(string queuedClick)
    {
        Lines.Clear();
        _click = queuedClick;
        _taken = false;
    }

    /// <summary>Returns whether the queued click was taken; an untaken click is dropped.</summary>
    public static bool EndFrame()
    {
        _click = null;
        return _taken;
    }

    /// <summary>Each behaviour's OnGUI starts from the default state.</summary>
    public static void ResetState()
    {
        GUI.enabled = true;
    }

    public static void Record(string kind, string text) => Lines.Add($"{kind}: {text}");

    public static bool Button(string text)
    {
        if (!GUI.enabled)
        {
            Lines.Add($"button (disabled): {text}");
            return false;
        }
        Lines.Add($"button: {text}");
        if (_taken || _click == null || _click != text) return false;
        _taken = true;
        return true;
    }
}
