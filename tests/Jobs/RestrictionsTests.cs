/*
 * Each test feeds a script of clicks, keys, waits and chat to Run and checks substrings of the
 * text transcript it returns. The transcript holds log lines and screen dumps. Later Run calls
 * continue from the state earlier calls left, so a test builds on its own lobby.
 * GameHost.BackToMenu resets to the menu between phases.
 */
using BelteTra.CombatModes.Ui.Native;

namespace BelteTra.CombatModes.Tests.Jobs;

public class RestrictionsTests : JobTest
{
    /// <summary>
    /// Peer id used by the join and say commands so a second player enters the lobby.
    /// </summary>
    private const string Bob = "76561198000000002";

    [Fact]
    public void Restrictions_HoldInACombatLobby_AndNotInAPlainWorld()
    {
        // Inside the lobby the cursor must be hidden and game input blocked.
        var lobby = Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "wait 1", "screen");
        Assert.Contains("cursor None, inputs blocked", lobby);

        // After the fight starts, the journal key, pause menu, dying, giving up, respawning and
        // resurrecting are all tried, so every blocked action has a chance to show up.
        var fight = Run($"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", "wait 6", "screen", "key J", "key Escape", "screen",
            "key Escape", "die me", "screen", "giveup", "respawn me", "resurrect me");
        Assert.Contains("item given", fight);
        Assert.Contains("cursor Locked, inputs free", fight);
        Assert.Contains("native button: Quit to Menu", fight);
        Assert.Contains("native text: You died", fight);
        // None of these strings may appear anywhere in the fight transcript, which proves each
        // action was refused.
        foreach (var blocked in new[] { "attachment achievement", "journal opened", "Invite Friends", "Click to give up",
                     "gave up", "respawned", "resurrected" })
            Assert.DoesNotContain(blocked, fight);

        // The stand-in's menu cannot start a plain world, so the game's own server start is called.
        GameHost.BackToMenu();
        SaveManager.CreateServer("Plain", true, false, Difficulty.NORMAL);
        SteamManager.CreateLobby();
        // The same keys in an ordinary world must open the journal, show the invite and give-up
        // texts and allow giving up and respawning.
        var plain = Run("wait 1", "key J", "key J", "key Escape", "screen", "key Escape", "die me", "screen", "giveup");
        // The world is deleted before the asserts, so a failing assert does not leave it behind.
        SaveSystem.DeleteServer("Plain");
        foreach (var shown in new[] { "journal opened", "native button: Invite Friends", "native text: Click to give up",
                     "native text: A friend can revive you at your body", "Player gave up", "Player respawned" })
            Assert.Contains(shown, plain);
    }

    [Fact]
    public void Quit_FromTheLobby_LeavesTheMenuCursorFree()
    {
        // Two frames after Quit, the menu is back with no local player, so the lobby's
        // restrictions no longer hold.
        var menu = Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "wait 1", "click Quit", "frames 2", "screen");
        Assert.Contains("native button: Combat Modes", menu);
        Assert.Contains("cursor None, inputs no local player", menu);
    }

    [Fact]
    public void Screens_ShowTheArena_NativeAndImgui_InFrench()
    {
        // In French, clicks must use the translated labels. The free-for-all lobby shows 1 of 8
        // players, and Lancer stays disabled with only the host.
        var lobby = Run("locale fr", "click Combat Modes", "click Mêlée générale", "click Inviter des amis", "wait 1", "screen");
        Assert.Contains("native text: SALON — Mêlée générale (1/8)", lobby);
        Assert.Contains("native button (disabled): Lancer", lobby);

        // Once Bob has joined, Lancer becomes enabled. Holding Tab shows the scoreboard.
        var fight = Run($"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", "frames 2", "click Lancer", "wait 6", "hold Tab", "screen",
            "release Tab");
        Assert.Contains("native text: Toi : 0  ·  Leader : ", fight);
        Assert.Contains("native text: CLASSEMENT", fight);
        Assert.Contains(". Player — 0 kills / 0 morts", fight);

        // Forcing the fallback redraws the same HUD through imgui, and its labels follow the
        // current locale.
        GameUiKit.ForceFallback = true;
        Assert.Contains("imgui label: Toi : 0  ·  Leader : ", Run("frames 1", "screen"));
        Assert.Contains("imgui label: You: 0  ·  Leader: ", Run("locale en", "frames 1", "screen"));
    }

    [Fact]
    public void DebugTools_Position_SoloDuel_AndArenaBot()
    {
        // The host's config names an unknown position key, so the warning and the F9 fallback are
        // checked.
        Assert.Contains("[Warning:Combat Modes] DebugPositionKey 'Banana' unknown, using F9", Host.StartLog);
        var settings = CombatSession.Settings;
        // DebugSolo is turned on for this test only; the finally block restores the original
        // settings.
        CombatSession.UseSettings(settings with { DebugSolo = true });
        try
        {
            // In solo mode the duel runs without a second player, and F10 gives the local player
            // round 1 (1-0).
            var duel = Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "wait 7", "key F10");
            Assert.Contains("Phase Countdown -> Fighting", duel);
            Assert.Contains("Phase Fighting -> RoundEnd (round 1, score 1-0", duel);

            GameHost.BackToMenu();
            // F9 logs and shows the position, and F11 adds a Bot to the lobby.
            var lobby = Run("click Combat Modes", "click Free-for-all", "click Invite friends", "wait 1", "key F9", "key F11", "screen");
            Assert.Contains("[Info   :Combat Modes] Position: 0.0,0.0,0.0", lobby);
            Assert.Contains("native text: Position: 0.0,0.0,0.0", lobby);
            Assert.Contains("native text: Bot", lobby);

            // F10 in the fight counts as a kill of the Bot by the player, as the scoreboard rows
            // show.
            var kill = Run("click Start", "wait 6", "key F10", "hold Tab", "screen", "release Tab");
            Assert.Contains("native text: 1. Player — 1 kills / 0 deaths", kill);
            Assert.Contains("native text: 2. Bot — 0 kills / 1 deaths", kill);
        }
        finally
        {
            CombatSession.UseSettings(settings);
        }
    }
}
