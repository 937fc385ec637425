/*
 * Loads duel and arena settings from the BepInEx config and checks that every game method and
 * field the mod depends on can be found. It then fills the static CombatSession and builds one
 * persistent, hidden GameObject that carries all the mod's components. Harmony patches and
 * gameplay components are attached only when the check passes; otherwise only the menu pieces are
 * created and the menu button is injected at once. CombatSession is the shared state: lobby and
 * network code write it, and ArenaHud and CombatControllers read it each frame. ArenaHud draws an
 * IMGUI arena HUD when the native HUD is not ready, and CombatActions routes its Replay and Quit
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using BelteTra.CombatModes;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Host;
using BelteTra.CombatModes.Net;
using BelteTra.CombatModes.Ui;
using BelteTra.CombatModes.Ui.Native;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
namespace BelteTra.CombatModes
{
    // BepInEx entry point. Awake runs once, and its order matters: config, then compatibility,
    // then session, then components.
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    #nullable disable
    public sealed class CombatModesPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id when patches are applied in Awake.
        /// </summary>
        public const string PluginGuid = "htf.combatmodes";

        public const string PluginName = "Combat Modes";

        public const string PluginVersion = "2.0.0";

        /// <summary>
        /// Null until Awake assigns it. Other classes in the mod log through it, for example
        /// CombatControllers when reading attachments fails.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }

        /// <summary>
        /// Persistent host of every mod component. Null before Awake.
        /// </summary>
        internal static GameObject Root { get; private set; }

        private void Awake()
        {
            Log = Logger;
            // Binding config first makes the settings exist before CombatSession.Initialize
            // receives them.
            var (settings, arena, debugKey) = ConfigBinder.Load(Config, Log);
            // The result decides below whether any Harmony patch or gameplay component is
            // installed, and it is also stored in the session.
            bool compatible = CompatibilityCheck.Run(Log);
            // Read from the Debug section and defaults to false. A missing entry is created with
            // that default.
            GameUiKit.ForceFallback = Config.Bind("Debug", "ForceImguiFallback", false, "Show the legacy IMGUI interface (diagnostics)").Value;
            // AddComponent runs each component's Awake immediately on an active object, so the
            // session must be filled before any component is added.
            CombatSession.Initialize(settings, arena, debugKey, compatible);
            Root = new GameObject("BelteTra.CombatModes");
            // DontDestroyOnLoad keeps the object and its components alive across scene loads.
            // HideAndDontSave keeps it out of the hierarchy and out of saved scenes.
            Object.DontDestroyOnLoad(Root);
            Root.hideFlags = HideFlags.HideAndDontSave;
            // MainMenuButton and CombatMenuScreen are added in both branches. The button reference
            // is kept only for the incompatible path below.
            MainMenuButton injector = Root.AddComponent<MainMenuButton>();
            Root.AddComponent<CombatMenuScreen>();
            // With any member missing, no patch is applied and none of the lobby, network, host or
            // HUD components exist.
            if (compatible)
            {
                // PatchAll scans this assembly for Harmony patch classes and applies them all.
                new Harmony(PluginGuid).PatchAll(typeof(CombatModesPlugin).Assembly);
                Root.AddComponent<CombatLobby>();
                Root.AddComponent<CombatChannel>();
                Root.AddComponent<DuelHost>();
                Root.AddComponent<BelteTra.CombatModes.Arena.ArenaHost>();
                Root.AddComponent<DuelHud>();
                Root.AddComponent<ArenaHud>();
                Root.AddComponent<CombatControllers>();
                Root.AddComponent<LobbyScreen>();
                Root.AddComponent<EndScreen>();
                Root.AddComponent<CombatHud>();
                Root.AddComponent<ScoreboardScreen>();
                Root.AddComponent<NoticeScreen>();
                Root.AddComponent<DebugTools>();
            }
            else
            {
                // Called here only when the game is incompatible, because the patched path is not
                // installed.
                injector.InjectButton();
            }
            Log.LogInfo($"{PluginName} {PluginVersion} loaded (compatible={compatible}, kits={settings.Kits.Count})");
        }
    }
    /// <summary>
    /// Static state for the current combat lobby and match. EnterDuelLobby and Reset each rewrite
    /// the per-lobby fields as a group. Settings, Mode, Notice and IsCompatible survive Reset.
    /// </summary>
    internal static class CombatSession
    {
        public const string SaveName = "__combatmodes";

        public static DuelSettings Settings { get; private set; }

        public static ArenaSettings ArenaSettings { get; private set; }

        public static string DebugPositionKey { get; private set; }

        public static bool IsCompatible { get; private set; }

        public static GameMode Mode { get; private set; }

        public static bool IsDuelLobby { get; private set; }

        public static bool IsHost { get; private set; }

        public static bool IsSearching { get; private set; }

        public static bool IsLobbyLocked { get; private set; }

        /// <summary>
        /// Set by BeginHosting and cleared by EnterDuelLobby and Reset. A value means a hosting
        /// request has been made but the lobby has not been entered yet.
        /// </summary>
        public static ELobbyType? PendingLobbyType { get; private set; }

        /// <summary>
        /// CSteamID.Nil after Reset.
        /// </summary>
        public static CSteamID LobbyId { get; private set; }

        public static DuelSnapshot Snapshot { get; set; }

        public static WireState Display { get; private set; }

        /// <summary>
        /// Time.time when Display was stored. It lets readers work out how old the received state
        /// is.
        /// </summary>
        public static float DisplayReceivedAt { get; private set; }

        public static ArenaSnapshot ArenaSnapshot { get; set; }

        public static ArenaWire ArenaDisplay { get; private set; }

        /// <summary>
        /// Time.time when ArenaDisplay arrived. ArenaHud.Remaining subtracts the elapsed time from
        /// it to count down locally between updates.
        /// </summary>
        public static float ArenaDisplayReceivedAt { get; private set; }

        public static string Notice { get; private set; }

        /// <summary>
        /// An absolute Time.time deadline, not a duration. ArenaHud hides the notice once Time.time
        /// passes it.
        /// </summary>
        public static float NoticeUntil { get; private set; }

        /// <summary>
        /// True only for the host of a lobby whose mode is Duel.
        /// </summary>
        public static bool IsHostingDuel
        {
            get
            {
                if (IsDuelLobby && IsHost)
                {
                    return Mode == GameMode.Duel;
                }
                return false;
            }
        }

        /// <summary>
        /// Any mode other than Duel counts as arena, so new modes fall here automatically.
        /// </summary>
        public static bool IsHostingArena
        {
            get
            {
                if (IsDuelLobby && IsHost)
                {
                    return Mode != GameMode.Duel;
                }
                return false;
            }
        }

        /// <summary>
        /// Unlike IsHostingArena, this is true for guests as well as the host.
        /// </summary>
        public static bool IsArenaLobby
        {
            get
            {
                if (IsDuelLobby)
                {
                    return Mode != GameMode.Duel;
                }
                return false;
            }
        }

        /// <summary>
        /// Only the duel host can block damage through this property. In arena lobbies and on
        /// guests it is always false, and DuelRules decides from the snapshot and the current time.
        /// </summary>
        public static bool BlocksDamage => IsHostingDuel && !DuelRules.AllowsDamage(Snapshot, Time.time);

        /// <summary>
        /// The host always plays Host and the joining player Guest, so both ends agree on sides
        /// without exchanging them.
        /// </summary>
        public static Side LocalSide => IsHost ? Side.Host : Side.Guest;

        /// <summary>
        /// Called once from Awake. It sets configuration only and leaves all lobby state at its
        /// defaults.
        /// </summary>
        public static void Initialize(DuelSettings settings, ArenaSettings arena, string debugPositionKey, bool compatible)
        {
            Settings = settings;
            ArenaSettings = arena;
            DebugPositionKey = debugPositionKey;
            IsCompatible = compatible;
        }

        /// <summary>
        /// Replaces the duel settings without touching the current snapshot or lobby.
        /// </summary>
        public static void UseSettings(DuelSettings settings)
        {
            Settings = settings;
        }

        public static void UseArenaSettings(ArenaSettings settings)
        {
            ArenaSettings = settings;
        }

        /// <summary>
        /// Records intent only. IsHost and IsDuelLobby stay unchanged until EnterDuelLobby runs.
        /// </summary>
        public static void BeginHosting(ELobbyType lobbyType, GameMode mode)
        {
            PendingLobbyType = lobbyType;
            Mode = mode;
        }

        /// <summary>
        /// Sets Mode before a lobby exists. EnterDuelLobby later clears IsSearching.
        /// </summary>
        public static void BeginSearch(GameMode mode)
        {
            IsSearching = true;
            Mode = mode;
        }

        /// <summary>
        /// Starts a fresh lobby: it resets lock, search, pending type, snapshots and displays. This
        /// means nothing from a previous lobby is shown.
        /// </summary>
        public static void EnterDuelLobby(CSteamID lobby, bool isHost, GameMode mode)
        {
            IsDuelLobby = true;
            IsHost = isHost;
            LobbyId = lobby;
            Mode = mode;
            IsLobbyLocked = false;
            PendingLobbyType = null;
            IsSearching = false;
            Snapshot = DuelSnapshot.Initial;
            Display = null;
            // ArenaSnapshot never holds Duel. A Duel lobby gets a Deathmatch lobby snapshot, while
            // for example a gun-game mode keeps its own mode.
            ArenaSnapshot = ArenaSnapshot.Lobby(mode == GameMode.Duel ? GameMode.Deathmatch : mode);
            ArenaDisplay = null;
        }

        public static void SetSearching(bool searching)
        {
            IsSearching = searching;
        }

        public static void LockLobby()
        {
            IsLobbyLocked = true;
        }

        public static void SetDisplay(WireState state, float receivedAt)
        {
            Display = state;
            DisplayReceivedAt = receivedAt;
        }

        public static void SetArenaDisplay(ArenaWire wire, float receivedAt)
        {
            ArenaDisplay = wire;
            ArenaDisplayReceivedAt = receivedAt;
        }

        /// <summary>
        /// Example: now = 10 with the default 5 seconds gives NoticeUntil = 15.
        /// </summary>
        public static void ShowNotice(string text, float now, float seconds = 5f)
        {
            Notice = text;
            NoticeUntil = now + seconds;
        }

        /// <summary>
        /// Leaves Mode, Settings, ArenaSettings and the notice as they were. Only the lobby
        /// membership, host flags and match state return to defaults.
        /// </summary>
        public static void Reset()
        {
            IsLobbyLocked = false;
            IsDuelLobby = false;
            IsHost = false;
            IsSearching = false;
            PendingLobbyType = null;
            LobbyId = CSteamID.Nil;
            Snapshot = DuelSnapshot.Initial;
            Display = null;
            ArenaSnapshot = ArenaSnapshot.Lobby(GameMode.Deathmatch);
            ArenaDisplay = null;
        }
    }
    /// <summary>
    /// Checks by name that the game still has the methods and fields the mod patches or reads.
    /// </summary>
    internal static class CompatibilityCheck
    {
        /// <summary>
        /// Methods are matched by name among those declared directly on the type. Any overload with
        /// that name counts as present.
        /// </summary>
        private static readonly (Type Type, string Method)[] Methods = new (Type, string)[]
        {
            (typeof(Server), "TeleportPlayer"), (typeof(Server), "RespawnPlayer"), (typeof(PlayerVitals), "TakeDamage"), (typeof(PlayerVitals), "ServerResetVitals"), (typeof(PlayerVitals), "Heal"), (typeof(PlayerDying), "ServerDie"), (typeof(SteamManager), "CreateLobby"), (typeof(SteamManager), "OnLobbyCreated"), (typeof(SteamManager), "LeaveLobby"), (typeof(SteamManager), "JoinLobby"),
            (typeof(SaveManager), "LoadAllServers"), (typeof(SaveManager), "SaveServer"), (typeof(SaveManager), "CreateServer"), (typeof(SaveManager), "OnServerLoaded"), (typeof(SaveManager), "PlayerHasFinishedTutorial"), (typeof(SaveSystem), "DeleteServer"), (typeof(MainMenuManager), "Start"), (typeof(MainMenuManager), "ToggleMenu"), (typeof(ConnectionManager), "KickSteamUserIfConnected"), (typeof(OnlineIslandManager), "TpToSpecificIsland"),
            (typeof(GameInfo), "GetSpawnable"), (typeof(Item), "SetSyncedHolder"), (typeof(Item), "DestroyItem"), (typeof(ServerSettings), "ToggleFriendlyFire"), (typeof(PlayerCamera), "ToggleMouse"), (typeof(AchievementManager), "CheckAttachmentsAchievement"), (typeof(PlayerThinking), "ThinkingInput"), (typeof(Player), "get_BlockInputs"), (typeof(PauseManager), "PauseInput"), (typeof(Server), "RpcLogic___RespawnPlayer___2210451296"),
            (typeof(Server), "RpcLogic___ResurrectPlayer___2247010027"), (typeof(PlayerDying), "MouseClick"), (typeof(DeathUI), "ToggleDeathUI"), (typeof(PauseManager), "OnPause"), (typeof(Server), "RpcLogic___HitPlayer___2449261505")
        };
        /// <summary>
        /// Each field is looked up through AccessTools.Field. A null result means missing.
        /// </summary>
        private static readonly (Type Type, string Field)[] Fields = new (Type, string)[]
        {
            (typeof(PlayerDying), "_player"), (typeof(PlayerInventory), "_items"), (typeof(PlayerVitals), "_player"), (typeof(CanvasManager), "_allMainMenuButtons"), (typeof(PauseManager), "_pauseHolder"), (typeof(PauseManager), "_serverButtons"), (typeof(PauseManager), "_instance"), (typeof(DeathUI), "_friendsHelpText"), (typeof(DeathUI), "_giveUpMask"), (typeof(DeathUI), "_giveUpEvent"),
            (typeof(DeathUI), "_giveUpHolderEvent"), (typeof(Attachments), "_sights"), (typeof(Attachments), "_barrelAttachments"), (typeof(Attachments), "_bulletUpgrades"), (typeof(Attachments), "_quiverUpgrades"), (typeof(Attachments), "_extendedMagInfo"), (typeof(Attachments), "_laserSight"), (typeof(Melee), "_sharpnessUpgrades")
        };
        /// <summary>
        /// Gathers the missing methods and then the missing fields as "Type.Member" strings. It
        /// logs each one as a separate error, so every missing member is reported rather than just
        /// the first. It returns true only when the list is empty.
        /// </summary>
        public static bool Run(ManualLogSource log)
        {
            List<string> list = (from m in Methods
                                 where !(from x in AccessTools.GetDeclaredMethods(m.Type)
                                         where x.Name == m.Method
                                         select x).Any()
                                 select m).Concat(from f in Fields
                                                  where AccessTools.Field(f.Type, f.Field) == null
                                                  select f).Select(x => x.Item1.Name + "." + x.Item2).ToList();
            foreach (string item in list)
            {
                log.LogError($"Incompatible: {item} not found in this game version");
            }
            return list.Count == 0;
        }
    }
    internal static class ConfigBinder
    {
        /// <summary>
        /// Duel settings are loaded first because ArenaSettings.FromRaw takes them as an input.
        /// Warnings from both conversions go to the log as warnings, not errors.
        /// </summary>
        public static (DuelSettings Settings, ArenaSettings Arena, string DebugKey) Load(ConfigFile config, ManualLogSource log)
        {
            DuelSettings settings = LoadDuel(config, log);
            RawArenaSettings defaults = ArenaSettings.Defaults;
            // Config.Bind creates an entry with the default when it is absent and otherwise
            // returns the stored value. The raw values are then passed to FromRaw together with
            // the duel settings. The ranges in the descriptions are only text shown to the user.
            ArenaSettings arena = ArenaSettings.FromRaw(new RawArenaSettings(config.Bind("Arena", "KillTarget", defaults.KillTarget, "Free-for-all: kills to win (1-100)").Value, config.Bind("Arena", "TimeLimitSeconds", defaults.TimeLimitSeconds, "Free-for-all: max duration in seconds (60-3600)").Value, config.Bind("Arena", "KitRotationSeconds", defaults.KitRotationSeconds, "Free-for-all: kit changes every N seconds (30-600)").Value, config.Bind("Arena", "RespawnSeconds", defaults.RespawnSeconds, "Respawn delay in seconds (0-15)").Value, config.Bind("Arena", "SpawnProtectionSeconds", defaults.SpawnProtectionSeconds, "Spawn protection in seconds (0-10)").Value, config.Bind("Arena", "Ladder", defaults.Ladder, "Gun game: weapons separated by ';', the last must be knife").Value), settings, out IReadOnlyList<string> warnings);
            foreach (string item in warnings)
            {
                log.LogWarning(item);
            }
            // Returned as typed, with no key-name validation here.
            string debugKey = config.Bind("Debug", "DebugPositionKey", "F9", "Key that shows your position (Input System key name)").Value;
            return (Settings: settings, Arena: arena, DebugKey: debugKey);
        }

        private static DuelSettings LoadDuel(ConfigFile config, ManualLogSource log)
        {
            RawDuelSettings defaults = DuelSettings.Defaults;
            // Arguments are positional and must follow RawDuelSettings' parameter order. Entries
            // are spread across the Match, Arena and Debug sections.
            DuelSettings result = DuelSettings.FromRaw(new RawDuelSettings(config.Bind("Match", "RoundsToWin", defaults.RoundsToWin, "Rounds to win the duel (1-15)").Value, config.Bind("Match", "RoundTimeSeconds", defaults.RoundTimeSeconds, "Max round duration in seconds (15-600)").Value, config.Bind("Match", "CountdownSeconds", defaults.CountdownSeconds, "Countdown before each round in seconds (0-10)").Value,
                  config.Bind("Arena", "ArenaRadius", defaults.ArenaRadius, "Combat zone radius in meters (10-500)").Value, config.Bind("Arena", "IslandIndex", defaults.IslandIndex, "Index of the island used as arena (0-255)").Value,
                  config.Bind("Match", "Kits", defaults.Kits, "Weapon kits: kits separated by ';', items by '+'").Value, config.Bind("Arena", "SpawnA", defaults.SpawnA, "Spawn A 'x,y,z' (vide = automatique)").Value,
                  config.Bind("Arena", "SpawnB", defaults.SpawnB, "Spawn B 'x,y,z' (vide = automatique)").Value, config.Bind("Debug", "DebugSolo", defaults.DebugSolo, "Duel against a fake opponent (development)").Value,
                  config.Bind("Arena", "IslandRotation", defaults.IslandRotation, "Switch island every round (otherwise IslandIndex only)").Value, config.Bind("Match", "RandomUpgrades", defaults.RandomUpgrades, "Random weapon attachments each round, identical for everyone").Value), out IReadOnlyList<string> warnings);
            foreach (string item in warnings)
            {
                log.LogWarning(item);
            }
            return result;
        }
    }
}
namespace BelteTra.CombatModes.Ui
{
    /// <summary>
    /// IMGUI arena HUD. It draws only in non-duel lobbies and only while GameUiKit.HudReady is
    /// false.
    /// </summary>
    internal sealed class ArenaHud : MonoBehaviour
    {
        /// <summary>
        /// All layout is written for a screen 1080 units tall and scaled to the real height.
        /// </summary>
        private const float ReferenceHeight = 1080f;

        private const float PanelWidth = 560f;

        private const float RowHeight = 34f;

        private GUIStyle _top;

        private GUIStyle _big;

        private GUIStyle _banner;

        private GUIStyle _row;

        /// <summary>
        /// Runs every IMGUI event. Styles are created lazily because GUI.skin is only usable inside
        /// OnGUI.
        /// </summary>
        private void OnGUI()
        {
            if (GameUiKit.HudReady)
            {
                return;
            }
            if (!CombatSession.IsArenaLobby)
            {
                return;
            }
            EnsureStyles();
            // Example: a 1280×720 screen gives a scale of 0.667, so the logical width is 1920 and
            // the layout matches a 1080p screen.
            float scale = Screen.height / ReferenceHeight;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            float width = Screen.width / scale;
            DrawNotice(width);
            // Null until the first arena state arrives from the host. Until then only a connecting
            // label is shown.
            ArenaWire display = CombatSession.ArenaDisplay;
            if (display == null)
            {
                GUI.Label(new Rect(0f, 40f, width, 60f), Lang.Text.ConnectingToHost, _top);
                return;
            }
            DrawPhase(display, width);
        }

        private void DrawPhase(ArenaWire w, float width)
        {
            switch (w.Phase)
            {
                case ArenaPhase.Lobby:
                    DrawLobby(w, width);
                    break;
                case ArenaPhase.Preparing:
                    GUI.Label(new Rect(0f, 40f, width, 60f), Lang.Text.PreparingIsland, _top);
                    break;
                case ArenaPhase.Countdown:
                    DrawTop(w, width);
                    // The countdown number comes from the locally extrapolated remaining time, not
                    // from the last received value.
                    GUI.Label(new Rect(0f, 380f, width, 200f), HudFormatter.CountdownNumber(Remaining(w)).ToString(), _big);
                    break;
                case ArenaPhase.Playing:
                    DrawTop(w, width);
                    // Without a keyboard, Keyboard.current is null and the scoreboard is never
                    // shown during play.
                    if (Keyboard.current?.tabKey.isPressed ?? false)
                    {
                        DrawScoreboard(w, width, 200f);
                    }
                    break;
                case ArenaPhase.Ended:
                    DrawEnd(w, width);
                    break;
            }
        }

        /// <summary>
        /// Example: RemainingMs = 30000 received at Time.time 100 gives 25.5 seconds at Time.time
        /// 104.5. The result can go negative if updates stop.
        /// </summary>
        private static double Remaining(ArenaWire w)
        {
            return w.RemainingMs / 1000.0 - (Time.time - CombatSession.ArenaDisplayReceivedAt);
        }

        /// <summary>
        /// Draws a 640-wide box centred on the logical width, with the top line above and the
        /// sub-line below.
        /// </summary>
        private void DrawTop(ArenaWire w, float width)
        {
            GUI.Box(new Rect(width / 2f - 320f, 20f, 640f, 90f), GUIContent.none);
            GUI.Label(new Rect(width / 2f - 320f, 25f, 640f, 45f), ArenaHudFormatter.TopLine(Lang.Text, w, CombatUiState.LocalId, CombatUiState.NameOf), _top);
            GUI.Label(new Rect(width / 2f - 320f, 65f, 640f, 40f), ArenaHudFormatter.SubLine(Lang.Text, w, CombatUiState.LocalId, Remaining(w)), _row);
        }

        private void DrawLobby(ArenaWire w, float width)
        {
            float left = width / 2f - PanelWidth / 2f;
            // The panel grows with the number of players. Example: 3 players give a height of 160
            // + 3×34 = 262.
            GUI.Box(new Rect(left, 200f, PanelWidth, 160f + w.Players.Count * RowHeight), GUIContent.none);
            GUI.Label(new Rect(left, 210f, PanelWidth, 40f), Lang.Text.LobbyTitle(Lang.Text.ModeLabel(w.Mode), w.Players.Count, ArenaSettings.MaxPlayers), _top);
            for (int i = 0; i < w.Players.Count; i++)
            {
                GUI.Label(new Rect(left, 260f + i * RowHeight, PanelWidth, RowHeight), CombatUiState.NameOf(w.Players[i].SteamId), _row);
            }
            // Buttons sit below the list. Example: 3 players put them at y = 270 + 102 = 372.
            float buttonY = 270f + w.Players.Count * RowHeight;
            if (CombatSession.IsHost)
            {
                // Start stays disabled until the minimum player count is met. GUI.enabled is
                // restored right after so the Quit button is not disabled as well.
                GUI.enabled = w.Players.Count >= ArenaRules.MinPlayers;
                if (GUI.Button(new Rect(left + 40f, buttonY, 220f, 50f), Lang.Text.Start))
                {
                    CombatActions.Replay();
                }
                GUI.enabled = true;
            }
            else
            {
                GUI.Label(new Rect(left + 20f, buttonY, 260f, 50f), Lang.Text.WaitingForHost, _row);
            }
            // Every player can quit, host or guest.
            if (GUI.Button(new Rect(left + PanelWidth - 260f, buttonY, 220f, 50f), Lang.Text.Quit))
            {
                CombatActions.Quit();
            }
        }

        /// <summary>
        /// Rows come from ArenaHudFormatter.Ranking, and the rank shown is one-based.
        /// </summary>
        private void DrawScoreboard(ArenaWire w, float width, float y)
        {
            IReadOnlyList<ArenaWirePlayer> ranking = ArenaHudFormatter.Ranking(w);
            float left = width / 2f - PanelWidth / 2f;
            GUI.Box(new Rect(left, y, PanelWidth, 20f + ranking.Count * RowHeight), GUIContent.none);
            for (int i = 0; i < ranking.Count; i++)
            {
                GUI.Label(new Rect(left, y + 10f + i * RowHeight, PanelWidth, RowHeight), ArenaHudFormatter.Row(Lang.Text, i + 1, ranking[i], w.Mode, CombatUiState.NameOf), _row);
            }
        }

        private void DrawEnd(ArenaWire w, float width)
        {
            GUI.Label(new Rect(0f, 100f, width, 100f), ArenaHudFormatter.EndBanner(Lang.Text, w, CombatUiState.LocalId, CombatUiState.NameOf), _banner);
            DrawScoreboard(w, width, 220f);
            // Uses the full player count to place buttons below the scoreboard drawn at 220.
            // Example: 4 players put them at y = 396.
            float y = 260f + w.Players.Count * RowHeight;
            if (CombatSession.IsHost)
            {
                GUI.enabled = w.Players.Count >= ArenaRules.MinPlayers;
                if (GUI.Button(new Rect(width / 2f - 230f, y, 210f, 60f), Lang.Text.PlayAgain))
                {
                    CombatActions.Replay();
                }
                GUI.enabled = true;
            }
            if (GUI.Button(new Rect(width / 2f + 20f, y, 210f, 60f), Lang.Text.Quit))
            {
                CombatActions.Quit();
            }
        }

        /// <summary>
        /// Shown while Time.time has not passed NoticeUntil and the text is not empty.
        /// </summary>
        private void DrawNotice(float width)
        {
            if (!(Time.time > CombatSession.NoticeUntil) && CombatSession.Notice.Length != 0)
            {
                GUI.Label(new Rect(0f, 130f, width, 40f), CombatSession.Notice, _top);
            }
        }

        private void EnsureStyles()
        {
            // All four styles are built together, so checking one of them is enough.
            if (_top != null)
            {
                return;
            }
            _top = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 28,
                fontStyle = FontStyle.Bold
            };
            _big = new GUIStyle(_top)
            {
                fontSize = 140
            };
            _banner = new GUIStyle(_top)
            {
                fontSize = 60
            };
            _row = new GUIStyle(_top)
            {
                fontSize = 22,
                fontStyle = FontStyle.Normal
            };
        }
    }
    /// <summary>
    /// Button handlers shared by the HUDs.
    /// </summary>
    internal static class CombatActions
    {
        /// <summary>
        /// Outside duels it asks the arena host to start. In a duel the host starts the rematch
        /// locally, and a guest sends a rematch request to the host. Nothing happens if the needed
        /// host instance does not exist.
        /// </summary>
        public static void Replay()
        {
            if (!CombatUiState.IsDuel)
            {
                BelteTra.CombatModes.Arena.ArenaHost.Instance?.RequestStart();
            }
            else if (CombatSession.IsHost)
            {
                DuelHost.Instance?.RequestRematch();
            }
            else
            {
                CombatChannel.Send(DuelMessage.Rematch());
            }
        }

        /// <summary>
        /// Leaves the Steam lobby as a client-initiated leave, then opens the main menu.
        /// </summary>
        public static void Quit()
        {
            SteamManager.LeaveLobby(DisconnectReason.ClientLeave);
            MainMenuManager.ToggleMenu(true);
        }
    }
    /// <summary>
    /// Per-frame upkeep while combat screens are up: it keeps the cursor matching the screen and
    /// refreshes the local loadout text.
    /// </summary>
    internal sealed class CombatControllers : MonoBehaviour
    {
        private const float RefreshInterval = 0.5f;

        private const float RefillWindow = 2f;

        /// <summary>
        /// Empty outside the Lobby and Fight screens or when there is no local player.
        /// </summary>
        public static string LoadoutText { get; private set; } = "";

        /// <summary>
        /// Last cursor state applied, so ToggleMouse is called only when the wanted state changes.
        /// </summary>
        private bool _cursorFreed;

        /// <summary>
        /// Alive state from the previous frame. It is used to detect a respawn edge.
        /// </summary>
        private bool _wasAlive;

        private float _refillUntil;

        private float _nextRefresh;

        private void Update()
        {
            CombatScreen screen = CombatUiState.Screen;
            KeepCursor(screen);
            TrackLoadout(screen);
        }

        /// <summary>
        /// Applies the cursor state only on a change. If something else re-locks the cursor while
        /// it should be free, it frees it again on the next frame.
        /// </summary>
        private void KeepCursor(CombatScreen screen)
        {
            bool free = CombatUiRules.FreesCursor(screen);
            if (free != _cursorFreed)
            {
                _cursorFreed = free;
                // Leaving combat (None) is the way back to the menu, which has freed the cursor
                // itself; only combat screens lock it again.
                if (screen != CombatScreen.None) PlayerCamera.ToggleMouse(free);
            }
            else if (free && Cursor.lockState != CursorLockMode.None)
            {
                PlayerCamera.ToggleMouse(true);
            }
        }

        /// <summary>
        /// A switch from dead to alive opens a short ammo-refill window. The loadout text is
        /// re-read at most every RefreshInterval seconds.
        /// </summary>
        private void TrackLoadout(CombatScreen screen)
        {
            bool localAlive = CombatUiState.LocalAlive;
            if (localAlive && !_wasAlive)
            {
                // Example: respawning at Time.time 50 refills ammo on each refresh until 52.
                _refillUntil = Time.time + RefillWindow;
            }
            _wasAlive = localAlive;
            if ((screen != CombatScreen.Lobby && screen != CombatScreen.Fight) || Player.LocalPlayer == null)
            {
                LoadoutText = "";
            }
            else if (!(Time.time < _nextRefresh))
            {
                _nextRefresh = Time.time + RefreshInterval;
                try
                {
                    // In the lobby ammo is refilled on every refresh. In a fight it is refilled
                    // only inside the post-respawn window.
                    if (screen == CombatScreen.Lobby || Time.time < _refillUntil)
                    {
                        WeaponUpgrades.RefillLocalAmmo(Player.LocalPlayer);
                    }
                    LoadoutText = WeaponUpgrades.Describe(Player.LocalPlayer);
                }
                catch (Exception ex)
                {
                    CombatModesPlugin.Log.LogError($"Could not read attachments : {ex}");
                }
            }
        }
    }

}
