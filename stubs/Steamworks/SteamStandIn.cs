// Stand-in helper (not a Steamworks API) for the Combat Modes plugin's host here: names users and
// plays remote users in the in-memory lobby service (join, leave, chat, open a lobby).
using System.Collections.Generic;

namespace Steamworks;

public static class SteamStandIn
{
    /// <summary>The persona name of a user.</summary>
    public static void SetName(ulong id, string name) => LobbyService.SetName(id, name);

    /// <summary>The lobby the local user is in now, or Nil.</summary>
    public static CSteamID LocalLobby => new(LobbyService.LocalLobby);

    /// <summary>The open lobby a user is a member of, or Nil.</summary>
    public static CSteamID LobbyOf(ulong user) => LobbyService.LobbyOf(user);

    /// <summary>
    /// A remote user enters the lobby (the local user, if a member, gets LobbyChatUpdate_t Entered).
    /// False, with a [Steam] line, when the lobby is gone, full or not joinable.
    /// </summary>
    public static bool RemoteJoin(CSteamID lobby, ulong user, string name) => LobbyService.RemoteJoin(lobby, user, name);

    /// <summary>
    /// A remote member leaves (LobbyChatUpdate_t Left). The owner leaving closes the lobby: every member
    /// is removed, the local user included. False when the user was not a member.
    /// </summary>
    public static bool RemoteLeave(CSteamID lobby, ulong user) => LobbyService.RemoteLeave(lobby, user);

    /// <summary>A remote member posts chat (UTF-8). False when the user is not a member.</summary>
    public static bool RemoteChat(CSteamID lobby, ulong user, string text) => LobbyService.RemoteChat(lobby, user, text);

    /// <summary>
    /// A remote user's public, joinable lobby with that data. Member limit 8, or the data's
    /// "max_members" value when it is a number from 1 to 250. A user who already owns an open lobby
    /// sets that lobby's data instead (one lobby at a time).
    /// </summary>
    public static CSteamID RemoteOpenLobby(ulong owner, string name, IReadOnlyDictionary<string, string> data) =>
        LobbyService.RemoteOpenLobby(owner, name, data);
}
