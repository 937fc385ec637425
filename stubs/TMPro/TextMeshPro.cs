// Stand-in for TextMeshPro's text components (TMPro: TMP_Text, TextMeshProUGUI, TMP_FontAsset,
// TextAlignmentOptions), written for the Combat Modes plugin's host here: text and its settings are
// kept and read back, nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft,
    Center,
}

/// <summary>Made with <c>new TMP_FontAsset { name = ... }</c> here.</summary>
public class TMP_FontAsset : Object
{
}

public abstract class TMP_Text : Graphic
{
    public virtual string text { get; set; } = "";

    public TMP_FontAsset font { get; set; }

    public Material fontSharedMaterial { get; set; }

    public float fontSize { get; set; } = 36f;

    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

    /// <summary>The alpha of the text colour.</summary>
    public float alpha
    {
        get => color.a;
        set
        {
            Color c = color;
            color = new Color(c.r, c.g, c.b, value);
        }
    }
}

public class TextMeshProUGUI : TMP_Text
{
}
