using BelteTra.CombatModes.Example;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace BelteTra.CombatModes.Tests.Jobs;

/// <summary>
/// The example host, started once per test run (a second load would patch twice), with the
/// config a user might have left malformed. Everything printed goes to one buffer.
/// </summary>
internal static class Host
{
    public const string ConfigPath = "BepInEx/config/htf.combatmodes.cfg";
    private static readonly StringWriter Output = new();
    private static HostConsole _console;

    /// <summary>What the host printed while it started.</summary>
    public static string StartLog { get; private set; }

    public static void Ensure()
    {
        if (_console != null) return;
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, "[Match]\nRoundsToWin = 99\nKits = pistol++knife\n\n[Arena]\nSpawnA = 1,2\n\n[Debug]\nDebugPositionKey = Banana\n");
        Console.SetOut(Output);
        _console = new HostConsole(Output);
        _console.Start();
        StartLog = Output.ToString();
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public static string Run(params string[] lines)
    {
        int from = Output.GetStringBuilder().Length;
        foreach (var line in lines) _console.Run(line);
        return Output.ToString().Substring(from);
    }
}

/// <summary>Each job test starts in the main menu, in English, with the native screens.</summary>
[Collection("host")]
public abstract class JobTest
{
    protected JobTest()
    {
        Host.Ensure();
        GameHost.BackToMenu();
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        BelteTra.CombatModes.Ui.Native.GameUiKit.ForceFallback = false;
        Host.Run("frames 3");
        // Close the combat menu if a test left it open.
        while (Host.Run("screen").Contains("native button: Back")) Host.Run("click Back");
    }

    protected static string Run(params string[] lines) => Host.Run(lines);
}
