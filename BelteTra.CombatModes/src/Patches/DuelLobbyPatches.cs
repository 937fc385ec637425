using HarmonyLib;
using Steamworks;
using UnityEngine;
using BelteTra.CombatModes.Net;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>Gives the duel lobby the type we asked for, instead of a friends one.</summary>
    [HarmonyPatch(typeof(SteamManager), "CreateLobby")]
    internal static class CreateDuelLobbyPatch
    {
        private static bool Prefix()
        {
            ELobbyType? type = CombatSession.PendingLobbyType;
            if (type == null) return true;

            // A pending lobby type without the combat save loaded is a stale request, so it is
            // dropped and the game creates its own lobby.
            if (SaveManager.CurServerSave?.Name != CombatSession.SaveName)
            {
                CombatSession.Reset();
                return true;
            }

            // The member cap follows the chosen mode; returning false stops the game's own friends
            // lobby from being made.
            SteamMatchmaking.CreateLobby(type.Value, Core.GameModes.MaxMembers(CombatSession.Mode));
            return false;
        }
    }

    /// <summary>Hands the created duel lobby to our own flow, or reports Steam's refusal.</summary>
    [HarmonyPatch(typeof(SteamManager), "OnLobbyCreated")]
    internal static class TagDuelLobbyPatch
    {
        private static void Postfix(LobbyCreated_t callback)
        {
            // Lobbies the game creates for itself are left to the game.
            if (CombatSession.PendingLobbyType == null) return;

            if (callback.m_eResult != EResult.k_EResultOK)
            {
                CombatModesPlugin.Log.LogError($"Duel lobby creation refused by Steam : {callback.m_eResult}");
                CombatSession.Reset();
                // The session is reset before the notice, and the notice stays up for five
                // seconds.
                CombatSession.ShowNotice(Ui.Lang.Text.SteamRefusedLobby, Time.time, 5f);
                return;
            }

            CombatLobby.OnDuelLobbyCreated(new CSteamID(callback.m_ulSteamIDLobby));
        }
    }

    /// <summary>Leaving the lobby ends the combat session.</summary>
    [HarmonyPatch(typeof(SteamManager), "LeaveLobby")]
    internal static class ResetSessionOnLeavePatch
    {
        private static void Postfix() => CombatSession.Reset();
    }

    /// <summary>Gives the main menu its own button, once its own buttons exist.</summary>
    [HarmonyPatch(typeof(MainMenuManager), "Start")]
    internal static class InjectDuelButtonPatch
    {
        private static void Postfix() => Ui.MainMenuButton.Instance?.InjectButton();
    }

    /// <summary>Keeps the fake save out of the actual save list.</summary>
    [HarmonyPatch(typeof(SaveManager), "LoadAllServers")]
    internal static class HideDuelSavePatch
    {
        private static void Postfix()
        {
            // The combat save is removed by name each time the list loads, so it never shows up as
            // a server the player can pick.
            SaveManager.ServerSaves.RemoveAll(s => s.Name == CombatSession.SaveName);
        }
    }

    /// <summary>The fake save is never written.</summary>
    [HarmonyPatch(typeof(SaveManager), nameof(SaveManager.SaveServer))]
    internal static class SkipDuelSavePatch
    {
        /// <summary>
        /// Skipping the write keeps the combat save off disk.
        /// </summary>
        private static bool Prefix() => SaveManager.CurServerSave?.Name != CombatSession.SaveName;
    }

    /// <summary>
    /// In a combat lobby the tutorial counts as finished, so the game never starts it.
    /// </summary>
    [HarmonyPatch(typeof(SaveManager), nameof(SaveManager.PlayerHasFinishedTutorial))]
    internal static class SkipTutorialInDuelPatch
    {
        private static bool Prefix(ref bool __result)
        {
            if (!CombatSession.IsDuelLobby) return true;

            // Reporting the tutorial as finished stops the game from starting it in a combat
            // lobby.
            __result = true;
            return false;
        }
    }
}
