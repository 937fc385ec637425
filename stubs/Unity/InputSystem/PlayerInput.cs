// Stand-in for the Input System's PlayerInput, InputActionAsset and InputAction
// (UnityEngine.InputSystem), written for the Combat Modes plugin's host here: an action is bound
// to one key of the stand-in keyboard.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public class PlayerInput : MonoBehaviour
{
    public InputActionAsset actions { get; set; }
}

public class InputActionAsset : Object
{
    private readonly List<InputAction> _actions;

    /// <summary>Stand-in constructor: an asset holding these actions.</summary>
    public InputActionAsset(params InputAction[] actions) => _actions = new List<InputAction>(actions);

    /// <summary>By name, ignoring case; an unknown name throws, as in the Input System.</summary>
    public InputAction this[string actionNameOrId]
        => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        foreach (InputAction action in _actions)
            if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return action;
        if (throwIfNotFound) throw new ArgumentException($"No action named '{actionNameOrId}' in '{name}'");
        return null;
    }
}

public sealed class InputAction
{
    private readonly Key _key;

    /// <summary>Stand-in constructor: an action bound to one keyboard key.</summary>
    public InputAction(string name, Key key)
    {
        this.name = name;
        _key = key;
    }

    public string name { get; }

    public bool IsPressed() => Keyboard.current[_key].isPressed;
}
