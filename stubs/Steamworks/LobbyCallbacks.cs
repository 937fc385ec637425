// Stand-in for the Steamworks.NET lobby callback structs (LobbyCreated_t, LobbyEnter_t,
// LobbyChatUpdate_t, LobbyChatMsg_t, LobbyMatchList_t), written for the Combat Modes plugin's host here.
namespace Steamworks;

/// <summary>Result of CreateLobby.</summary>
public struct LobbyCreated_t
{
    public EResult m_eResult;
    public ulong m_ulSteamIDLobby;
}

/// <summary>The local user entered a lobby, or failed to (m_EChatRoomEnterResponse).</summary>
public struct LobbyEnter_t
{
    public ulong m_ulSteamIDLobby;
    public uint m_EChatRoomEnterResponse;
}

/// <summary>A member entered or left a lobby the local user is in (flags of EChatMemberStateChange).</summary>
public struct LobbyChatUpdate_t
{
    public ulong m_ulSteamIDLobby;
    public ulong m_ulSteamIDUserChanged;
    public uint m_rgfChatMemberStateChange;
}

/// <summary>A chat entry was posted in a lobby the local user is in; read it with GetLobbyChatEntry.</summary>
public struct LobbyChatMsg_t
{
    public ulong m_ulSteamIDLobby;
    public uint m_iChatID;
}

/// <summary>Result of RequestLobbyList; the lobbies are read with GetLobbyByIndex.</summary>
public struct LobbyMatchList_t
{
    public uint m_nLobbiesMatching;
}
