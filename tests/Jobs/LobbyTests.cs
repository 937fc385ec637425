/*
 * Job tests for creating and joining lobbies. Invite hosting makes a friends-only lobby of 8,
 * tagged with mod, mode and game version, and writes no save. A settings set with no usable kit
 * blocks creation. Quick match joins a matching lobby or hosts a public one of 2, then merges into
 * a lower-id lobby of the same mode. A guest repeats HELLO until a STATE admits it; a lobby that
 * disappears or changes version ends the search.
 */
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Tests.Jobs;

public class LobbyTests : JobTest
{
    /// <summary>
    /// Tags every fake lobby carries; each test appends its own mode.
    /// </summary>
    private const string Tags = "htf_combat=1 htf_combat_ver=2.0.0 version=1.4.2";

    [Fact]
    public void HostWithInvite_MakesTheHiddenSave_AndATaggedFriendsLobby()
    {
        var log = Run("click Combat Modes", "click Gun Game", "click Invite friends", "frames 10", "screen");

        Assert.Contains("(FriendsOnly, member limit 8)", log);
        foreach (var tag in new[] { "htf_combat=1", "htf_combat_ver=2.0.0", "htf_mode=gungame", "version=1.4.2" })
            Assert.Contains(" data " + tag, log);
        Assert.Contains("invite dialog opened", log);
        Assert.Contains("[Game] tutorial asked: True", log);
        // The hidden save is never written, and after quitting it is not listed in the play
        // screen.
        Assert.DoesNotContain("save written", log);
        Assert.Contains("native text: Player (host)", log);

        Run("click Quit", "click Play");
        Assert.DoesNotContain(SaveName, Run("screen"));
    }

    private const string SaveName = "__combatmodes";

    [Fact]
    public void HostWithInvite_WithNoValidKit_ShowsTheNotice_AndCreatesNothing()
    {
        var settings = CombatSession.Settings;
        // Neither kit survives the availability check, as the notice confirms.
        CombatSession.UseSettings(settings.WithKits(KitParser.Parse("raygun;laser+sword", out _)));
        try
        {
            var log = Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "screen");
            Assert.Contains("native text: No valid weapon kit in htf.combatmodes.cfg (see the log)", log);
            Assert.DoesNotContain("[Steam] lobby", log);
        }
        finally
        {
            CombatSession.UseSettings(settings);
        }
    }

    [Fact]
    public void QuickMatch_JoinsASameModeLobby_OrHostsAPublicOne()
    {
        // Eve's lobby is another mode and Olaf's another game version, so neither matches a duel
        // search.
        Run($"lobby 76561198000000021 Eve {Tags} htf_mode=ffa", $"lobby 76561198000000022 Olaf {Tags} htf_mode=duel version=1.3.0");
        var hosted = Run("click Combat Modes", "click 1v1 Duel", "click Quick match", "wait 1");
        Assert.Contains("No open lobby found, creating a public lobby", hosted);
        Assert.Contains("(Public, member limit 2)", hosted);

        // Eve's lobby (lower id) turns to duel: the lone host's rescan merges into it.
        var merged = Run($"lobby 76561198000000021 Eve htf_mode=duel", "wait 7", "screen");
        // The lone host's periodic rescan finds Eve's lower-id lobby and moves there.
        Assert.Contains("Found another waiting lobby", merged);
        Assert.Contains("native text: Eve (host)", merged);
        Run("leave 76561198000000021", "leave 76561198000000022");
    }

    [Fact]
    public void QuickMatch_Cancel_StopsTheSearch()
    {
        Run($"lobby 76561198000000023 Ana {Tags} htf_mode=duel", "click Combat Modes", "click 1v1 Duel", "click Quick match");
        Assert.Contains("native button: Cancel", Run("screen"));

        // After Cancel nothing is joined, even though Ana's lobby exists.
        var log = Run("click Cancel", "wait 1", "screen");
        Assert.DoesNotContain("joined lobby", log);
        Assert.Contains("native button: Quick match", log);
        Run("leave 76561198000000023");
    }

    [Fact]
    public void JoinAsGuest_SendsHelloUntilAdmitted()
    {
        var log = Run($"lobby 76561198000000024 Ivo {Tags} htf_mode=duel", "click Combat Modes", "click 1v1 Duel",
            "click Quick match", "wait 5");
        // HELLO repeats until admission: three times in 5 s.
        Assert.Equal(3, Count(log, "Player: HTFCM|1|HELLO"));

        // Any STATE from the owner admits the guest and stops the HELLOs.
        var admitted = Run("say 76561198000000024 HTFCM|1|STATE|1|1|0|0|1000|pistol+knife|-1|0|-1|0|0", "wait 5");
        Assert.DoesNotContain("HELLO", admitted);
        Run("leave 76561198000000024");
    }

    /// <summary>
    /// The lobby is gone, or its version changes, before admission: the search ends with a warning
    /// and no HELLO.
    /// </summary>
    [Theory]
    [InlineData("leave 76561198000000025", "This lobby is no longer available, start a new quick match")]
    [InlineData("lobby 76561198000000025 Una version=1.3.9", "This lobby uses a different version of the game")]
    public void JoinAsGuest_ALobbyGoneOrOfAnotherVersion_EndsTheSearchWithANotice(string meanwhile, string notice)
    {
        Run($"lobby 76561198000000025 Una {Tags} htf_mode=duel", "click Combat Modes", "click 1v1 Duel", "click Quick match");

        var log = Run(meanwhile, "wait 1");
        Assert.Contains("[Warning:Combat Modes] " + notice, log);
        Assert.DoesNotContain("HTFCM|1|HELLO", log);
        Run("leave 76561198000000025");
    }

    [Fact]
    public void Quit_LeavesTheLobby_AndResetsTheSession()
    {
        Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "frames 10");

        var log = Run("click Quit", "screen");
        Assert.Contains("left lobby", log);
        Assert.Contains("native button: Combat Modes", log);
        Assert.DoesNotContain("1V1 DUEL", log);
        // The session no longer counts as a duel lobby after quitting.
        Assert.False(CombatSession.IsDuelLobby);
    }

    /// <summary>
    /// Splitting on the substring gives one more part than there are non-overlapping occurrences.
    /// </summary>
    private static int Count(string text, string part) => text.Split(part).Length - 1;
}
