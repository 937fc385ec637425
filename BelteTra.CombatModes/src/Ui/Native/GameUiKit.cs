/*
 * Finds the game's own UI pieces at run time and builds new widgets from them. Locate caches four
 * things: a template button found by its persistent click target, that button's text, the menu
 * panel list from CanvasManager's private field, and the largest sprite image under the pause
 * screen. While pieces are missing it retries at most every five seconds. MenuReady and HudReady
 * gate callers on those caches. Button, Label and Panel clone from or copy the style of the cached
 * pieces, so they need the matching readiness check to have passed first.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace BelteTra.CombatModes.Ui.Native;

/// <summary>Access to the game's own widgets, so our screens match the base game menus.</summary>
internal static class GameUiKit
{
    private const string TemplateMethod = "QuitButton";
    private const float RetrySeconds = 5f;

    /// <summary>
    /// FieldRef accessors read the named private fields of the game's CanvasManager and
    /// PauseManager.
    /// </summary>
    private static readonly AccessTools.FieldRef<CanvasManager, List<GameObject>> MenuPanelsOf =
        AccessTools.FieldRefAccess<CanvasManager, List<GameObject>>("_allMainMenuButtons");

    private static readonly AccessTools.FieldRef<PauseManager, GameObject> PauseHolderOf =
        AccessTools.FieldRefAccess<PauseManager, GameObject>("_pauseHolder");

    private static Button? _button;
    private static TMP_Text? _text;
    private static Image? _panel;
    private static List<GameObject>? _menuPanels;
    /// <summary>
    /// Unscaled time before which Locate will not search again.
    /// </summary>
    private static float _nextTry;
    private static bool _warned;
    /// <summary>
    /// Last logged status line, so the status is logged only when it changes.
    /// </summary>
    private static string _lastSummary = "";

    /// <summary>Testing switch : always use the fallback display.</summary>
    public static bool ForceFallback { get; set; }

    /// <summary>
    /// Locate is true once the button and its text are known, so MenuReady also needs the panel
    /// list and HudReady the panel frame.
    /// </summary>
    public static bool MenuReady => !ForceFallback && Locate() && _menuPanels != null;

    public static bool HudReady => !ForceFallback && Locate() && _panel != null;

    /// <summary>Menu panels, so our screen can replace them.</summary>
    public static List<GameObject>? MenuPanels => MenuReady ? _menuPanels : null;

    /// <summary>
    /// White until the template text is found.
    /// </summary>
    public static Color TextColor => _text != null ? _text.color : Color.white;

    private static bool Locate()
    {
        // A reloaded menu scene destroys the old canvas's panels; the list is then read again.
        if (_menuPanels != null && _menuPanels.Any(p => p == null)) _menuPanels = null;
        // A full cache returns early without searching.
        if (_button != null && _text != null && _panel != null && _menuPanels != null) return true;
        // Between retries the answer comes from the cache. For example, a button and text already
        // found with no panel list still gives true.
        if (Time.unscaledTime < _nextTry) return _button != null && _text != null;
        // Unscaled time keeps the five-second throttle running even when timeScale is zero.
        _nextTry = Time.unscaledTime + RetrySeconds;

        try { Find(); }
        catch (System.Exception ex) { CombatModesPlugin.Log.LogError($"Could not read the game UI : {ex}"); }

        bool found = _button != null && _text != null;
        // The warning is logged once; later failures only retry.
        if (!found && !_warned)
        {
            _warned = true;
            CombatModesPlugin.Log.LogWarning("Game UI templates not found, using fallback display (IMGUI)");
        }
        return found;
    }

    private static void Find()
    {
        if (_button == null)
        {
            // FindObjectsOfTypeAll also returns assets. A valid scene keeps only scene objects,
            // and the template is the first button whose serialized click calls QuitButton.
            _button = Resources.FindObjectsOfTypeAll<Button>()
                .FirstOrDefault(b => b.gameObject.scene.IsValid() && CallsMethod(b, TemplateMethod));
            _text = _button != null ? _button.GetComponentInChildren<TMP_Text>(true) : null;
        }

        if (_menuPanels == null)
        {
            var canvas = Resources.FindObjectsOfTypeAll<CanvasManager>().FirstOrDefault(c => c.gameObject.scene.IsValid());
            // This is the game's own list object, not a copy.
            if (canvas != null) _menuPanels = MenuPanelsOf(canvas);
        }

        if (_panel == null)
            // The pause screen ships a finished panel frame.
            _panel = LargestSpriteImage(Resources.FindObjectsOfTypeAll<PauseManager>()
                .FirstOrDefault(p => p.gameObject.scene.IsValid()) is { } pause ? PauseHolderOf(pause) : null);

        string summary = $"Game UI: button={_button != null}, text={_text != null}, panel={_panel != null}, menu={_menuPanels != null}";
        if (summary == _lastSummary) return;
        _lastSummary = summary;
        CombatModesPlugin.Log.LogInfo(summary);
    }

    private static Image? LargestSpriteImage(GameObject? root)
    {
        // Inactive children are included. It picks the sprite image with the largest rect area,
        // for example an 800×600 frame over a 200×50 button.
        return root == null
            ? null
            : root.GetComponentsInChildren<Image>(true)
                  .Where(i => i.sprite != null)
                  .OrderByDescending(i => i.rectTransform.rect.width * i.rectTransform.rect.height)
                  .FirstOrDefault();
    }

    public static bool CallsMethod(Button button, string method)
    {
        // Only persistent (serialized) listeners are checked; listeners added from code are not
        // seen here.
        for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            if (button.onClick.GetPersistentMethodName(i) == method) return true;
        return false;
    }

    public static Button Button(Transform parent, string label, System.Action onClick)
    {
        // Needs a located template button. The clone is activated in case the template is inactive
        // at the time.
        GameObject go = Object.Instantiate(_button!.gameObject, parent, false);
        go.name = "HTF_Button";
        go.SetActive(true);

        // Locale swaps whatever label we set.
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true)
                     .Where(c => c.GetType().Name.Contains("Locali")))
            Object.Destroy(behaviour);

        TMP_Text? text = go.GetComponentInChildren<TMP_Text>(true);
        if (text != null) text.text = label;

        Button button = go.GetComponent<Button>();
        // A fresh event drops the template's serialized listeners, so clicking the clone runs only
        // onClick and not the template's QuitButton call.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => onClick());
        return button;
    }

    public static TextMeshProUGUI Label(Transform parent, string text, float size, Color color,
        TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        var go = new GameObject("HTF_Label", typeof(RectTransform));
        go.transform.SetParent(parent, false);

        var label = go.AddComponent<TextMeshProUGUI>();
        // Font and material come from the template text so labels match the game; this needs _text
        // to have been found.
        label.font = _text!.font;
        label.fontSharedMaterial = _text.fontSharedMaterial;
        label.fontSize = size;
        label.color = color;
        label.alignment = alignment;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    public static Image Panel(Transform parent, Vector2 size)
    {
        var go = new GameObject("HTF_Panel", typeof(RectTransform));
        go.transform.SetParent(parent, false);

        var image = go.AddComponent<Image>();
        // Sprite, type, colour, material and pixel density are copied from the pause frame; this
        // needs _panel to have been found.
        image.sprite = _panel!.sprite;
        image.type = _panel.type;
        image.color = _panel.color;
        image.material = _panel.material;
        image.pixelsPerUnitMultiplier = _panel.pixelsPerUnitMultiplier;
        image.raycastTarget = false;
        image.rectTransform.sizeDelta = size;

        // Children are stretched to the panel's width and given their preferred heights, which Fit
        // sets.
        var layout = go.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(32, 32, 28, 28);
        layout.spacing = 10f;
        layout.childAlignment = TextAnchor.UpperCenter;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        var fitter = go.AddComponent<ContentSizeFitter>();
        // The fitter replaces the given height with the content's preferred height, so only the
        // width of size stays fixed.
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        return image;
    }

    /// <summary>Pins a layout row used by any widget to a fixed height.</summary>
    public static void Fit(Component element, float height)
    {
        // An existing LayoutElement is reused, so repeated calls don't stack components. Equal min
        // and preferred heights give a fixed row in a layout group that controls heights.
        LayoutElement? layout = element.GetComponent<LayoutElement>();
        if (layout == null) layout = element.gameObject.AddComponent<LayoutElement>();
        layout.minHeight = height;
        layout.preferredHeight = height;
    }
}
