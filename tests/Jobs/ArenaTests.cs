/*
 * Job tests that drive the running host through text commands, then check the printed log and the
 * dumped screen. They cover Free-for-all and Gun Game on the host, and a guest whose view comes
 * only from the owner's ARENA messages. They also check that random weapon upgrades match between
 * the local copy and Bob's copy of each item. Scores print as comma-separated id:field entries;
 * the scoreboard assertions show the first field is kills and the third a zero-based ladder level.
 */
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Tests.Jobs;

/// <summary>Free-for-all and Gun Game, host and guest sides, and the arena's random upgrades.</summary>
public class ArenaTests : JobTest
{
    private const string Bob = "76561198000000002", Carl = "76561198000000003", Dan = "76561198000000004";

    /// <summary>Hosts the mode with Bob (who says HELLO) and starts it; returns what that printed.</summary>
    private static string HostAndStart(string mode) => Run("click Combat Modes", $"click {mode}", "click Invite friends",
        "wait 1", $"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", "wait 1", "click Start", "wait 5");

    [Fact]
    public void FreeForAll_Host_RosterKickFightCreditsAndLeave()
    {
        // Alone in the lobby, Start is disabled.
        var alone = Run("click Combat Modes", "click Free-for-all", "click Invite friends", "wait 1", "screen");
        Assert.Contains("native text: Player (host)\n  native button (disabled): Start", alone);

        // Bob says HELLO, Carl stays silent and is kicked after 5 s without breaking the roster pass.
        var lobby = Run($"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", $"join {Carl} Carl", "wait 6", "screen");
        Assert.Contains("Carl does not have the mod, kicking", lobby);
        Assert.DoesNotContain("[Error", lobby);
        // After the kick the roster lists Bob alone, and Start is enabled.
        Assert.Contains("native text: Bob\n  native button: Start", lobby);

        var start = Run("click Start", "wait 5");
        // Within the 5 s wait the match passes through the countdown into Playing with both
        // players.
        Assert.Contains("Arena Countdown -> Playing (2 players", start);
        Assert.Matches(@"item given: \w+\(Clone\) to Bob", start);
        Assert.Contains("Bob healed to 100", start);

        // A fatal hit is my kill; Bob's later death with no hit costs him a kill.
        Assert.Contains("76561198000000001:1:0:0:1,76561198000000002:0:1:0:0", Run($"hit {Bob} me 100"));
        // After the 5.5 s wait, Bob's death without a hit takes his kills from 0 to -1, so the
        // count may go negative, and his second field rises to 2.
        Assert.Contains("76561198000000002:-1:2:0:0", Run("wait 5.5", $"die {Bob}"));

        var left = Run("wait 3.5", $"leave {Bob}", "screen");
        // With Bob gone one player remains, and the match ends with that player as winner.
        Assert.Contains("Match over, winner 76561198000000001", left);
        Assert.Contains("native text: VICTORY", left);
    }

    [Fact]
    public void GunGame_Host_ClimbsSinksAndStartsLateJoinersAtTheLowestLevel()
    {
        // The default ladder has seven levels and starts at sniperrifle.
        Assert.Contains("native text: Level 1/7: sniperrifle, next assaultrifle", HostAndStart("Gun Game") + Run("screen"));

        // A weapon kill climbs a rung and hands the next weapon at once.
        var climb = Run($"hit {Bob} me 100 sniperrifle");
        // The kill lifts the killer's third field from 0 to 1, and the next weapon is handed over
        // in the same step.
        Assert.Contains("76561198000000001:1:0:1:1", climb);
        Assert.Contains("item given: Assault Rifle(Clone) to Player", climb);
        // Bob's kill back puts him on index 1 as well.
        Assert.Contains("76561198000000002:1:1:1:1", Run("wait 5.5", $"hit me {Bob} 100 sniperrifle"));

        // Both on rung 1 (level 2): Dan starts there; a knife kill sinks him a rung.
        Assert.Contains("76561198000000004:0:0:1:1", Run($"join {Dan} Dan", $"say {Dan} HTFCM|1|HELLO", "wait 5.5"));
        // Bob's knife kill moves him from index 1 to 2 and Dan from 1 to 0.
        Assert.Contains("76561198000000002:2:1:2:1,76561198000000004:0:1:0:0", Run($"hit {Dan} {Bob} 100 knife"));
    }

