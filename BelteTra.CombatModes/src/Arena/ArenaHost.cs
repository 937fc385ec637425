/*
 * Runs the arena match on the host. Each frame, Update resets state when the lobby id changes,
 * validates settings once, reconciles the roster with the connected players, waits for any pending
 * island, then feeds a tick through Step and publishes the snapshot. Step is the single path into
 * the rules: it applies an event to the shared CombatSession.ArenaSnapshot, stores the result, and
 * runs each returned action through Execute. Hits, deaths, start requests and the debug bot
 * commands also enter through Step, which ignores every event until EnsureSettings has built the
 * rules. A remote player joins the roster only after sending a Hello message; one who stays silent
 * is kicked after a timeout.
 */
using System.Numerics;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Host;
using BelteTra.CombatModes.Net;
using static BelteTra.CombatModes.Ui.Lang;
using Steamworks;
using UnityEngine;

namespace BelteTra.CombatModes.Arena;

/// Runs the Arena on the host: it drives the pure ArenaRules with events from the game,
/// and turns the resulting actions into calls on the game (spawns, gear, kills).
internal sealed class ArenaHost : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; static callers reach the host through this.
    /// </summary>
    public static ArenaHost Instance { get; private set; } = null!;

    /// Stand-in opponent for solo testing. Steam ids are large numbers,
    /// so 1 cannot collide with a real player.
    public const ulong BotId = 1;

    /// <summary>
    /// Interval between network sends; Step sets _nextBroadcast to zero to force an immediate send.
    /// </summary>
    private const float BroadcastSeconds = 2f;
    private const float WaitLogInterval = 5f;
    /// <summary>
    /// Long enough that the "match impossible" notice effectively stays on screen.
    /// </summary>
    private const float PermanentNoticeSeconds = 3600f;

    private ArenaRules _rules = null!;
    private ArenaExecutor _executor = null!;
    /// <summary>
    /// Steam ids that sent a Hello message. Only these are allowed to join the roster.
    /// </summary>
    private readonly HashSet<ulong> _hello = [];
    /// <summary>
    /// Time each player without a Hello was first seen, used to time the kick.
    /// </summary>
    private readonly Dictionary<ulong, float> _firstSeen = [];
    private CSteamID _lobby = CSteamID.Nil;
    /// <summary>
    /// Validation runs once per lobby. After it runs, a non-null _rules means it succeeded.
    /// </summary>
    private bool _settingsChecked;
    private float _nextBroadcast;
    private float _nextWaitLog;
    // island requested but still under construction; we wait for it before placing spawns
    private int _pendingIsland = -1;

    private void Awake()
    {
        Instance = this;
        // Paired with the unsubscribe in OnDestroy.
        CombatChannel.MessageReceived += OnMessage;
    }

    private void OnDestroy() => CombatChannel.MessageReceived -= OnMessage;

    private void Update()
    {
        // A new lobby id discards the rules, executor, hello list and hit records.
        if (CombatSession.LobbyId != _lobby) ResetForLobby(CombatSession.LobbyId);
        if (!CombatSession.IsHostingArena || Player.LocalPlayer == null || Server.Instance == null) return;
        if (!EnsureSettings()) return;

        SyncRoster();
        // While an island is pending, ticks are held back until TryFinishIsland succeeds. The tick
        // also runs on the frame the island becomes ready.
        if (_pendingIsland < 0 || TryFinishIsland()) Step(new ArenaTick());
        // The executor keeps updating even on frames where the tick is held back.
        _executor.Update(Time.time);
        Publish();
    }

    /// Called by patches: is this player allowed to take damage right now ?
    public bool AllowsDamage(Player victim)
    {
        if (victim == null) return false;
        // Decided from the published snapshot; a null victim never takes damage.
        return ArenaRules.AllowsDamage(CombatSession.ArenaSnapshot, victim.SteamID, Time.time);
    }

    public void RequestStart() => Step(new ArenaStart());

    public void OnHitDealt(ulong attacker) => Step(new ArenaHit(attacker));

    /// Called by a patch when a player dies, to credit the right killer.
    public void OnPlayerDied(Player victim)
    {
        if (victim == null) return;
        // TakeCredit removes the record and returns null when the last hit is too old, which turns
        // the death into an ArenaDeath with no killer.
        var hit = HitTracker.TakeCredit(victim.SteamID, Time.time);
        var death = hit != null
            ? (ArenaEvent)new ArenaKill(hit.Attacker, victim.SteamID, hit.Weapon)
            : new ArenaDeath(victim.SteamID);
        Step(death);
    }

    /// Debug only: put an opponent in the lobby to test alone.
    public void AddBot()
    {
        if (CombatSession.Settings.DebugSolo) Step(new ArenaJoin(BotId));
    }

    /// Debug only: the local player kills the opponent with the held item.
    public void KillBot()
    {
        var me = Player.LocalPlayer;
        if (!CombatSession.Settings.DebugSolo || me == null) return;
        var item = me.Holding.HeldItem;
        // An empty weapon key when nothing is held.
        var weapon = item != null ? ItemNames.KeyOf(item.name) : "";
        Step(new ArenaKill(me.SteamID, BotId, weapon));
    }

    private void ResetForLobby(CSteamID lobby)
    {
        _lobby = lobby;
        // The executor is still null if settings were never validated for the previous lobby.
        _executor?.ResetForGame();
        _executor = null!;
        _rules = null!;
        _hello.Clear();
        _firstSeen.Clear();
        _settingsChecked = false;
        _pendingIsland = -1;
        HitTracker.Clear();
    }

    private bool EnsureSettings()
    {
        // A failed validation stays failed until the lobby changes, because ResetForLobby is the
        // only place that clears _settingsChecked.
        if (_settingsChecked) return _rules != null;
        _settingsChecked = true;

        if (!Preflight.TryValidateArena(CombatSession.ArenaSettings, CombatSession.Settings,
                CombatSession.Mode, out var settings, out var reason))
        {
            // Locks the lobby and makes it unjoinable so nobody enters a match that cannot run.
            CombatSession.LockLobby();
            SteamMatchmaking.SetLobbyJoinable(CombatSession.LobbyId, false);
            // there is no correct value to silently fall back to, say it and stop
            CombatSession.ShowNotice(Text.MatchImpossible(reason), Time.time,
                PermanentNoticeSeconds);
            return false;
        }
        CombatSession.UseArenaSettings(settings);

        _rules = new ArenaRules(settings, new SystemRandomSource(new System.Random()));
        _executor = new ArenaExecutor(settings.RandomUpgrades);
        // Starts from the lobby phase for the current mode.
        CombatSession.ArenaSnapshot = ArenaSnapshot.Lobby(CombatSession.Mode);
        return true;
    }

    private void SyncRoster()
    {
        var me = Player.LocalPlayer.SteamID;
        // The host adds itself as soon as it is missing from the snapshot.
        if (CombatSession.ArenaSnapshot.Find(me) == null) Step(new ArenaJoin(me));

        // The host and the bot always count as present, so the leave pass below never removes
        // them.
        var present = new HashSet<ulong> { me, BotId };
        foreach (var player in PlayerManager.Players.Where(p => p != null && p != Player.LocalPlayer))
        {
            present.Add(player.SteamID);
            // A player without a Hello goes through the kick timer instead of joining.
            if (!_hello.Contains(player.SteamID)) KickIfSilent(player);
            else if (CombatSession.ArenaSnapshot.Find(player.SteamID) == null) Step(new ArenaJoin(player.SteamID));
        }
        // Copied to a list first, because each Step replaces the snapshot being read.
        foreach (var left in CombatSession.ArenaSnapshot.Players.Select(p => p.SteamId)
             .Where(id => !present.Contains(id)).ToList()) Step(new ArenaLeave(left));
    }

    private void KickIfSilent(Player player)
    {
        if (CombatSession.Settings.DebugSolo) return;
        // The first sighting only records the time. The kick happens on a later frame: if first
        // seen at 10s with a timeout T, the player is kicked on the first frame at or after 10 +
        // T.
        if (!_firstSeen.TryGetValue(player.SteamID, out var first))
        {
            _firstSeen[player.SteamID] = Time.time;
            return;
        }
        if (Time.time - first < DuelSettings.HelloTimeoutSeconds) return;

        CombatModesPlugin.Log.LogWarning($"{player.SteamName} does not have the mod, kicking");
        CombatSession.ShowNotice(Text.PlayerWithoutMod(player.SteamName), Time.time, 5);
        ConnectionManager.Instance.KickSteamUserIfConnected(new CSteamID(player.SteamID));
        // If the player is still present afterwards, a fresh timer starts on the next frame.
        _firstSeen.Remove(player.SteamID);
    }

    /// Once the requested island has streamed in, build the spawn ring on it.
    private bool TryFinishIsland()
    {
        // False while the island is still loading. The status is logged at most once per
        // WaitLogInterval.
        if (!GameActions.EnsureIsland(_pendingIsland))
        {
            if (Time.time >= _nextWaitLog)
            {
                _nextWaitLog = Time.time + WaitLogInterval;
                CombatModesPlugin.Log.LogInfo($"Waiting for island {_pendingIsland} : {GameActions.IslandStatus()}");
            }
            return false;
        }
        // The spawn ring is built only once the island is ready, around its arena center.
        _executor.UseSpawns(ArenaSpawns.Compute(GameActions.ArenaCenter(), CombatSession.Settings.ArenaRadius));
        CombatModesPlugin.Log.LogInfo($"Island {_pendingIsland} ready");
        _pendingIsland = -1;
        return true;
    }

    private void Step(ArenaEvent e)
    {
        // Events that arrive before EnsureSettings succeeds are dropped.
        if (_rules == null) return;
        var before = CombatSession.ArenaSnapshot;
        var step = _rules.Apply(before, e, Time.time);
        CombatSession.ArenaSnapshot = step.Snapshot;
        if (step.Snapshot.Phase != before.Phase)
            CombatModesPlugin.Log.LogInfo($"Arena {before.Phase} -> {step.Snapshot.Phase} ({step.Snapshot.Players.Count} players, island {step.Snapshot.Island})");

        // Each action runs separately, so one failure is logged without stopping the rest.
        foreach (var action in step.Actions.ToList()) Guarded($"{action}", () => Execute(action));

        // Any other change waits for the regular interval.
        if (step.Actions.Count > 0 || step.Snapshot.Phase != before.Phase ||
            step.Snapshot.Players.Count != before.Players.Count) _nextBroadcast = 0; // resend at once
    }

    private void Execute(ArenaAction action)
    {
        switch (action)
        {
            case PrepareIsland p:
                // drop the last match's loadouts and any gear a player still wears,
                // so the next island cannot keep the previous kit
                _executor.ResetForGame();
                // A pending island holds back ticks in Update until TryFinishIsland places the
                // spawns.
                _pendingIsland = p.Island;
                break;
            case Respawn r:
                WithPlayer(r.Id, p => _executor.Respawn(p, r.Kit, Time.time));
                break;
            case Equip e:
                WithPlayer(e.Id, p => _executor.Equip(p, e.Kit));
                break;
            case RotateKit r:
                // Old loadouts are cleared before every living player receives the new kit.
                _executor.ClearLoadouts();
                foreach (var alive in CombatSession.ArenaSnapshot.Players.Where(p => p.Alive))
                    WithPlayer(alive.SteamId, p => _executor.Equip(p, r.Kit));
                break;
            case Strip s:
                _executor.Strip(s.Id);
                break;
            case StartFight:
                // Friendly fire is switched on only when the fight starts.
                ServerSettings.Instance.ToggleFriendlyFire(true);
                break;
            case EndGame end:
                CombatModesPlugin.Log.LogInfo($"Match over, winner {end.Winner}");
                break;
        }
    }

    private static void WithPlayer(ulong id, Action<Player> act)
    {
        // If no matching player is connected, the action is skipped silently.
        var player = PlayerManager.Players.FirstOrDefault(p => p != null && p.SteamID == id);
        if (player != null) act(player);
    }

    private void Publish()
    {
        var names = CombatSession.ArenaSettings.Ladder.Weapons;
        // The local display refreshes every frame, while network sends are throttled below.
        var wire = ArenaWire.From(CombatSession.ArenaSnapshot, Time.time, names);
        CombatSession.SetArenaDisplay(wire, Time.time);
        if (Time.time < _nextBroadcast) return;
        _nextBroadcast = Time.time + BroadcastSeconds;
        CombatChannel.SendArena(wire);
    }

    private void OnMessage(CSteamID sender, DuelMessage message)
    {
        // A Hello is recorded only while this client is hosting the arena.
        if (!CombatSession.IsHostingArena) return;
        if (message.Kind == MessageKind.Hello) _hello.Add(sender.m_SteamID);
    }

    private static void Guarded(string what, Action action)
    {
        // Exceptions are logged and swallowed so that Update keeps running.
        try { action(); }
        catch (Exception ex) { CombatModesPlugin.Log.LogError($"Failed ({what}) : {ex}"); }
    }
}
