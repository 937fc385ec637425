/*
 * Replaces the game's main menu buttons with a combat-mode menu built from the game's own widgets.
 * TryOpen builds a root object once, adds it to the game's menu panel list and shows it in place
 * of the other panels. Update then rebuilds the root's children whenever the shown page, the
 * chosen mode or the session's mode changes, and it refreshes a timed notice every frame. Button
 * handlers only change _page or _mode, so the new page appears on the next Update. While
 * CombatSession reports a search, the Searching page overrides the chosen page and escape is
 * swallowed.
 */
using System.Collections.Generic;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace BelteTra.CombatModes.Ui.Native;

internal sealed class CombatMenuScreen : MonoBehaviour
{
    private const float TitleSize = 46f;
    private const float TextSize = 26f;
    private const float ButtonHeight = 70f;
    private const float LabelWidth = 640f;

    public static CombatMenuScreen? Instance { get; private set; }

    private enum Page
    {
        Modes,
        Launch,
        Searching,
    }

    /// <summary>
    /// Created once by Build and reused by every later TryOpen; every page's widgets are its
    /// children.
    /// </summary>
    private GameObject? _root;
    private TextMeshProUGUI? _notice;
    private Page _page;
    private GameMode _mode;

    private void Awake() => Instance = this;

    /// <summary>Shows the combat screen in place of the main menu buttons.</summary>
    public bool TryOpen()
    {
        // This is null when the game's UI was not located or fallback is forced; the caller then
        // gets false and nothing is shown.
        List<GameObject>? panels = GameUiKit.MenuPanels;
        if (panels == null || panels.Count == 0) return false;

        if (_root == null) Build(panels);

        // Hiding every panel first matters: after Build the list also holds _root, so this loop
        // hides it too before it is shown again.
        foreach (GameObject panel in panels) panel.SetActive(false);
        _root!.SetActive(true);
        _page = Page.Modes;
        // Clearing the built key makes the next Update rebuild the Modes page even if the key
        // matches the last visit.
        _built = "";
        return true;
    }

    private void Build(List<GameObject> panels)
    {
        // Placement is copied from the second panel when there is one, otherwise from the only
        // one, so the combat menu sits where the game's buttons do.
        RectTransform source = (RectTransform)panels[panels.Count > 1 ? 1 : 0].transform;

        _root = new GameObject("HTF_CombatMenu", typeof(RectTransform));
        var rect = (RectTransform)_root.transform;
        rect.SetParent(source.parent, false);
        rect.anchorMin = source.anchorMin;
        rect.anchorMax = source.anchorMax;
        rect.pivot = source.pivot;
        rect.anchoredPosition = source.anchoredPosition;
        rect.sizeDelta = source.sizeDelta;

        var layout = _root.AddComponent<VerticalLayoutGroup>();
        VerticalLayoutGroup? original = source.GetComponent<VerticalLayoutGroup>();
        // Alignment, spacing and padding come from the source's layout group when it has one.
        // Children keep their own sizes because the group controls neither width nor height.
        layout.childAlignment = original != null ? original.childAlignment : TextAnchor.MiddleCenter;
        layout.spacing = original != null ? original.spacing : 14f;
        layout.padding = original != null ? original.padding : new RectOffset();
        layout.childControlWidth = false;
        layout.childControlHeight = false;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        // The list is the game's own object read from CanvasManager, so the root now counts as a
        // menu panel for anything that iterates it.
        panels.Add(_root);
        _root.SetActive(false);
    }

    /// <summary>
    /// Key of the page currently built; Update rebuilds only when the computed key differs.
    /// </summary>
    private string _built = "";

    private void Update()
    {
        if (_root == null || !_root.activeSelf) return;

        // Leaving the menu scene hides the root, so TryOpen is needed again to show it.
        if (!MainMenuManager.IsInMenu)
        {
            _root.SetActive(false);
            return;
        }

        Page page = CombatSession.IsSearching ? Page.Searching : _page;
        // For example, starting a search turns page into Searching, which changes the key and
        // forces one rebuild; frames with an unchanged key skip the rebuild.
        string key = $"{page}|{_mode}|{CombatSession.Mode}";
        if (key != _built)
        {
            Rebuild(page);
            _built = key;
        }

        UpdateNotice();
    }

