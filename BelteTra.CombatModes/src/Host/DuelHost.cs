/*
 * Runs a duel from the hosting side. Each frame it resets per-lobby state when the lobby changes,
 * validates the settings once, and watches for the guest's Hello handshake. It then feeds
 * readiness, leaving, death, rematch and health-tick events into DuelRules through Step, which
 * stores the new snapshot in CombatSession, carries out the returned effect and broadcasts the
 * state. A PrepareRound effect only raises a flag: revive, inventory clearing, placement and kit
 * handout wait until the round's island is loaded. While fighting, players who leave the arena
 * radius are sent back to their spawn, and the state is rebroadcast once two seconds have passed
 * since the last send.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using static BelteTra.CombatModes.Ui.Lang;
using Steamworks;
using UnityEngine;

namespace BelteTra.CombatModes.Host
{
    using Arena = BelteTra.CombatModes.Core.ArenaGeometry;

    // Host-only. Drives the Duel rounds.
    internal sealed class DuelHost : MonoBehaviour
    {
        /// <summary>
        /// Reported as the guest's health in the tick when no guest is present.
        /// </summary>
        private const int FullHealth = 100;
        private const float ZoneCheckInterval = 1f;
        /// <summary>
        /// One hour, so the match-impossible notice effectively stays on screen.
        /// </summary>
        private const float PermanentNoticeSeconds = 3600f;
        private const float WaitLogInterval = 5f;

        /// <summary>
        /// Assigned in Awake, so the most recently awakened host is the one exposed.
        /// </summary>
        public static DuelHost? Instance { get; private set; }

        /// <summary>
        /// Lobby the per-lobby fields belong to; Update compares it to the session's lobby each
        /// frame to detect a change.
        /// </summary>
        private CSteamID _lobby = CSteamID.Nil;
        private DuelRules? _rules;
        /// <summary>
        /// Computed in TryPrepareRound and reused by SpawnFor for the fight-start placement and
        /// zone returns until the next preparation.
        /// </summary>
        private (SpawnPoint A, SpawnPoint B) _spawns;
        private Vector3 _center;
        /// <summary>
        /// Items handed out by GiveKit, destroyed at the next round preparation or on a reset to
        /// waiting.
        /// </summary>
        private readonly List<Item> _givenItems = new();
        private readonly LoadoutCache _loadouts = new();

        /// <summary>
        /// Steam ID of the last Hello sender; 0 means none. Both the handshake check and readiness
        /// compare it to the current guest's ID.
        /// </summary>
        private ulong _helloFrom;
        /// <summary>
        /// Time the current guest was first seen without a Hello; -1 means no timer is running.
        /// </summary>
        private float _guestSeenAt = -1f;

        private float _nextBroadcast;
        private float _nextZoneCheck;
        private bool _settingsChecked;

        private void Awake()
        {
            Instance = this;
            // Static event, so the handler is removed in OnDestroy to stop a destroyed host from
            // receiving messages.
            CombatChannel.MessageReceived += OnMessage;
        }

        private void OnDestroy()
        {
            CombatChannel.MessageReceived -= OnMessage;
        }

        private void Update()
        {
            if (CombatSession.LobbyId != _lobby) ResetForLobby(CombatSession.LobbyId);
            // From here on, everything requires being the duel host with a local player and a
            // running server.
            if (!CombatSession.IsHostingDuel || Player.LocalPlayer == null || Server.Instance == null) return;
            // When validation has failed, nothing below runs for the rest of this lobby.
            if (!EnsureSettings()) return;

            var guest = Guest();
            CheckHandshake(guest);
            DetectReadinessAndLeaves(guest);
            // While a preparation is pending, no tick reaches the rules until the island is ready
            // and the round has been set up; the frame it succeeds, the tick still runs.
            if (!_pendingPrepare || TryPrepareRound())
                Step(new Tick(Player.LocalPlayer.Vitals.Health, guest != null ? guest.Vitals.Health : FullHealth));
            KeepPlayersInZone();

            // Refreshes the host's own display every frame, independent of network broadcasts.
            CombatSession.SetDisplay(WireState.From(CombatSession.Snapshot, Time.time), Time.time);
            if (Time.time >= _nextBroadcast) Broadcast();
        }

        // ---- Game hooks ----

        public void OnPlayerDied(Player player)
        {
            // Any player other than the local one is counted as the guest.
            Step(new PlayerDied(player == Player.LocalPlayer ? Side.Host : Side.Guest));
        }

        public void RequestRematch()
        {
            Step(new RematchRequested());
        }

        // For tests, no second account required.
        public void SimulateGuestDeath() => Step(new PlayerDied(Side.Guest));

        /// <summary>
        /// Only the first non-local player counts as the guest, even if more are connected.
        /// </summary>
        private static Player? Guest() => PlayerManager.Players.FirstOrDefault(p => p != null && p != Player.LocalPlayer);

        // ---- Rounds ----

        private void ResetForLobby(CSteamID lobby)
        {
            _lobby = lobby;
            _rules = null;
            _helloFrom = 0;
            _guestSeenAt = -1f;
            // Clearing the flag makes EnsureSettings validate again for the new lobby, and a null
            // _rules makes Step ignore events until then.
            _settingsChecked = false;
            _pendingPrepare = false;
            _givenItems.Clear();
        }

        // A guest joining from the vanilla lobby browser has no say in the rules :
        // validate them once, when the choice is final, and stop the match rather
        // than running it with an island that does not exist.
        private bool EnsureSettings()
        {
            // Later calls reuse the first outcome: true only if validation succeeded and _rules
            // was built.
            if (_settingsChecked) return _rules != null;
            _settingsChecked = true;
            if (!Preflight.TryValidate(CombatSession.Settings, out var working, out var reason))
            {
                // On invalid settings the lobby is locked and made unjoinable, so no one else
                // arrives at a match that cannot run.
                CombatSession.LockLobby();
                SteamMatchmaking.SetLobbyJoinable(CombatSession.LobbyId, false);
                CombatSession.ShowNotice(Text.MatchImpossible(reason), Time.time, PermanentNoticeSeconds);
                return false;
            }
            // The validated copy replaces the session settings, so later reads see the working
            // values.
            CombatSession.UseSettings(working);
            _rules = new DuelRules(working, new SystemRandomSource(new System.Random()));
            return true;
        }

        // A player counts as having the mod once he sent Hello. Without the mod he must leave.
        private void CheckHandshake(Player? guest)
        {
            // Without a guest, or in solo debug, the timeout timer is stopped.
            if (guest == null || CombatSession.Settings.DebugSolo)
            {
                _guestSeenAt = -1f;
                return;
            }
            if (_guestSeenAt < 0f) _guestSeenAt = Time.time;
            if (_helloFrom == guest.SteamID) return;
            // Example: with a guest first seen at 10 s, the kick happens at 10 s plus
            // HelloTimeoutSeconds unless a Hello from that ID arrives first.
            if (Time.time - _guestSeenAt < DuelSettings.HelloTimeoutSeconds) return;
            CombatModesPlugin.Log.LogWarning(guest.SteamName + " does not have the duel mod, kicking");
            CombatSession.ShowNotice(Text.OpponentWithoutMod, Time.time, 5f);
            ConnectionManager.Instance.KickSteamUserIfConnected(new CSteamID(guest.SteamID));
            // Restarts timing in case the same guest is still listed next frame.
            _guestSeenAt = -1f;
        }

        private void DetectReadinessAndLeaves(Player? guest)
        {
            var soloTest = CombatSession.Settings.DebugSolo;
            // Solo debug counts as ready without any guest.
            var guestReady = soloTest || (guest != null && _helloFrom == guest.SteamID);
            // PlayersReady is sent every frame while waiting and ready; the rules decide what it
            // changes.
            if (CombatSession.Snapshot.Phase == DuelPhase.Waiting && guestReady) Step(new PlayersReady());
            // Outside the waiting phase, a missing guest is reported as a leave, except in solo
            // debug.
            if (CombatSession.Snapshot.Phase != DuelPhase.Waiting && !soloTest && guest == null)
                Step(new PlayerLeft(Side.Guest));
        }

        // Manual spawns only apply to the configured island ; every other island
        // gets an automatic layout.
        private bool TryPrepareRound()
        {
            var island = CombatSession.Snapshot.Island;
            // Until the island is loaded, the flag stays set and this is retried every frame.
            if (!GameActions.EnsureIsland(island))
            {
                LogIslandWait(island);
                return false;
            }
            // Cleared before preparing, so the following frames resume normal ticks.
            _pendingPrepare = false;
            _center = GameActions.ArenaCenter();
            // Re-read now : a manual point placed while waiting must be taken.
            var settings = CombatSession.Settings;
            // Manual spawns are used only when both points are set and this round's island is the
            // configured one; otherwise two points are placed around the arena centre.
            _spawns = settings.SpawnA is { } a && settings.SpawnB is { } b && island == settings.IslandIndex
                ? Arena.Facing(a, b)
                : GroundedAutoSpawns(settings.ArenaRadius);
            CombatModesPlugin.Log.LogInfo($"Island {island} ready, preparing round {CombatSession.Snapshot.Round}");
            PrepareRound();
            return true;
        }

        private float _nextWaitLog;

        private void LogIslandWait(int island)
        {
            // Logs at most once every five seconds while waiting for an island.
            if (Time.time < _nextWaitLog) return;
            _nextWaitLog = Time.time + WaitLogInterval;
            CombatModesPlugin.Log.LogInfo($"Waiting for island {island} : {GameActions.IslandStatus()}");
        }

        /// <summary>
        /// Takes the two automatic points at the given radius around _center, passes each through
        /// GameActions.Ground, then orients them to face each other.
        /// </summary>
        private (SpawnPoint A, SpawnPoint B) GroundedAutoSpawns(float radius)
        {
            var automatic = Arena.AutoSpawns(GameActions.ToNumerics(_center), radius);
            var a = GameActions.ToNumerics(GameActions.Ground(GameActions.ToUnity(automatic.A.Position)));
            var b = GameActions.ToNumerics(GameActions.Ground(GameActions.ToUnity(automatic.B.Position)));
            return Arena.Facing(a, b);
        }

        private void Step(DuelEvent duelEvent)
        {
            // Events arriving before settings are validated are dropped.
            if (_rules == null) return;
            var before = CombatSession.Snapshot;
            var step = _rules.Apply(before, duelEvent, Time.time);
            CombatSession.Snapshot = step.Snapshot;
            if (step.Snapshot.Phase != before.Phase) LogTransition(before, step);
            Execute(step.Effect);
            // When the countdown turns into fighting, both players are placed on their spawns
            // again, after the fight effect has run.
            if (before.Phase == DuelPhase.Countdown && step.Snapshot.Phase == DuelPhase.Fighting) PlaceAll();
            // Otherwise the periodic broadcast in Update carries the state.
            if (step.Effect != DuelEffect.None || step.Snapshot.Phase != before.Phase) Broadcast();
        }

        private static void LogTransition(DuelSnapshot before, DuelStep step)
        {
            var after = step.Snapshot;
            CombatModesPlugin.Log.LogInfo(
                $"Phase {before.Phase} -> {after.Phase} (round {after.Round}, score {after.HostScore}-{after.GuestScore}, " +
                $"kit {after.Kit?.Name ?? "-"}, island {after.Island}, effect {step.Effect})");
        }

        /// <summary>
        /// Set by the PrepareRound effect; cleared by a successful TryPrepareRound, by
        /// ResetToWaiting and by a lobby reset.
        /// </summary>
        private bool _pendingPrepare;

        private void Execute(DuelEffect effect)
        {
            switch (effect)
            {
                case DuelEffect.PrepareRound:
                    _pendingPrepare = true;
                    break;
                case DuelEffect.ResetToWaiting:
                {
                    // Back to waiting cancels any pending preparation, removes the round's weapons
                    // and revives the host.
                    _pendingPrepare = false;
                    Guarded("weapon cleanup", DestroyGivenItems);
                    Guarded("host revive", () => GameActions.Revive(Player.LocalPlayer!));
                    break;
                }
                case DuelEffect.StartFight:
                    // Starting the fight turns friendly fire on and heals every participant to
                    // full.
                    Guarded("friendly fire", () => ServerSettings.Instance.ToggleFriendlyFire(true));
                    foreach (var (player, side) in Participants()) Guarded("heal " + side, () => GameActions.HealToFull(player));
                    break;
            }
        }

        // Fresh equal loadouts each round.
        private void PrepareRound()
        {
            // Per participant the order is revive, clear inventory, place, give kit; each step is
            // guarded, so one failure does not skip the others.
            Guarded("weapon cleanup", DestroyGivenItems);
            _loadouts.Clear();
            // Assumes the rules have chosen a kit by the time a round is prepared.
            var kit = CombatSession.Snapshot.Kit!;
            foreach (var (player, side) in Participants())
            {
                Guarded("revive " + side, () => GameActions.Revive(player));
                // Every participant starts from nothing, whatever he carried.
                Guarded("clear inventory " + side, () => GameActions.ClearInventory(player));
                Guarded("placement " + side, () => GameActions.Place(player, SpawnFor(side)));
                Guarded("kit " + side, () => GiveKit(player, kit));
            }
        }

        private void GiveKit(Player player, Kit kit)
        {
            // ApplyRoundLoadout is invoked for each item handed out; granted items are tracked for
            // later destruction and missing names only logged.
            var (granted, missing) = GameActions.GiveKit(player, kit, ApplyRoundLoadout);
            _givenItems.AddRange(granted);
            foreach (var name in missing)
                CombatModesPlugin.Log.LogWarning("Item not found when giving : " + name);
        }

        private void ApplyRoundLoadout(string itemName, Item item)
        {
            // Random upgrades go through _loadouts, which PrepareRound clears at the start of each
            // round.
            if (CombatSession.Settings.RandomUpgrades) _loadouts.Apply(itemName, item);
        }

        private void DestroyGivenItems()
        {
            GameActions.Destroy(_givenItems);
            _givenItems.Clear();
        }

        private void PlaceAll()
        {
            foreach (var (player, side) in Participants())
                Guarded("placement " + side, () => GameActions.Place(player, SpawnFor(side)));
        }

        /// <summary>
        /// HostAtSpawnA in the snapshot decides which point of the pair belongs to the host.
        /// </summary>
        private SpawnPoint SpawnFor(Side side) => Arena.For(side, CombatSession.Snapshot.HostAtSpawnA, _spawns);

        // ---- Arena zone ----

        // Anyone found outside the arena is returned to his spawn point.
        private void KeepPlayersInZone()
        {
            var phase = CombatSession.Snapshot.Phase;
            // Only enforced while fighting or at round end, and at most once per second.
            if (phase != DuelPhase.Fighting && phase != DuelPhase.RoundEnd) return;
            if (Time.time < _nextZoneCheck) return;
            _nextZoneCheck = Time.time + ZoneCheckInterval;

            var center = GameActions.ToNumerics(_center);
            foreach (var (player, side) in Participants())
            {
                // Measured against the centre captured at the last round preparation and the
                // current ArenaRadius setting.
                if (!Arena.IsOutside(GameActions.ToNumerics(player.Transform.position), center, CombatSession.Settings.ArenaRadius)) continue;
                Guarded("return to zone " + side, () => GameActions.Place(player, SpawnFor(side)));
            }
        }

        private static (Player Player, Side Side)[] Participants()
        {
            var guest = Guest();
            // The host is always included; the guest only when present.
            return guest == null
                ? new[] { (Player.LocalPlayer!, Side.Host) }
                : new[] { (Player.LocalPlayer!, Side.Host), (guest, Side.Guest) };
        }

        // ---- Broadcast ----

        private void Broadcast()
        {
            // Pushes the periodic deadline two seconds ahead, including for broadcasts triggered
            // by Step.
            _nextBroadcast = Time.time + 2f;
            CombatChannel.Send(DuelMessage.Of(WireState.From(CombatSession.Snapshot, Time.time)));
        }

        private void OnMessage(CSteamID sender, DuelMessage message)
        {
            // Hello from any sender is recorded; a Rematch message is handled like a local rematch
            // request.
            if (message.Kind == MessageKind.Hello) _helloFrom = sender.m_SteamID;
            if (message.Kind == MessageKind.Rematch) RequestRematch();
        }

        /// <summary>
        /// Runs the action and logs any exception with its label instead of letting it propagate.
        /// </summary>
        private static void Guarded(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                // A game action failing must never take the whole game down with it.
                CombatModesPlugin.Log.LogError($"Failed ({what}) : {exception}");
            }
        }
    }
}
