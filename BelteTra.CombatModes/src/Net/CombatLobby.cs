/*
 * Handles Steam matchmaking for the combat modes. Hosting creates a lobby that is then tagged with
 * the mod tag, mod version and mode, and given a per-mode member limit. Quick match requests open
 * lobbies with matching tags and game version, joins the first result, or hosts a public lobby if
 * none is found. While a quick-match host waits alone, it rescans every five seconds and may leave
 * to join another waiting lobby chosen by QuickMatchPolicy. Entered lobbies are checked against
 * the tags before the session enters them, guests send Hello every two seconds until the host's
 * state shows them in, and the host keeps the lobby joinable only while it is unlocked and below
 * its limit.
 */
using System;
using System.Collections;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using static BelteTra.CombatModes.Ui.Lang;
using Steamworks;
using UnityEngine;

namespace BelteTra.CombatModes.Net
{
    // All Steam matchmaking on the main thread : SteamMatchmaking must only be called there.
    internal sealed class CombatLobby : MonoBehaviour
    {
        /// <summary>
        /// Written on lobby creation and used as search filters and entry checks.
        /// </summary>
        public const string TagKey = "htf_combat";
        public const string TagValue = "1";
        public const string VersionKey = "htf_combat_ver";
        public const string ModeKey = "htf_mode";
        private const string GameVersionKey = "version";

        private const float HelloInterval = 2f;
        private const float RescanInterval = 5f;
        /// <summary>
        /// Pause between leaving the old lobby and joining the merge target.
        /// </summary>
        private const float MergeJoinDelay = 1f;

        public static CombatLobby Instance { get; private set; }

        /// <summary>
        /// Handles are kept in fields so the registrations stay alive until OnDestroy disposes
        /// them.
        /// </summary>
        private Callback<LobbyEnter_t> _entered;
        private Callback<LobbyChatUpdate_t> _membersChanged;
        private CallResult<LobbyMatchList_t> _lobbyList;

        private float _nextHello;
        private float _nextRescan;
        /// <summary>
        /// Lobby this client created through quick match; Nil otherwise. Only that lobby is
        /// rescanned and merged from.
        /// </summary>
        private CSteamID _quickMatchLobby = CSteamID.Nil;

        private void Awake()
        {
            Instance = this;
            _entered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            _membersChanged = Callback<LobbyChatUpdate_t>.Create(OnMembersChanged);
            _lobbyList = CallResult<LobbyMatchList_t>.Create(OnLobbyList);
        }

        private void OnDestroy()
        {
            _entered?.Dispose();
            _membersChanged?.Dispose();
            _lobbyList?.Dispose();
        }

        /// <summary>
        /// Starts the session as host, then sets up the game server and requests Steam lobby
        /// creation.
        /// </summary>
        public void Host(GameMode mode, bool isPublic)
        {
            CombatSession.BeginHosting(isPublic ? ELobbyType.k_ELobbyTypePublic : ELobbyType.k_ELobbyTypeFriendsOnly, mode);
            SaveManager.OnServerLoaded();
            SaveManager.CreateServer(CombatSession.SaveName, true, isPublic, Difficulty.NORMAL);
            SteamManager.CreateLobby();
            CombatModesPlugin.Log.LogInfo($"Creating {GameModes.Tag(mode)} lobby (public={isPublic})");
        }

        public void StartQuickMatch(GameMode mode)
        {
            CombatSession.BeginSearch(mode);
            RequestOpenLobbies(mode);
        }

        private void RequestOpenLobbies(GameMode mode)
        {
            // Every filter added before RequestLobbyList applies to that request: same mod tag,
            // mod version, game version and mode, at least one free slot, any distance.
            SteamMatchmaking.AddRequestLobbyListStringFilter(TagKey, TagValue, ELobbyComparison.k_ELobbyComparisonEqual);
            SteamMatchmaking.AddRequestLobbyListStringFilter(VersionKey, CombatModesPlugin.PluginVersion, ELobbyComparison.k_ELobbyComparisonEqual);
            SteamMatchmaking.AddRequestLobbyListStringFilter(GameVersionKey, Application.version, ELobbyComparison.k_ELobbyComparisonEqual);
            SteamMatchmaking.AddRequestLobbyListStringFilter(ModeKey, GameModes.Tag(mode), ELobbyComparison.k_ELobbyComparisonEqual);
            SteamMatchmaking.AddRequestLobbyListFilterSlotsAvailable(1);
            SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
            // The result arrives in OnLobbyList through the CallResult.
            _lobbyList?.Set(SteamMatchmaking.RequestLobbyList(), null);
        }

