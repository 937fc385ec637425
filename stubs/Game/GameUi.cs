// Stand-in for the host game's scene-0 interface (main menu canvas, pause panel, death screen) as
// its scene would hold it, written for the Combat Modes plugin's host here.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal static class GameUi
{
    private static readonly TMP_FontAsset Font = new() { name = "Game Font SDF" };
    private static readonly Material FontMaterial = new() { name = "Game Font Material" };
    private static readonly Sprite ButtonSprite = new() { name = "ButtonFrame" };
    private static readonly Sprite PanelSprite = new() { name = "PanelFrame" };

    public static void BuildMenu()
    {
        var menuCanvas = Canvas("Main Menu Canvas", 0);
        var menu = menuCanvas.AddComponent<MainMenuManager>();
        var canvas = menuCanvas.AddComponent<CanvasManager>();
        var main = Panel(menuCanvas.transform, "Main Buttons", new Vector2(420f, 520f), null);
        Button(main.transform, "Play", "Jouer", menu.PlayButton);
        Button(main.transform, "Settings", "Options", menu.SettingsButton);
        Button(main.transform, "Quit", "Quitter", menu.QuitButton);
        var servers = Panel(menuCanvas.transform, "Server List", new Vector2(520f, 620f), null);
        Label(servers.transform, "Servers", 40f);
        var rows = new GameObject("Rows", typeof(RectTransform));
        rows.transform.SetParent(servers.transform, false);
        Button(servers.transform, "New Server", "Nouveau serveur", menu.NewServerButton);
        Button(servers.transform, "Back", "Retour", menu.BackButton);
        var settings = Panel(menuCanvas.transform, "Settings", new Vector2(520f, 620f), null);
        Label(settings.transform, "Settings", 40f);
        Button(settings.transform, "Back", "Retour", menu.BackButton);
        canvas.Setup(new List<GameObject> { main, servers, settings }, rows.transform);

        var hud = Canvas("HUD Canvas", 10);
        var pause = hud.AddComponent<PauseManager>();
        var holder = Panel(hud.transform, "Pause Holder", new Vector2(600f, 720f), PanelSprite);
        Label(holder.transform, "Paused", 44f);
        Button(holder.transform, "Resume", "Reprendre", pause.Resume);
        var invite = Button(holder.transform, "Invite Friends", "Inviter des amis", pause.InviteButton);
        var friendlyFire = Button(holder.transform, "Friendly Fire", "Tir allié", pause.FriendlyFireButton);
        Button(holder.transform, "Quit to Menu", "Quitter vers le menu", pause.QuitToMenuButton);
        holder.SetActive(false);
        pause.Setup(holder, new List<GameObject> { invite.gameObject, friendlyFire.gameObject });

        var death = hud.AddComponent<DeathUI>();
        var screen = Panel(hud.transform, "Death Screen", new Vector2(1920f, 1080f), null);
        Label(screen.transform, "You died", 64f);
        var friendsHelp = Label(screen.transform, "A friend can revive you at your body", 28f);
        var mask = new GameObject("Give Up Mask", typeof(RectTransform));
        mask.transform.SetParent(screen.transform, false);
        mask.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
        var giveUp = Label(screen.transform, "Click to give up", 28f).gameObject;
        var giveUpHolder = new GameObject("Give Up Holder", typeof(RectTransform));
        giveUpHolder.transform.SetParent(screen.transform, false);
        screen.SetActive(false);
        death.Setup(screen, friendsHelp, mask, giveUp, giveUpHolder);
    }

    private static GameObject Canvas(string name, int order)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = order;
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    private static GameObject Panel(Transform parent, string name, Vector2 size, Sprite frame)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = size;
        if (frame != null)
        {
            var image = go.AddComponent<Image>();
            image.sprite = frame;
            image.type = Image.Type.Sliced;
        }
        var layout = go.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.spacing = 14f;
        return go;
    }

    public static TextMeshProUGUI Label(Transform parent, string text, float size)
    {
        var go = new GameObject(text, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var label = go.AddComponent<TextMeshProUGUI>();
        label.font = Font;
        label.fontSharedMaterial = FontMaterial;
        label.fontSize = size;
        label.alignment = TextAlignmentOptions.Center;
        label.text = text;
        return label;
    }

    /// <summary>A framed button with a localized label; the click calls a method of the scene (a
    /// persistent listener, as set in the editor).</summary>
    private static Button Button(Transform parent, string english, string french, UnityAction onClick)
    {
        var go = new GameObject(english + " Button", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(360f, 70f);
        go.AddComponent<Image>().sprite = ButtonSprite;
        var button = go.AddComponent<Button>();
        // In Unity, a UnityEvent takes persistent listeners only in the editor, through
        // UnityEventTools, while a script at runtime uses AddListener; here the stub's onClick
        // takes one at runtime.
        button.onClick.AddPersistentListener(onClick);
        var label = Label(go.transform, english, 32f);
        var localized = label.gameObject.AddComponent<LocalizedText>();
        localized.English = english;
        localized.French = french;
        return button;
    }
}