    [Fact]
    public void ArenaGuest_TakesTheOwnersStateOnly_AndShowsLobbyHudBannersScoreboardAndEnd()
    {
        // Joins Bob's tagged gungame lobby through Quick match, so the local side is a guest.
        Run($"lobby {Bob} Bob htf_combat=1 htf_combat_ver=2.0.0 htf_mode=gungame version=1.4.2",
            "click Combat Modes", "click Gun Game", "click Quick match", "wait 3", $"join {Carl} Carl");
        const string arena = "HTFCM|2|ARENA|2|";
        // Appends the three-level ladder, runs one frame and dumps the screen. In the messages
        // below, the first field moves from 0 to 3 to 4 as the screen goes from lobby to HUD to
        // end, and the winner's id fills the fourth at the end.
        string State(string who, string rest) => Run($"say {who} {arena}{rest}|pistol;smg;knife", "frames 1", "screen");

        var lobby = State(Bob, $"0|0||0|{Bob}:0:0:0:0,76561198000000001:0:0:0:0");
        Assert.Contains("native text: Bob (host)\n  native text: Player\n  native text: Waiting for the host", lobby);
        // Carl is not the owner, so his playing-state message changes nothing and no HUD appears.
        Assert.DoesNotContain("native text: You:", State(Carl, $"3|0||0|{Carl}:0:0:0:1,76561198000000001:0:0:0:1"));

        State(Bob, $"3|0||0|{Bob}:0:0:0:1,76561198000000001:0:0:0:1");
        var up = State(Bob, $"3|0||0|{Bob}:0:1:0:0,76561198000000001:1:0:1:1");
        // Local third field 1 shows as level 2 of 3, with the leader computed from the entries.
        Assert.Contains("native text: You: level 2  ·  Leader: Player level 2\n  native text: Level 2/3: smg, next knife", up);
        Assert.Contains("native text: LEVEL 2: smg", up);
        // The local entry gains a death and its fifth field drops to 0, and the ELIMINATED banner
        // shows.
        Assert.Contains("native text: ELIMINATED", State(Bob, $"3|0||0|{Bob}:2:1:2:1,76561198000000001:1:1:1:0"));
        // The scoreboard appears only while Tab is held, ordered by level.
        Assert.Contains("native text: 1. Bob — level 3 — 2 kills\n  native text: 2. Player — level 2 — 1 kills",
            Run("hold Tab", "screen", "release Tab"));

        var end = State(Bob, $"4|0||{Bob}|{Bob}:3:1:2:1,76561198000000001:1:3:1:0");
        Assert.Contains("native text: BOB WINS", end);
        // The guest's end screen offers no Play again.
        Assert.DoesNotContain("Play again", end);
    }

    [Fact]
    public void ArenaUpgrades_RolledAtStartAndAnewAtEachRotationOnEveryCopy_AmmoRefilledJustAfterRespawn()
    {
        // Settings are shared session state, so the finally block restores them for later tests.
        var settings = CombatSession.Settings;
        // Two kits sharing the knife, so the kit rotation hands it again.
        CombatSession.UseSettings(settings.WithKits(KitParser.Parse("pistol+knife;smg+knife", out _)));
        try
        {
            var start = HostAndStart("Free-for-all");
            // One attachments line for the knife at start: each weapon is rolled once.
            Assert.Single(start.Split('\n'), l => l.Contains("Attachments knife : "));
            SameOnEveryCopy();

            // Shots fired are refilled within 2 s of a respawn, not later.
            Run("die me", "wait 3.1");
            Empty(Player.LocalPlayer);
            Run("wait 0.6");
            Assert.All(Items(Player.LocalPlayer).OfType<Weapon>(), w => Assert.Equal(w.Attachments.AmmoPerMag, w.Ammo));
            // A second emptying, 2.6 s after the first check, must stay at 0: the refill window
            // has closed.
            Run("wait 2");
            Empty(Player.LocalPlayer);
            Run("wait 0.6");
            Assert.All(Items(Player.LocalPlayer).OfType<Weapon>(), w => Assert.Equal(0, w.Ammo));

            // The rotation hands the other kit and rolls each of its weapons anew, the shared knife too.
            var kit = CombatSession.ArenaSnapshot.Kit;
            // Together with the earlier waits, this passes one kit rotation.
            var rotated = Run("wait 115");
            Assert.NotEqual(kit, CombatSession.ArenaSnapshot.Kit);
            // The knife is in both kits, yet it is handed again and re-rolled.
            Assert.Contains("item given: Knife(Clone) to Bob", rotated);
            foreach (var item in CombatSession.ArenaSnapshot.Kit.Items)
                Assert.Single(rotated.Split('\n'), l => l.Contains($"Attachments {item} : "));
            SameOnEveryCopy();
        }
        finally
        {
            CombatSession.UseSettings(settings);
        }
    }

    /// <summary>
    /// Compares each local item with Bob's item of the same name, through Describe.
    /// </summary>
    private static void SameOnEveryCopy()
    {
        var bob = GameHost.Find(76561198000000002);
        foreach (var mine in Items(Player.LocalPlayer))
            Assert.Equal(Describe(mine), Describe(Items(bob).Single(i => i.name == mine.name)));
    }

    /// <summary>
    /// Empty inventory slots hold null and are skipped.
    /// </summary>
    private static List<Item> Items(Player player) => player.Inventory._items.Values.Where(i => i != null).ToList();

    /// <summary>
    /// Melee items compare by sharpness, weapons by six attachment fields, and anything else as an
    /// empty, always-equal string.
    /// </summary>
    private static string Describe(Item item) => item switch
    {
        Melee m => $"sharpness {m.SharpnessIndex}",
        Weapon { Attachments: var a } => $"{a.Sight} {a.BarrelAttachment} {a.AmmoType} {a.QuiverIndex} {a.ExtendedMag} {a.LaserSight}",
        _ => "",
    };

    private static void Empty(Player player)
    {
        // Ammo is written through reflection on the Ammo property.
        foreach (var weapon in Items(player).OfType<Weapon>()) typeof(Weapon).GetProperty("Ammo")!.SetValue(weapon, 0);
    }
}