        public void CancelSearch()
        {
            CombatSession.SetSearching(false);
            SteamManager.LeaveLobby(DisconnectReason.Left);
        }

        // ---- Callbacks ----

        public static void OnDuelLobbyCreated(CSteamID lobby)
        {
            // A public lobby type marks a quick-match lobby; friends-only lobbies open the invite
            // overlay instead.
            var isQuickMatch = CombatSession.PendingLobbyType == ELobbyType.k_ELobbyTypePublic;
            var mode = CombatSession.Mode;
            SteamMatchmaking.SetLobbyData(lobby, TagKey, TagValue);
            SteamMatchmaking.SetLobbyData(lobby, VersionKey, CombatModesPlugin.PluginVersion);
            SteamMatchmaking.SetLobbyData(lobby, ModeKey, GameModes.Tag(mode));
            SteamMatchmaking.SetLobbyMemberLimit(lobby, GameModes.MaxMembers(mode));
            CombatSession.EnterDuelLobby(lobby, true, mode);
            // Recorded so IsWaitingAloneInQuickMatch recognizes this lobby later.
            if (Instance != null) Instance._quickMatchLobby = isQuickMatch ? lobby : CSteamID.Nil;
            if (!isQuickMatch)
                SteamFriends.ActivateGameOverlayInviteDialog(lobby);
            CombatModesPlugin.Log.LogInfo($"Lobby {GameModes.Tag(mode)} {lobby.m_SteamID} ready");
        }

        // ---- Matchmaking loop ----

        public static CSteamID Opponent()
        {
            // Returns the first lobby member that is not this user, or Nil when alone.
            var me = SteamUser.GetSteamID();
            var count = SteamMatchmaking.GetNumLobbyMembers(CombatSession.LobbyId);
            for (var i = 0; i < count; i++)
            {
                var member = SteamMatchmaking.GetLobbyMemberByIndex(CombatSession.LobbyId, i);
                if (member != me) return member;
            }
            return CSteamID.Nil;
        }

        private void OnLobbyList(LobbyMatchList_t result, bool ioFailure)
        {
            // The same callback serves both a fresh search and a host's rescan; a rescan only
            // tries to merge and ignores failures.
            if (IsWaitingAloneInQuickMatch())
            {
                if (!ioFailure) TryMerge(result);
                return;
            }
            if (!CombatSession.IsSearching) return;
            // A failed or empty search turns into hosting a public lobby, which then waits and
            // rescans.
            if (ioFailure || result.m_nLobbiesMatching == 0)
            {
                CombatModesPlugin.Log.LogInfo("No open lobby found, creating a public lobby");
                Host(CombatSession.Mode, isPublic: true);
                return;
            }
            // Nearest first (SlotsAvailable alone is sorted by numerical distance).
            var target = SteamMatchmaking.GetLobbyByIndex(0);
            CombatModesPlugin.Log.LogInfo("Lobby found: " + target.m_SteamID);
            SteamManager.JoinLobby(target.m_SteamID);
        }

        private bool IsWaitingAloneInQuickMatch()
        {
            if (!CombatSession.IsDuelLobby || !CombatSession.IsHost
                || CombatSession.LobbyId != _quickMatchLobby) return false;
            var waitingInLobby = CombatSession.Mode == GameMode.Duel
                ? CombatSession.Snapshot.Phase == DuelPhase.Waiting
                : CombatSession.ArenaSnapshot.Phase == ArenaPhase.Lobby;
            return waitingInLobby
                && SteamMatchmaking.GetNumLobbyMembers(CombatSession.LobbyId) == 1;
        }

        private void TryMerge(LobbyMatchList_t result)
        {
            var candidates = new System.Collections.Generic.List<OpenLobby>();
            // Collects every match with its member count for the merge policy.
            for (var i = 0; i < (int)result.m_nLobbiesMatching; i++)
            {
                var id = SteamMatchmaking.GetLobbyByIndex(i);
                candidates.Add(new OpenLobby(id.m_SteamID, SteamMatchmaking.GetNumLobbyMembers(id)));
            }
            var multiPlayer = CombatSession.Mode != GameMode.Duel;
            // The policy receives this lobby's own ID alongside the candidates and may return
            // none, in which case the host stays.
            var target = QuickMatchPolicy.MergeTarget(CombatSession.LobbyId.m_SteamID, candidates, multiPlayer);
            if (target is not { } steamId) return;
            CombatModesPlugin.Log.LogInfo($"Found another waiting lobby ({steamId}), joining it");
            StartCoroutine(MoveTo(steamId, CombatSession.Mode));
        }

