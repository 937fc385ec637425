// Stand-in for the host game's menus and screens (MainMenuManager, CanvasManager, PauseManager,
// DeathUI, PlayerCamera, LocalizedText), written for the Combat Modes plugin's host here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;

public class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager Instance { get; private set; }

    public static bool IsInMenu { get; private set; }

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        SaveManager.LoadAllServers();
        CanvasManager.Instance?.FillServerList();
        GameLog.Print($"main menu ready ({SaveManager.ServerSaves.Count} saved servers)");
    }

    /// <summary>Shows the menu (its first panel) or hides every panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ToggleMenu(bool on)
    {
        IsInMenu = on;
        if (CanvasManager.Instance != null) CanvasManager.Instance.ShowPanel(on ? 0 : -1);
        PlayerCamera.ToggleMouse(on);
    }

    public void PlayButton()
    {
        SaveManager.LoadAllServers();
        CanvasManager.Instance.FillServerList();
        CanvasManager.Instance.ShowPanel(1);
    }

    /// <summary>A new server of the player's own, with the game's friends lobby.</summary>
    public void NewServerButton()
    {
        SaveManager.CreateServer($"Server {SaveManager.ServerSaves.Count + 1}", true, false, Difficulty.NORMAL);
        SteamManager.CreateLobby();
    }

    public void SettingsButton() => CanvasManager.Instance.ShowPanel(2);

    public void BackButton() => CanvasManager.Instance.ShowPanel(0);

    public void QuitButton()
    {
        GameLog.Print("quit requested");
        Application.Quit();
    }
}

public class CanvasManager : MonoBehaviour
{
    public static CanvasManager Instance { get; private set; }

    private List<GameObject> _allMainMenuButtons = new();
    private Transform _serverList;

    private void Awake() => Instance = this;

    internal void Setup(List<GameObject> panels, Transform serverList)
    {
        _allMainMenuButtons = panels;
        _serverList = serverList;
    }

    /// <summary>Shows one menu panel and hides the others (-1: none).</summary>
    internal void ShowPanel(int index)
    {
        for (int i = 0; i < _allMainMenuButtons.Count; i++)
            if (_allMainMenuButtons[i] != null) _allMainMenuButtons[i].SetActive(i == index);
    }

    /// <summary>One label per saved server.</summary>
    internal void FillServerList()
    {
        foreach (Transform row in _serverList) Destroy(row.gameObject);
        foreach (var save in SaveManager.ServerSaves) GameUi.Label(_serverList, save.Name, 28f);
    }
}

public class PauseManager : MonoBehaviour
{
    private static PauseManager _instance;

    private GameObject _pauseHolder;
    private List<GameObject> _serverButtons = new();

    public static bool IsPaused { get; private set; }

    private void Awake() => _instance = this;

    internal void Setup(GameObject holder, List<GameObject> serverButtons)
    {
        _pauseHolder = holder;
        _serverButtons = serverButtons;
    }

    private void Update()
    {
        if (Keyboard.current.escapeKey.wasPressedThisFrame) PauseInput();
    }

    /// <summary>Escape: pauses or resumes in a world; does nothing in the main menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PauseInput()
    {
        if (MainMenuManager.IsInMenu || Player.LocalPlayer == null) return;
        if (IsPaused) Resume();
        else
        {
            IsPaused = true;
            OnPause();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPause()
    {
        _pauseHolder.SetActive(true);
        foreach (var button in _serverButtons) button.SetActive(true);
        PlayerCamera.ToggleMouse(true);
        GameLog.Print("pause opened");
    }

    public void Resume()
    {
        if (!IsPaused) return;
        Close();
        PlayerCamera.ToggleMouse(false);
        GameLog.Print("pause closed");
    }

    public void InviteButton()
    {
        if (SteamManager.CurrentLobby != CSteamID.Nil) SteamFriends.ActivateGameOverlayInviteDialog(SteamManager.CurrentLobby);
    }

    public void FriendlyFireButton()
    {
        if (ServerSettings.Instance != null) ServerSettings.Instance.ToggleFriendlyFire(!ServerSettings.Instance.FriendlyFire);
    }

    public void QuitToMenuButton() => SteamManager.LeaveLobby(DisconnectReason.ClientLeave);

    internal static void Close()
    {
        IsPaused = false;
        if (_instance != null) _instance._pauseHolder.SetActive(false);
    }
}

public class DeathUI : MonoBehaviour
{
    public static DeathUI Instance { get; private set; }

    private GameObject _panel;
    private TextMeshProUGUI _friendsHelpText;
    private GameObject _giveUpMask;
    private GameObject _giveUpEvent;
    private GameObject _giveUpHolderEvent;

    public bool IsOpen => _panel != null && _panel.activeSelf;

    private void Awake() => Instance = this;

    internal void Setup(GameObject panel, TextMeshProUGUI friendsHelpText, GameObject giveUpMask, GameObject giveUpEvent,
        GameObject giveUpHolderEvent)
    {
        _panel = panel;
        _friendsHelpText = friendsHelpText;
        _giveUpMask = giveUpMask;
        _giveUpEvent = giveUpEvent;
        _giveUpHolderEvent = giveUpHolderEvent;
    }

    /// <summary>Opens the death screen with its hints (wait for a friend, give up), or closes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleDeathUI(bool to)
    {
        bool was = IsOpen;
        _panel.SetActive(to);
        if (to)
        {
            _friendsHelpText.gameObject.SetActive(true);
            _giveUpMask.SetActive(true);
            _giveUpEvent.SetActive(true);
            _giveUpHolderEvent.SetActive(true);
        }
        if (was != to) GameLog.Print(to ? "death screen opened" : "death screen closed");
    }
}

public class PlayerCamera : MonoBehaviour
{
    /// <summary>Frees the cursor (menus) or locks it to the view.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ToggleMouse(bool free)
    {
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
    }
}

/// <summary>Sets its text label from the selected locale, as the game's menu texts do.</summary>
public class LocalizedText : MonoBehaviour
{
    public string English;
    public string French;
    private string _applied;

    private void Update()
    {
        string code = LocalizationSettings.SelectedLocale != null ? LocalizationSettings.SelectedLocale.Identifier.Code : "en";
        if (code == _applied) return;
        _applied = code;
        var label = GetComponent<TMP_Text>();
        if (label != null) label.text = code.StartsWith("fr") ? French : English;
    }
}