    /// <summary>Called first by the escape hook : we own the menu screen.</summary>
    public bool HandleEscape()
    {
        // Returns true whenever the screen is open so escape counts as handled. During a search
        // escape is consumed but does nothing, which leaves Cancel as the way out.
        if (_root == null || !_root.activeSelf || !MainMenuManager.IsInMenu) return false;
        if (!CombatSession.IsSearching) Back();
        return true;
    }

    private void Rebuild(Page page)
    {
        // Destroy takes effect only after the current frame's update, so children are deactivated
        // first to drop them from this frame's layout and drawing.
        foreach (Transform child in _root!.transform)
        {
            child.gameObject.SetActive(false);
            Object.Destroy(child.gameObject);
        }

        switch (page)
        {
            case Page.Modes:
                Title(Lang.Text.CombatModes.ToUpperInvariant());
                // Each foreach iteration has its own mode variable, so each button's lambda
                // chooses its own mode.
                foreach (GameMode mode in GameModes.All) AddButton(Lang.Text.ModeLabel(mode), () => Choose(mode));
                AddButton(Lang.Text.Back, Back);
                break;

            case Page.Launch:
                Title(Lang.Text.ModeLabel(_mode).ToUpperInvariant());
                AddButton(Lang.Text.InviteFriends, () => Launch(false));
                AddButton(Lang.Text.QuickMatch, () => Launch(true));
                AddButton(Lang.Text.Back, Back);
                break;

            case Page.Searching:
                Title(Lang.Text.SearchingLobby(Lang.Text.ModeLabel(CombatSession.Mode)));
                AddButton(Lang.Text.Cancel, () => CombatLobby.Instance?.CancelSearch());
                break;
        }

        // The notice label is recreated on every rebuild and added last; _notice is pointed at it
        // because the old label was destroyed above.
        _notice = GameUiKit.Label(_root.transform, "", TextSize, GameInfo.RedColor, TextAlignmentOptions.Center);
        Size(_notice, 60f);
    }

    private void Title(string text) =>
        Size(GameUiKit.Label(_root!.transform, text, TitleSize, GameUiKit.TextColor), 80f);

    private void AddButton(string label, System.Action onClick) =>
        GameUiKit.Fit(GameUiKit.Button(_root!.transform, label, onClick), ButtonHeight);

    /// <summary>
    /// The fixed 640-wide box is kept because the root's layout group does not control child size.
    /// </summary>
    private static void Size(TextMeshProUGUI label, float height) =>
        label.rectTransform.sizeDelta = new Vector2(LabelWidth, height);

    private void UpdateNotice()
    {
        if (_notice == null) return;
        // Shows the session notice until the NoticeUntil time passes, then clears it.
        _notice.text = Time.time <= CombatSession.NoticeUntil ? CombatSession.Notice : "";
    }

    private void Choose(GameMode mode)
    {
        _mode = mode;
        _page = Page.Launch;
    }

    private void Launch(bool quickMatch)
    {
        // The screen stays open when the launch fails or has started a search; in the search case
        // the next Update shows the Searching page.
        if (!CombatLaunch.Launch(_mode, quickMatch) || CombatSession.IsSearching) return;
        _root!.SetActive(false);
    }

    private void Back()
    {
        // Back works on two levels: from Launch it returns to the mode list, and from Modes it
        // closes the screen and reactivates the first menu panel.
        if (_page == Page.Launch)
        {
            _page = Page.Modes;
            return;
        }

        _root!.SetActive(false);
        List<GameObject>? panels = GameUiKit.MenuPanels;
        if (panels != null && panels.Count > 0) panels[0].SetActive(true);
    }
}