        private IEnumerator MoveTo(ulong lobby, GameMode mode)
        {
            // Clearing the marker first stops rescans; the session is put back into searching
            // before the delayed join.
            _quickMatchLobby = CSteamID.Nil;
            SteamManager.LeaveLobby(DisconnectReason.Left);
            CombatSession.BeginSearch(mode);
            yield return new WaitForSeconds(MergeJoinDelay);
            SteamManager.JoinLobby(lobby);
        }

        private void Update()
        {
            RescanWhileAlone();
            // Only guests of a combat lobby send Hello, and only while NeedsHello holds, at most
            // every two seconds.
            if (!CombatSession.IsDuelLobby || CombatSession.IsHost || !NeedsHello()) return;
            if (Time.time < _nextHello) return;
            _nextHello = Time.time + HelloInterval;
            CombatChannel.Send(DuelMessage.Hello());
        }

        private static bool NeedsHello()
        {
            // Duel guests keep greeting until the host's state leaves Waiting; other modes until
            // this user appears in the arena player list.
            if (CombatSession.Mode == GameMode.Duel)
                return CombatSession.Display == null || CombatSession.Display.Phase == DuelPhase.Waiting;
            var me = SteamUser.GetSteamID().m_SteamID;
            return CombatSession.ArenaDisplay == null
                || CombatSession.ArenaDisplay.Players.All(p => p.SteamId != me);
        }

        // Quick match keeps hosting its own lobby, on every mode.
        private void RescanWhileAlone()
        {
            if (Time.time < _nextRescan) return;
            // The rescan deadline only moves while waiting alone, so the first rescan can happen
            // as soon as this becomes true.
            if (!IsWaitingAloneInQuickMatch()) return;
            _nextRescan = Time.time + RescanInterval;
            RequestOpenLobbies(CombatSession.Mode);
        }

        private void OnLobbyEntered(LobbyEnter_t callback)
        {
            // A failed join ends any search with a notice.
            if (callback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                EndSearch(Text.LobbyUnavailable);
                return;
            }
            var lobby = new CSteamID(callback.m_ulSteamIDLobby);
            // Lobbies without the mod tag or with another mod version are ignored silently; a game
            // version mismatch ends the search with a notice.
            if (SteamMatchmaking.GetLobbyData(lobby, TagKey) != TagValue) return;
            if (SteamMatchmaking.GetLobbyData(lobby, VersionKey) != CombatModesPlugin.PluginVersion) return;
            if (SteamMatchmaking.GetLobbyData(lobby, GameVersionKey) != Application.version)
            {
                EndSearch(Text.LobbyOtherGameVersion);
                return;
            }
            // The host's own lobby was already entered when it was created.
            if (SteamMatchmaking.GetLobbyOwner(lobby) == SteamUser.GetSteamID()) return; // our own lobby
            // An unreadable mode tag falls back to Duel.
            var mode = GameModes.TryParseTag(SteamMatchmaking.GetLobbyData(lobby, ModeKey), out var parsed)
                ? parsed
                : GameMode.Duel;
            CombatSession.EnterDuelLobby(lobby, false, mode);
            // Zeroing the deadline sends the first Hello on the next Update.
            _nextHello = 0f;
        }

        // Only called when a join actually fails.
        private static void EndSearch(string notice)
        {
            // Outside a search, a failed join shows nothing.
            if (!CombatSession.IsSearching) return;
            CombatSession.SetSearching(false);
            CombatSession.ShowNotice(notice, Time.time, 5f);
            CombatModesPlugin.Log.LogWarning(notice);
        }

        private void OnMembersChanged(LobbyChatUpdate_t update)
        {
            // Only the host reacts, and only to updates for the current lobby.
            if (!CombatSession.IsDuelLobby || !CombatSession.IsHost || update.m_ulSteamIDLobby != CombatSession.LobbyId.m_SteamID) return;
            var members = SteamMatchmaking.GetNumLobbyMembers(CombatSession.LobbyId);
            // With a member limit of N, the lobby stays joinable while fewer than N members are in
            // it and it is not locked.
            SteamMatchmaking.SetLobbyJoinable(CombatSession.LobbyId,
                !CombatSession.IsLobbyLocked && members < GameModes.MaxMembers(CombatSession.Mode));
        }
    }
}
