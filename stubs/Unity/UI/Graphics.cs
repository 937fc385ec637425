// Stand-in for Unity UI's Graphic and Image (UnityEngine.UI), written for the Combat Modes
// plugin's host here: their properties are only kept and read back, nothing is rendered.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : MonoBehaviour
{
    public virtual Color color { get; set; } = Color.white;

    public virtual Material material { get; set; }

    public bool raycastTarget { get; set; } = true;

    public RectTransform rectTransform => transform as RectTransform;
}

public class Image : Graphic
{
    public enum Type
    {
        Simple,
        Sliced,
    }

    public Sprite sprite { get; set; }

    public Type type { get; set; }

    public float pixelsPerUnitMultiplier { get; set; } = 1f;
}
