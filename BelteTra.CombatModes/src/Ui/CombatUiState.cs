/*
 * Derives what the combat HUDs show from CombatSession's latest duel or arena wire plus Steam
 * identity lookups. It keeps no state of its own: every member is computed on each read, and the
 * session mode decides whether the duel or the arena wire is consulted. Remaining extrapolates the
 * wire's countdown from the moment that wire arrived.
 */
using System.Linq;
using BelteTra.CombatModes.Arena;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Net;
using Steamworks;
using UnityEngine;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// Presentation facts both HUDs read: which screen is on and who is
/// locally alive.
/// </summary>
internal static class CombatUiState
{
    public static bool InCombat => CombatSession.IsDuelLobby;
    public static bool IsDuel => CombatSession.Mode == GameMode.Duel;

    public static CombatScreen Screen
    {
        get
        {
            // Outside a combat lobby, any wire still held by the session is ignored.
            if (!InCombat) return CombatScreen.None;
            return IsDuel
                ? CombatUiRules.ScreenFor(CombatSession.Display?.Phase)
                : CombatUiRules.ScreenFor(CombatSession.ArenaDisplay?.Phase);
        }
    }

    public static ulong LocalId => SteamUser.GetSteamID().m_SteamID;
    public static ulong OwnerId => SteamMatchmaking.GetLobbyOwner(CombatSession.LobbyId).m_SteamID;

    /// <summary>
    /// Always false in duels; in arena a missing wire makes the comparison null, which is not true,
    /// so the player counts as not alive.
    /// </summary>
    public static bool LocalAlive
        => !IsDuel
           && CombatSession.ArenaDisplay?.Players.Any(p => p.SteamId == LocalId && p.Alive) == true;

    public static string NameOf(ulong id)
    {
        if (id == ArenaHost.BotId) return Lang.Text.Bot; // the arena bot
        return id == LocalId
            ? SteamFriends.GetPersonaName()
            : SteamFriends.GetFriendPersonaName(new CSteamID(id));
    }

    public static string OpponentName
    {
        get
        {
            var opponent = CombatLobby.Opponent();
            return opponent == CSteamID.Nil ? Lang.Text.Opponent : SteamFriends.GetFriendPersonaName(opponent);
        }
    }

    /// <summary>
    /// Seconds left in the current wire, counted down from when it was received
    /// (see <see cref="CombatSession.DisplayReceivedAt"/>). Covers both modes.
    /// </summary>
    public static double Remaining()
    {
        if (IsDuel)
        {
            var wire = CombatSession.Display;
            // Example: RemainingMs 5000 received at Time.time 10 gives 5 - 1.5 = 3.5 at time 11.5;
            // the result is not clamped and goes below zero once the time has run out.
            return wire == null ? 0 : wire.RemainingMs / 1000.0 - (Time.time - CombatSession.DisplayReceivedAt);
        }
        var arena = CombatSession.ArenaDisplay;
        return arena == null ? 0 : arena.RemainingMs / 1000.0 - (Time.time - CombatSession.ArenaDisplayReceivedAt);
    }
}
