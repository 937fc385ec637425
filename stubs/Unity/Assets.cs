// Stand-in for Unity's Sprite, Material, Canvas and RenderMode (UnityEngine), written for the
// Combat Modes plugin's host here. Sprites and materials are plain named assets.
namespace UnityEngine;

/// <summary>Made with <c>new Sprite { name = ... }</c> here (no textures).</summary>
public sealed class Sprite : Object
{
}

public class Material : Object
{
}

public enum RenderMode
{
    ScreenSpaceOverlay,
}

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }

    public int sortingOrder { get; set; }
}
