using System.Globalization;
using System.Reflection;
using BepInEx;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Button = UnityEngine.UI.Button;

namespace BelteTra.CombatModes.Example;

/// <summary>
/// Does the host's part around the plugin: BepInEx's chainloader (a GameObject per
/// [BepInPlugin] type of the plugin assemblies beside this program), the game stand-in's boot,
/// and the console commands that play the user and the remote players.
/// </summary>
public sealed class HostConsole
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly TextWriter _out;

    public HostConsole(TextWriter output) => _out = output;

    public bool QuitRequested => FrameDriver.QuitRequested;

    /// <summary>Loads the plugins, boots the menu and runs the first frames.</summary>
    public void Start()
    {
        foreach (var type in PluginTypes())
        {
            var attribute = type.GetCustomAttribute<BepInPlugin>();
            _out.WriteLine($"[Info   :   BepInEx] Loading [{attribute.Name} {attribute.Version}]");
            var holder = new GameObject(attribute.GUID);
            Object.DontDestroyOnLoad(holder);
            holder.AddComponent(type);
        }
        GameHost.Boot();
        Frames(3);
    }

    /// <summary>Every [BepInPlugin] type in the assemblies beside the host, as the chainloader finds them.</summary>
    private static IEnumerable<Type> PluginTypes()
    {
        var folder = AppContext.BaseDirectory;
        foreach (var path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
        {
            Assembly assembly;
            try { assembly = Assembly.LoadFrom(path); }
            catch (BadImageFormatException) { continue; }
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t)
                                                   && t.GetCustomAttribute<BepInPlugin>() != null))
                yield return type;
        }
    }

    /// <summary>Runs one command line; unknown commands and bad arguments say so and change nothing.</summary>
    public void Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith('#')) return;
        _out.WriteLine("> " + line);
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var rest = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        try
        {
            Execute(parts[0], parts.Skip(1).ToArray(), rest);
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
        {
            _out.WriteLine($"host: bad arguments for '{parts[0]}' ({e.Message})");
        }
    }

    private void Execute(string command, string[] args, string rest)
    {
        switch (command)
        {
            case "frames": Frames(int.Parse(args[0], Inv)); return;
            case "wait": Frames((int)Math.Ceiling(float.Parse(args[0], Inv) / FrameDriver.Step)); return;
            case "click": Click(rest); return;
            case "key":
                // Pressed for one frame, then one more so the screens show what it did.
                Keyboard.current.Press(ParseKey(args[0]));
                Frames(2);
                return;
            case "hold": Keyboard.current.Hold(ParseKey(args[0])); Frames(1); return;
            case "release": Keyboard.current.Release(ParseKey(args[0])); Frames(1); return;
            case "screen": ShowScreen(); return;
            case "join": GameHost.RemoteJoin(Id(args[0]), string.Join(' ', args.Skip(1))); break;
            case "leave": GameHost.RemoteLeave(Id(args[0])); break;
            case "say": SteamStandIn.RemoteChat(SteamStandIn.LocalLobby, Id(args[0]), rest.Substring(args[0].Length).Trim()); break;
            case "lobby": OpenLobby(args); break;
            case "hit":
                GameHost.Hit(Id(args[0]), Id(args[1]), int.Parse(args[2], Inv), args.Length > 3 ? args[3] : null);
                break;
            case "die": GameHost.Die(Id(args[0])); break;
            case "move":
                GameHost.Move(Id(args[0]), new Vector3(float.Parse(args[1], Inv), float.Parse(args[2], Inv), float.Parse(args[3], Inv)));
                break;
            case "respawn": GameHost.RequestRespawn(Id(args[0])); break;
            case "resurrect": GameHost.RequestResurrect(Id(args[0])); break;
            case "giveup": GameHost.GiveUpClick(); break;
            case "locale": LocalizationSettings.SelectedLocale = Locale.CreateLocale(args[0]); break;
            default:
                _out.WriteLine($"host: unknown command '{command}'");
                return;
        }
        // The game's Steam manager delivers callbacks in its own Update: a second frame lets the
        // screens show what they brought.
        Frames(2);
    }

    private static void Frames(int count)
    {
        for (var i = 0; i < count && !FrameDriver.QuitRequested; i++) FrameDriver.RunFrame();
    }

    /// <summary>"me" names the local user; anything else is a Steam id.</summary>
    private static ulong Id(string text) =>
        text == "me" ? SteamUser.GetSteamID().m_SteamID : ulong.Parse(text, Inv);

    private static Key ParseKey(string name) =>
        Enum.TryParse<Key>(name, true, out var key) ? key : throw new FormatException($"unknown key '{name}'");

    private void OpenLobby(string[] args)
    {
        var data = args.Skip(2).Select(a => a.Split('=', 2))
            .ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : "");
        var lobby = SteamStandIn.RemoteOpenLobby(Id(args[0]), args[1], data);
        _out.WriteLine($"host: lobby {lobby.m_SteamID} of {args[1]}");
    }

    /// <summary>An active, interactable native button with that label, else an IMGUI button.</summary>
    private void Click(string label)
    {
        var button = NativeButtons().FirstOrDefault(b => b.Label == label && b.Button.interactable).Button;
        if (button != null)
        {
            button.Click();
            Frames(1);
            return;
        }
        FrameDriver.QueueImguiClick(label);
        Frames(1);
        if (!FrameDriver.ImguiClickTaken) _out.WriteLine($"host: no button '{label}' on screen");
        // IMGUI acts while it draws: one more frame draws what the click did.
        Frames(1);
    }

    private static IEnumerable<(Button Button, string Label)> NativeButtons() =>
        Resources.FindObjectsOfTypeAll<Button>()
            .Where(b => b.gameObject.activeInHierarchy)
            .Select(b => (b, b.GetComponentInChildren<TMP_Text>(true)?.text ?? ""));

    /// <summary>What the IMGUI and the native UI show now, the cursor and the local player's input block.</summary>
    private void ShowScreen()
    {
        _out.WriteLine("screen:");
        foreach (var line in FrameDriver.ImguiLastFrame) _out.WriteLine("  imgui " + line);
        foreach (var root in Resources.FindObjectsOfTypeAll<GameObject>()
                     .Where(g => g.transform.parent == null && g.activeSelf))
            Describe(root.transform);
        var local = Player.LocalPlayer;
        _out.WriteLine($"  cursor {Cursor.lockState}, inputs {(local == null ? "no local player" : local.BlockInputs ? "blocked" : "free")}");
    }

    private void Describe(Transform node)
    {
        if (!node.gameObject.activeSelf) return;
        var button = node.GetComponent<Button>();
        if (button != null)
        {
            var label = button.GetComponentInChildren<TMP_Text>(true)?.text ?? "";
            _out.WriteLine($"  native button{(button.interactable ? "" : " (disabled)")}: {label}");
            return;
        }
        var text = node.GetComponent<TMP_Text>();
        if (text != null && !string.IsNullOrEmpty(text.text) && text.alpha > 0f)
            _out.WriteLine("  native text: " + text.text.Replace("\n", " / "));
        for (var i = 0; i < node.childCount; i++) Describe(node.GetChild(i));
    }
}
