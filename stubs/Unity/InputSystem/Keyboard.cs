// Stand-in for the Input System's keyboard (UnityEngine.InputSystem: Key, Keyboard, KeyControl),
// written for the Combat Modes plugin's host here. One keyboard; the host presses its keys.
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public enum Key
{
    None,
    Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
    LeftBracket, RightBracket, Minus, Equals,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
    LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
    Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
    PageDown, PageUp, Home, End, Insert, Delete,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
}

public sealed class KeyControl
{
    internal bool _pressed;
    internal bool _pressedThisFrame;
    internal bool _releaseAtFrameEnd;

    internal KeyControl() { }

    public bool isPressed => _pressed;

    public bool wasPressedThisFrame => _pressedThisFrame;
}

public sealed class Keyboard
{
    private readonly Dictionary<Key, KeyControl> _keys = new();

    /// <summary>Never null here.</summary>
    public static Keyboard current { get; } = new();

    public KeyControl this[Key key]
    {
        get
        {
            if (!_keys.TryGetValue(key, out KeyControl control)) _keys[key] = control = new KeyControl();
            return control;
        }
    }

    public KeyControl escapeKey => this[Key.Escape];
    public KeyControl tabKey => this[Key.Tab];
    public KeyControl f10Key => this[Key.F10];
    public KeyControl f11Key => this[Key.F11];

    /// <summary>Stand-in helper: pressed (and pressed this frame) for the next frame only.</summary>
    public void Press(Key key)
    {
        KeyControl k = this[key];
        if (k._pressed) return; // already held: no new press
        k._pressed = true;
        k._pressedThisFrame = true;
        k._releaseAtFrameEnd = true;
    }

    /// <summary>Stand-in helper: pressed from the next frame until Release.</summary>
    public void Hold(Key key)
    {
        KeyControl k = this[key];
        if (!k._pressed) k._pressedThisFrame = true;
        k._pressed = true;
        k._releaseAtFrameEnd = false;
    }

    /// <summary>Stand-in helper: lets go of a held key.</summary>
    public void Release(Key key)
    {
        KeyControl k = this[key];
        k._pressed = false;
        k._releaseAtFrameEnd = false;
    }

    /// <summary>Called by FrameDriver when a frame ends.</summary>
    internal void EndFrame()
    {
        foreach (KeyControl k in _keys.Values)
        {
            k._pressedThisFrame = false;
            if (!k._releaseAtFrameEnd) continue;
            k._pressed = false;
            k._releaseAtFrameEnd = false;
        }
    }
}
