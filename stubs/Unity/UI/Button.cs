// Stand-in for Unity UI's Selectable and Button (UnityEngine.UI), written for the Combat Modes
// plugin's host here. There is no pointer: the host clicks a button through the stand-in Click().
using System;
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Selectable : MonoBehaviour
{
    public bool interactable { get; set; } = true;

    public bool IsInteractable() => interactable && enabled;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    private ButtonClickedEvent _onClick = new();

    public ButtonClickedEvent onClick
    {
        get => _onClick;
        set => _onClick = value;
    }

    /// <summary>Stand-in helper: a pointer click. Invokes onClick when the button is interactable,
    /// enabled and active in the hierarchy; an exception from a listener is logged, as Unity's event
    /// system does. Returns whether the click was delivered.</summary>
    public bool Click()
    {
        if (this == null || !IsInteractable() || !gameObject.activeInHierarchy) return false;
        try
        {
            _onClick?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return true;
    }
}
