// Stand-in for Unity's Color, Rect, RectOffset, TextAnchor and FontStyle (UnityEngine), written
// for the Combat Modes plugin's host here.
namespace UnityEngine;

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new(1f, 1f, 1f, 1f);
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public class RectOffset
{
    public RectOffset() { }

    /// <summary>
    /// These four offsets are ignored in this stub, unlike Unity's RectOffset, which keeps them.
    /// </summary>
    public RectOffset(int left, int right, int top, int bottom) { }
}

public enum TextAnchor
{
    UpperLeft,
    UpperCenter,
    MiddleCenter,
}

public enum FontStyle
{
    Normal,
    Bold,
}
