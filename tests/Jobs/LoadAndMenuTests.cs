/*
 * Job tests for plugin load and the menu entry. The start log shows the warnings for the malformed
 * config the host writes, every key is written to the config file, and Harmony patches
 * PlayerVitals.TakeDamage. The Combat Modes entry opens and backs out of the native menu, also
 * after the menu scene reloads, and opens the IMGUI panel when the fallback is forced.
 */
using HarmonyLib;

namespace BelteTra.CombatModes.Tests.Jobs;

public class LoadAndMenuTests : JobTest
{
    [Fact]
    public void Load_BindsEveryKey_FallsBackOnBadValues_AndPatches()
    {
        // These come from the malformed values written by Host.Ensure. The kit count is the
        // fallback default kits.
        Assert.Contains("[Warning:Combat Modes] RoundsToWin=99 out of range [1-15], using default 5", Host.StartLog);
        Assert.Contains("Invalid Kits (empty item in kit 'pistol++knife'), using default kits", Host.StartLog);
        Assert.Contains("SpawnA='1,2' invalid (expected format x,y,z), using automatic calculation", Host.StartLog);
        Assert.Contains("[Info   :Combat Modes] Combat Modes 2.0.0 loaded (compatible=True, kits=7)", Host.StartLog);

        var config = File.ReadAllText(Host.ConfigPath);
        // Every key appears in the file after load, including keys the prepared file lacked.
        foreach (var key in new[] { "RoundsToWin", "RoundTimeSeconds", "CountdownSeconds", "Kits", "RandomUpgrades",
                     "ArenaRadius", "IslandIndex", "SpawnA", "SpawnB", "IslandRotation", "KillTarget", "TimeLimitSeconds",
                     "KitRotationSeconds", "RespawnSeconds", "SpawnProtectionSeconds", "Ladder", "DebugSolo",
                     "DebugPositionKey", "ForceImguiFallback" })
            Assert.Contains($"\n{key} = ", config);
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(PlayerVitals) && m.Name == "TakeDamage");
    }

    [Fact]
    public void MenuEntry_OpensTheNativeMenu_AndBacksOut_AlsoAfterTheMenuIsReloaded()
    {
        var menu = Run("screen");
        Assert.Contains("native button: Combat Modes\n  native button: Quit", menu);

        var modes = Run("click Combat Modes", "screen");
        Assert.Contains("native button: Free-for-all", modes);
        // The mode list replaces the main menu buttons.
        Assert.DoesNotContain("native button: Play", modes);

        var launch = Run("click Gun Game", "screen");
        Assert.Contains("native button: Invite friends\n  native button: Quick match\n  native button: Back", launch);

        // Escape steps back one screen, to the mode list; Back then returns to the main menu.
        Assert.Contains("native button: 1v1 Duel", Run("key Escape", "screen"));
        Assert.Contains("native button: Play", Run("click Back", "screen"));

        // The menu scene is loaded anew: the screen uses the new menu's panels.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        // After the scene reload, Boot and the wait let the entry find the new menu's panels.
        GameHost.Boot();
        Run("wait 6");
        var reloaded = Run("click Combat Modes", "screen");
        Assert.Contains("native button: Free-for-all", reloaded);
        Assert.DoesNotContain("native button: Play", reloaded);
        Assert.Contains("native button: Play", Run("click Back", "screen"));
    }

    [Fact]
    public void MenuEntry_WithImguiFallback_OpensThePanel()
    {
        // The JobTest constructor sets this back to false, so no cleanup is needed.
        BelteTra.CombatModes.Ui.Native.GameUiKit.ForceFallback = true;

        var modes = Run("click Combat Modes", "screen");
        Assert.Contains("imgui window: COMBAT MODES", modes);
        Assert.Contains("imgui button: Gun Game", modes);
        Assert.Contains("imgui button: Invite friends", Run("click 1v1 Duel", "screen"));
        Assert.Contains("imgui button: Free-for-all", Run("click Back", "screen"));
        // The second Back closes the panel entirely.
        Assert.DoesNotContain("imgui", Run("click Back", "screen"));
    }
}
