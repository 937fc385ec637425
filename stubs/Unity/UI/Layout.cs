// Stand-in for Unity UI's canvas scaler, raycaster and layout components (UnityEngine.UI),
// written for the Combat Modes plugin's host here: settings are kept, no layout is computed.
namespace UnityEngine.UI;

/// <summary>
/// Keeps canvas scaler and layout settings as plain properties; nothing is scaled, raycast or laid
/// out.
/// </summary>
[RequireComponent(typeof(Canvas))]
public sealed class CanvasScaler : MonoBehaviour
{
    public enum ScaleMode
    {
        ScaleWithScreenSize,
    }

    /// <summary>
    /// Defaults to ScaleWithScreenSize, the only member here, unlike Unity's default of
    /// ConstantPixelSize.
    /// </summary>
    public ScaleMode uiScaleMode { get; set; }

    public Vector2 referenceResolution { get; set; } = new(800f, 600f);

    public float matchWidthOrHeight { get; set; }
}

[RequireComponent(typeof(Canvas))]
public sealed class GraphicRaycaster : MonoBehaviour
{
}

[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : MonoBehaviour
{
    public RectOffset padding { get; set; } = new();

    public TextAnchor childAlignment { get; set; }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;
    public bool childForceExpandWidth { get; set; } = true;
    public bool childForceExpandHeight { get; set; } = true;
}

public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

[RequireComponent(typeof(RectTransform))]
public sealed class ContentSizeFitter : MonoBehaviour
{
    public enum FitMode
    {
        PreferredSize,
    }

    public FitMode verticalFit { get; set; }
}

[RequireComponent(typeof(RectTransform))]
public sealed class LayoutElement : MonoBehaviour
{
    public float minHeight { get; set; } = -1f;
    public float preferredHeight { get; set; } = -1f;
}
