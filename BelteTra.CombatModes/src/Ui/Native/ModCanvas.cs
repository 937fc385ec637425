/*
 * Lazily creates one screen-space overlay canvas, kept across scene loads, and hands out
 * full-screen layers under it for screens to draw into. Layer builds the canvas on first use, and
 * again if it was destroyed, then adds a new stretched child on every call, so each caller keeps
 * the layer it received rather than asking again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelteTra.CombatModes.Ui.Native
{
    /// <summary>
    /// Our own UI root — a separate Canvas that renders above the game's own UI.
    /// </summary>
    internal static class ModCanvas
    {
        private const int SortingOrder = 500;

        private static Canvas _canvas;

        /// <summary>A stretch-to-fill layer under the canvas.</summary>
        public static RectTransform Layer(string name)
        {
            // Unity's null comparison is also true for a destroyed canvas, which makes this
            // rebuild it.
            if (_canvas == null) Create();

            GameObject layer = new GameObject(name, typeof(RectTransform));
            layer.transform.SetParent(_canvas.transform, false);
            RectTransform rect = (RectTransform)layer.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return rect;
        }

        private static void Create()
        {
            GameObject root = new GameObject("HTF_CombatCanvas", typeof(RectTransform));
            Object.DontDestroyOnLoad(root);

            _canvas = root.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 500 draws it over overlay canvases with a lower sorting order.
            _canvas.sortingOrder = SortingOrder;

            CanvasScaler scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Sizes are given for 1920×1080 and scaled with width and height weighted equally, so
            // layouts stay proportional at other resolutions.
            scaler.matchWidthOrHeight = 0.5f;

            // Without a raycaster, buttons on this canvas would receive no clicks.
            root.AddComponent<GraphicRaycaster>();
        }
    }
}
