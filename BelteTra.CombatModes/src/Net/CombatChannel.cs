/*
 * Carries duel and arena messages between lobby members as UTF-8 text over Steam lobby chat.
 * Sending goes through SendText, which refuses outside a duel lobby and logs when Steam rejects
 * the send. Receiving starts in OnChatMessage, which reads each chat entry into a shared buffer,
 * hands arena text to HandleArena and "HTFCM|" text to the duel decoder and Dispatch. Arena worlds
 * are applied only on clients and only when the lobby owner sent them. Duel messages pass a policy
 * check keyed on whether the sender owns the lobby, store any carried state, then raise
 * MessageReceived.
 */
using System;
using BelteTra.CombatModes.Arena;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Host;
using Steamworks;
using UnityEngine;

namespace BelteTra.CombatModes.Net
{
    /// <summary>Sends and receives our messages through the lobby chat.</summary>
    internal sealed class CombatChannel : MonoBehaviour
    {
        /// <summary>
        /// Reused for every received entry; its length is passed to GetLobbyChatEntry as the most
        /// it may write.
        /// </summary>
        private readonly byte[] _buffer = new byte[4096];

        /// <summary>
        /// Holding the callback keeps Steam's chat notifications routed to OnChatMessage; it lives
        /// from Awake until OnDestroy disposes it.
        /// </summary>
        private Callback<LobbyChatMsg_t> _chatMessage;

        /// <summary>
        /// Raised only after a duel message was accepted by MessagePolicy and any state it carried
        /// was stored.
        /// </summary>
        public static event Action<CSteamID, DuelMessage> MessageReceived;

        private void Awake()
        {
            _chatMessage = Callback<LobbyChatMsg_t>.Create(OnChatMessage);
        }

        private void OnDestroy()
        {
            _chatMessage?.Dispose();
        }

        /// <summary>Sends a duel message to the lobby; receivers check who may send it.</summary>
        public static bool Send(DuelMessage message)
        {
            // The kind's name serves only as the label in the failure warning.
            return SendText(DuelCodec.Encode(message), message.Kind.ToString());
        }

        /// <summary>The arena world. Clients act on it only when it comes from the host.</summary>
        public static bool SendArena(ArenaWire wire)
        {
            return SendText(ArenaCodec.Encode(wire), "ARENA");
        }

        private static bool SendText(string text, string label)
        {
            if (!CombatSession.IsDuelLobby) return false;

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            bool sent = SteamMatchmaking.SendLobbyChatMsg(CombatSession.LobbyId, bytes, bytes.Length);
            if (!sent) CombatModesPlugin.Log.LogWarning($"Could not send {label} message");
            return sent;
        }

        private void OnChatMessage(LobbyChatMsg_t msg)
        {
            // Entries from any other lobby are ignored, as is everything once the session is no
            // longer a duel lobby.
            if (!CombatSession.IsDuelLobby || msg.m_ulSteamIDLobby != CombatSession.LobbyId.m_SteamID) return;

            int length = SteamMatchmaking.GetLobbyChatEntry(
                CombatSession.LobbyId, (int)msg.m_iChatID, out CSteamID sender, _buffer, _buffer.Length, out EChatEntryType entryType);
            // Only ordinary chat entries with content go on; other entry types are skipped.
            if (entryType != EChatEntryType.k_EChatEntryTypeChatMsg || length <= 0) return;

            // Trailing NUL bytes are trimmed so a sender that included a terminator still decodes
            // and prefix checks still match.
            string text = System.Text.Encoding.UTF8.GetString(_buffer, 0, length).TrimEnd('\0');

            if (ArenaCodec.IsArena(text))
            {
                HandleArena(sender, text);
                return;
            }

            // Text without the prefix is treated as ordinary chat and dropped without a warning.
            if (!text.StartsWith("HTFCM|", StringComparison.Ordinal)) return;

            if (!DuelCodec.TryDecode(text, out DuelMessage message, out string reason))
            {
                CombatModesPlugin.Log.LogWarning($"Duel message rejected ({reason}) : {text}");
                return;
            }

            Dispatch(sender, message);
        }

        private static void HandleArena(CSteamID sender, string text)
        {
            if (!ArenaCodec.TryDecode(text, out ArenaWire wire, out string reason))
            {
                CombatModesPlugin.Log.LogWarning($"Arena message rejected ({reason})");
                return;
            }

            // Only clients apply the arena world, and only when the lobby owner sent it.
            if (CombatSession.IsHost) return;
            // A world sent by anyone but the current lobby owner is dropped silently.
            if (SteamMatchmaking.GetLobbyOwner(CombatSession.LobbyId) != sender) return;

            CombatSession.SetArenaDisplay(wire, Time.time);
        }

        private static void Dispatch(CSteamID sender, DuelMessage message)
        {
            // Ownership is looked up per message, so it follows the lobby owner at the time of
            // receipt.
            bool fromHost = SteamMatchmaking.GetLobbyOwner(CombatSession.LobbyId) == sender;
            if (!MessagePolicy.IsAccepted(message.Kind, fromHost, CombatSession.IsHost))
            {
                // A refusal of the local player's own message, which comes back through the same
                // chat, is not logged.
                if (sender != SteamUser.GetSteamID()) CombatModesPlugin.Log.LogWarning($"Message {message.Kind} refused from {sender.m_SteamID}");
                return;
            }

            // Stored before listeners run, so handlers of MessageReceived already see the new
            // display state.
            if (message.State != null) CombatSession.SetDisplay(message.State, Time.time);
            MessageReceived?.Invoke(sender, message);
        }
    }
}
