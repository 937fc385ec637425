// Stand-in for Steamworks.NET's SteamUser and SteamFriends (the local user's id and name, other
// users' names, the invite overlay), written for the Combat Modes plugin's host here.
using System;

namespace Steamworks;

public static class SteamUser
{
    public static CSteamID GetSteamID() => new(LobbyService.LocalId);
}

public static class SteamFriends
{
    public static string GetPersonaName() => LobbyService.LocalName;

    /// <summary>"[unknown]" for a user whose name was never given.</summary>
    public static string GetFriendPersonaName(CSteamID steamIDFriend) => LobbyService.Name(steamIDFriend.m_SteamID);

    /// <summary>There is no overlay here: the request is printed.</summary>
    public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) =>
        Console.WriteLine($"[Steam] invite dialog opened for lobby {steamIDLobby.m_SteamID}");
}
