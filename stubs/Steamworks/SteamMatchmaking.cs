// Stand-in for Steamworks.NET's SteamMatchmaking (lobbies: create, join, leave, data, members, chat,
// lobby list), written for the Combat Modes plugin's host here. Backed by the in-memory LobbyService.
namespace Steamworks;

public static class SteamMatchmaking
{
    /// <summary>Posts the LobbyCreated_t call result and callback, then LobbyEnter_t for the creator.</summary>
    public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) =>
        LobbyService.CreateLobby(eLobbyType, cMaxMembers);

    /// <summary>Posts LobbyEnter_t (call result and callback): success, DoesntExist or Full.</summary>
    public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) => LobbyService.JoinLobby(steamIDLobby);

    public static void LeaveLobby(CSteamID steamIDLobby) => LobbyService.LeaveLobby(steamIDLobby);

    public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) =>
        LobbyService.SetData(steamIDLobby, pchKey, pchValue);

    /// <summary>"" when the key is not set or the lobby is gone.</summary>
    public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => LobbyService.GetData(steamIDLobby, pchKey);

    public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers)
    {
        var lobby = LobbyService.FindOwned(steamIDLobby);
        if (lobby == null || cMaxMembers < 1 || cMaxMembers > LobbyService.MaxMembers) return false;
        lobby.MemberLimit = cMaxMembers;
        return true;
    }

    public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
    {
        var lobby = LobbyService.FindOwned(steamIDLobby);
        if (lobby == null) return false;
        lobby.Joinable = bLobbyJoinable;
        return true;
    }

    public static int GetNumLobbyMembers(CSteamID steamIDLobby) => LobbyService.FindOpen(steamIDLobby)?.Members.Count ?? 0;

    public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
    {
        var lobby = LobbyService.FindOpen(steamIDLobby);
        return lobby != null && iMember >= 0 && iMember < lobby.Members.Count
            ? new CSteamID(lobby.Members[iMember])
            : CSteamID.Nil;
    }

    public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
    {
        var lobby = LobbyService.FindOpen(steamIDLobby);
        return lobby != null ? new CSteamID(lobby.Owner) : CSteamID.Nil;
    }

    /// <summary>Posts the entry to every member (the sender too, as LobbyChatMsg_t); false when not a member.</summary>
    public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) =>
        LobbyService.Send(steamIDLobby, pvMsgBody, cubMsgBody);

    /// <summary>Copies at most cubData bytes of the entry and returns how many were copied (0 when unknown).</summary>
    public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData,
        int cubData, out EChatEntryType peChatEntryType) =>
        LobbyService.ReadChat(steamIDLobby, iChatID, out pSteamIDUser, pvData, cubData, out peChatEntryType);

    public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch,
        ELobbyComparison eComparisonType) =>
        LobbyService.AddStringFilter(pchKeyToMatch, pchValueToMatch, eComparisonType);

    public static void AddRequestLobbyListFilterSlotsAvailable(int nSlotsAvailable) =>
        LobbyService.AddSlotsFilter(nSlotsAvailable);

    /// <summary>Every lobby here is at the same distance, so this filter keeps them all.</summary>
    public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
    {
    }

    /// <summary>Public, joinable, open lobbies matching the pending filters (then cleared), oldest first.</summary>
    public static SteamAPICall_t RequestLobbyList() => LobbyService.RequestList();

    public static CSteamID GetLobbyByIndex(int iLobby) => LobbyService.ListEntry(iLobby);
}
