using System.Collections;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using BelteTra.CombatModes.Ui.Native;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// Combat modes button in the main menu, cloned from the game's own
/// "QUIT" button so it looks native, plus a simple panel to start or join
/// a combat lobby via Steam.
/// </summary>
internal sealed class MainMenuButton : MonoBehaviour
{
    /// <summary>Game method called by the template button we clone.</summary>
    const string TemplateMethod = "QuitButton";

    const float PanelWidth = 440, PanelHeight = 380;
    /// <summary>IMGUI window id (game does not use IMGUI, no collisions).</summary>
    const int WindowId = 53473;

    public static MainMenuButton? Instance { get; private set; }

    bool _panelOpen;
    /// <summary>Template button not found: we draw our own as fallback.</summary>
    bool _useFallbackButton;
    /// <summary>Chosen mode waiting for its launch; <c>null</c> picking mode.</summary>
    GameMode? _mode;
    GameObject? _button;

    void Awake() => Instance = this;

    public void InjectButton() => StartCoroutine(InjectNextFrame());

    IEnumerator InjectNextFrame()
    {
        // Searching on the same frame could miss buttons the menu has not built yet.
        yield return null; // let the menu build itself
        // A second injection call must not add a second button.
        if (_button != null) yield break;

        // The template: the game's own "QUIT" button, detected by the game
        // method it calls rather than by its label.
        var quit = Resources.FindObjectsOfTypeAll<Button>()
            .Where(b => b.gameObject.scene.IsValid())
            .FirstOrDefault(b => GameUiKit.CallsMethod(b, TemplateMethod));

        if (quit == null)
        {
            // Menu without that button (language, future version): keep going
            // with our own IMGUI button. The panel works the same.
            CombatModesPlugin.Log.LogWarning("Quit button not found, using fallback button (IMGUI)");
            _useFallbackButton = true;
            yield break;
        }

        _button = CloneButton(quit);
        CombatModesPlugin.Log.LogInfo(Lang.Text.CombatModes + " added to menu (" + quit.transform.parent.name + ")");
    }

    GameObject CloneButton(Button template)
    {
        // Same parent and same sibling index place the clone directly before the template button.
        var clone = Instantiate(template.gameObject, template.transform.parent);
        clone.name = "DuelButton";
        clone.transform.SetSiblingIndex(template.transform.GetSiblingIndex());

        // Strip the clone of the template's localizer so its label is not
        // overwritten.
        foreach (var c in clone.GetComponentsInChildren<MonoBehaviour>(true))
            if (c.GetType().Name.Contains("Locali")) Destroy(c);
        var label = clone.GetComponentInChildren<TMP_Text>(true);
        if (label != null) label.text = Lang.Text.CombatModes;

        var btn = clone.GetComponent<Button>();
        // A fresh event drops the cloned listener, so the copy never triggers the game's quit.
        btn.onClick = new Button.ButtonClickedEvent();
        btn.onClick.AddListener(OnButton);
        // Greyed out when incompatible; the panel would show the same message anyway.
        btn.interactable = CombatSession.IsCompatible;
        return clone;
    }

    void OnButton()
    {
        // The complete native UI when it took over this screen; the
        // IMGUI panel remains as the fallback.
        if (CombatMenuScreen.Instance != null && CombatMenuScreen.Instance.TryOpen()) return;
        Open();
    }

    void Open()
    {
        _panelOpen = true;
        _mode = null;
    }

    void OnGUI()
    {
        // Leaving the menu closes the panel, so it does not reappear open on return.
        if (!MainMenuManager.IsInMenu) { _panelOpen = false; return; }

        // Fallback button drawn by us (IMGUI) only if no game template was found.
        if (_useFallbackButton && GUI.Button(new Rect(20, Screen.height - 80, 220, 50), Lang.Text.CombatModes))
            Open();

        if (!_panelOpen) return;

        var rect = new Rect((Screen.width - PanelWidth) / 2, (Screen.height - PanelHeight) / 2, PanelWidth, PanelHeight);
        GUI.Window(WindowId, rect, DrawPanel, Lang.Text.CombatModes.ToUpperInvariant());
    }

    void DrawPanel(int id)
    {
        GUILayout.Space(20);

        // Order matters: incompatibility wins over a running search, and a search wins over a
        // pending mode choice.
        if (!CombatSession.IsCompatible)
            GUILayout.Label(Lang.Text.Incompatible);
        else if (CombatSession.IsSearching)
            DrawSearching();
        else if (_mode is { } pending)
            DrawLaunch(pending);
        else
            DrawModes();

        if (Time.time <= CombatSession.NoticeUntil && CombatSession.Notice.Length > 0)
            GUILayout.Label(CombatSession.Notice);

        GUILayout.FlexibleSpace();
        // Back is hidden during a search so the only way out is Cancel.
        if (!CombatSession.IsSearching && GUILayout.Button(Lang.Text.Back, GUILayout.Height(40)))
            Back();
    }

    /// <summary>Back is the current screen's Back, then the panel closes.</summary>
    void Back()
    {
        if (_mode.HasValue) _mode = null;
        else _panelOpen = false;
    }

    void DrawModes()
    {
        foreach (var mode in GameModes.All)
        {
            if (GUILayout.Button(Lang.Text.ModeLabel(mode), GUILayout.Height(55)))
                _mode = mode;
            GUILayout.Space(6);
        }
    }

    /// <summary>Invite friends or quick match for the chosen mode.</summary>
    void DrawLaunch(GameMode mode)
    {
        GUILayout.Label(Lang.Text.ModeLabel(mode));
        GUILayout.Space(6);

        if (GUILayout.Button(Lang.Text.InviteFriends, GUILayout.Height(55)))
            AfterLaunch(CombatLaunch.Launch(mode, quickMatch: false));

        GUILayout.Space(10);
        if (GUILayout.Button(Lang.Text.QuickMatch, GUILayout.Height(55)))
            AfterLaunch(CombatLaunch.Launch(mode, quickMatch: true));
    }

    /// <summary>Close the panel only when a launch succeeded and no search is running.</summary>
    void AfterLaunch(bool started)
    {
        // Quick match may keep searching; the panel stays open to show the searching screen and
        // its Cancel.
        if (!started || CombatSession.IsSearching) return;
        _panelOpen = false;
        _mode = null;
    }

    /// <summary>Searching screen: cancel the open search.</summary>
    static void DrawSearching()
    {
        GUILayout.Label(Lang.Text.SearchingLobby(Lang.Text.ModeLabel(CombatSession.Mode)));
        GUILayout.Space(10);
        if (GUILayout.Button(Lang.Text.Cancel, GUILayout.Height(40)))
            CombatLobby.Instance?.CancelSearch();
    }
}
