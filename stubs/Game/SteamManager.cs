// Stand-in for the host game's Steam lobby manager (SteamManager, DisconnectReason), written for
// the Combat Modes plugin's host here.
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;

public enum DisconnectReason
{
    ClientLeave,
    Left,
    HostLeft,
    VersionMismatch,
}

public class SteamManager : MonoBehaviour
{
    private const int MaxPlayers = 4;

    private Callback<LobbyCreated_t> _lobbyCreated;
    private Callback<LobbyEnter_t> _lobbyEntered;
    private Callback<LobbyChatUpdate_t> _membersChanged;

    public static SteamManager Instance { get; private set; }

    /// <summary>The lobby the game is in, or Nil.</summary>
    public static CSteamID CurrentLobby { get; private set; } = CSteamID.Nil;

    /// <summary>The owner of the current lobby when it was entered.</summary>
    public static CSteamID LobbyOwner { get; private set; } = CSteamID.Nil;

    private void Awake()
    {
        Instance = this;
        _lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        _lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        _membersChanged = Callback<LobbyChatUpdate_t>.Create(OnMembersChanged);
    }

    private void OnDestroy()
    {
        _lobbyCreated?.Dispose();
        _lobbyEntered?.Dispose();
        _membersChanged?.Dispose();
    }

    private void Update() => SteamAPI.RunCallbacks();

    /// <summary>The game's own lobby for a hosted server: friends only.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CreateLobby()
    {
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, MaxPlayers);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            GameLog.Print($"lobby creation failed: {callback.m_eResult}");
            return;
        }
        var lobby = new CSteamID(callback.m_ulSteamIDLobby);
        CurrentLobby = lobby;
        LobbyOwner = SteamUser.GetSteamID();
        SteamMatchmaking.SetLobbyData(lobby, "version", Application.version);
        SteamMatchmaking.SetLobbyData(lobby, "name", SaveManager.CurServerSave?.Name ?? SteamFriends.GetPersonaName());
        GameLog.Print($"lobby created {lobby.m_SteamID} (version {Application.version})");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void JoinLobby(ulong lobbyId)
    {
        GameLog.Print($"joining lobby {lobbyId}");
        SteamMatchmaking.JoinLobby(new CSteamID(lobbyId));
    }

    private void OnLobbyEntered(LobbyEnter_t callback)
    {
        var lobby = new CSteamID(callback.m_ulSteamIDLobby);
        if (callback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            GameLog.Print($"could not join lobby {lobby.m_SteamID} (response {callback.m_EChatRoomEnterResponse})");
            return;
        }
        CurrentLobby = lobby;
        LobbyOwner = SteamMatchmaking.GetLobbyOwner(lobby);
        if (LobbyOwner == SteamUser.GetSteamID()) return; // our own server, already loading
        string version = SteamMatchmaking.GetLobbyData(lobby, "version");
        if (version != Application.version)
        {
            GameLog.Print($"lobby {lobby.m_SteamID} runs version {version}, not {Application.version}");
            LeaveLobby(DisconnectReason.VersionMismatch);
            return;
        }
        string name = SteamMatchmaking.GetLobbyData(lobby, "name");
        GameWorld.Load(name.Length > 0 ? name : SteamFriends.GetFriendPersonaName(LobbyOwner), false);
    }

    private void OnMembersChanged(LobbyChatUpdate_t update)
    {
        if (CurrentLobby == CSteamID.Nil || update.m_ulSteamIDLobby != CurrentLobby.m_SteamID) return;
        var user = new CSteamID(update.m_ulSteamIDUserChanged);
        if (user == SteamUser.GetSteamID()) return;
        if ((update.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered) != 0)
        {
            if (GameWorld.Root != null && GameHost.Find(user.m_SteamID) == null)
                GameWorld.SpawnPlayer(user.m_SteamID, SteamFriends.GetFriendPersonaName(user), false);
            return;
        }
        GameWorld.Despawn(GameHost.Find(user.m_SteamID));
        if (user == LobbyOwner)
        {
            GameLog.Print("the host left");
            LeaveLobby(DisconnectReason.HostLeft);
        }
    }

    /// <summary>Leaves the lobby and the world, back to the main menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LeaveLobby(DisconnectReason reason)
    {
        var lobby = CurrentLobby;
        if (lobby == CSteamID.Nil && !GameWorld.Active) return;
        if (lobby != CSteamID.Nil) SteamMatchmaking.LeaveLobby(lobby);
        CurrentLobby = CSteamID.Nil;
        LobbyOwner = CSteamID.Nil;
        GameWorld.Unload();
        MainMenuManager.ToggleMenu(true);
        GameLog.Print($"left lobby {lobby.m_SteamID} ({reason}), back to the main menu");
    }
}
