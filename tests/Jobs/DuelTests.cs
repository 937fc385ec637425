/*
 * Job tests for the 1v1 duel. The host kicks a guest who never says HELLO, then runs rounds
 * through Waiting, Preparing, Fighting, RoundEnd and MatchEnd, with draws, rematch and forfeit. A
 * guest sends HELLO, takes STATE only from the lobby owner and only with exactly 14 fields, and
 * draws its HUD from that state. Random upgrades are rolled once per round and match on both
 * players' copies.
 */
using System.Text.RegularExpressions;
using BelteTra.CombatModes.Host;

namespace BelteTra.CombatModes.Tests.Jobs;

public class DuelTests : JobTest
{
    private const string Bob = "76561198000000002", Carol = "76561198000000003";

    /// <summary>Hosts a duel with Invite friends; Bob joins and says HELLO; returns once the fight is on.</summary>
    private static string HostAgainstBob() =>
        Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "wait 1",
            $"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", "wait 6", "screen");

    [Fact]
    public void Host_KicksSilentGuest_RunsRounds_EndScreen_Rematch_AndForfeit()
    {
        Run("click Combat Modes", "click 1v1 Duel", "click Invite friends", "wait 1");
        // 5.5 s without HELLO passes the kick delay.
        var kick = Run("join 76561198000000009 Eve", "wait 5.5", "screen");
        Assert.Contains("Eve does not have the duel mod, kicking", kick);
        Assert.Contains("[Game] kicked Eve", kick);
        Assert.Contains("native text: Your opponent does not have the Combat Modes mod", kick);

        var start = Run($"join {Bob} Bob", $"say {Bob} HTFCM|1|HELLO", "wait 6", "screen");
        Assert.Contains("Phase Waiting -> Preparing (round 1, score 0-0", start);
        Assert.Contains("[Info   :Combat Modes] Waiting for island", start);
        // Bob's spawn order: vitals reset, teleport, then items.
        Assert.Matches(@"Bob vitals reset.*\n\[Game\] teleported Bob to .*\n\[Game\] item given: .* to Bob", start);
        // Friendly fire is switched on before both players are healed.
        Assert.Contains("friendly fire on\n[Game] Player healed to 100\n[Game] Bob healed to 100", start);
        // The timer reads 1:2x, already below the 90 s round, because time ran during the wait.
        Assert.Matches(@"native text: Player 0 - 0 Bob\n  native text: Round 1  ·  1:2\d  ·  Kit: ", start);

        // The fatal hit on Bob wins round 1 for the local player, 1-0.
        Assert.Contains("Phase Fighting -> RoundEnd (round 1, score 1-0", Run($"hit {Bob} me 100"));
        // Round 2's countdown: friendly fire is still on, the hit must do nothing; sides swapped.
        var countdown = Run("wait 5", $"hit {Bob} me 30");
        Assert.Matches(@"STATE\|2\|2\|1\|0\|\d+\|[^|]+\|-1\|0\|-1\|0\|0\n", countdown);
        Assert.DoesNotContain("Bob took", countdown);
        Run("wait 3");
        // Moving Bob to the origin mid-fight makes the host teleport him back within 1.1 s.
        Assert.Contains("[Game] teleported Bob to", Run($"move {Bob} 0 0 0", "wait 1.1"));
        Assert.Contains("Bob took 30 damage", Run($"hit {Bob} me 30"));
        // Bob is 30 health down at the 90 s timeout, so the local player takes round 2.
        Assert.Contains("Phase Fighting -> RoundEnd (round 2, score 2-0", Run("wait 90"));
        // Equal health at the timeout: a draw, round 3 is played again.
        Run("wait 8");
        // No damage this round, so the timeout is a draw and round 3 starts again without changing
        // the score.
        var draw = Run("wait 90", "wait 4");
        Assert.Contains("Phase Fighting -> RoundEnd (round 3, score 2-0", draw);
        Assert.Contains("Phase RoundEnd -> Preparing (round 3, score 2-0", draw);

        // Three more kills reach 5-0 at round 5, because the drawn round 3 was replayed.
        var end = Run("wait 8", $"hit {Bob} me 100", "wait 8", $"hit {Bob} me 100", "wait 8", $"hit {Bob} me 100", "wait 4", "screen");
        Assert.Contains("Phase RoundEnd -> MatchEnd (round 5, score 5-0", end);
        Assert.Contains("native text: VICTORY 5 - 0\n  native text: Player 5 - 0 Bob\n  native button: Rematch", end);
        // Rematch resets to round 1 at 0-0.
        Assert.Contains("Phase MatchEnd -> Preparing (round 1, score 0-0", Run("click Rematch"));

        // Bob leaving mid-fight returns the phase to Waiting, destroys the items and shows the
        // forfeit win.
        var forfeit = Run("wait 6", $"leave {Bob}", "screen");
        Assert.Contains("Phase Fighting -> Waiting", forfeit);
        Assert.Matches(@"ResetToWaiting\)\n\[Game\] item destroyed: ", forfeit);
        Assert.Contains("Your opponent left — you win by forfeit.", forfeit);
    }

    [Fact]
    public void Guest_SendsHello_TakesStateOnlyFromTheOwner_AndAsksForRematch()
    {
        // Carol owns a duel-tagged lobby, and the local player joins it as a guest.
        Run("lobby " + Carol + " Carol htf_combat=1 htf_combat_ver=2.0.0 htf_mode=duel version=1.4.2",
            "click Combat Modes", "click 1v1 Duel");
        Assert.Contains("Player: HTFCM|1|HELLO", Run("click Quick match", "wait 3"));

        // Dave is refused for not being the owner, even with all 14 fields. Carol's 8-field
        // message is rejected by count, so the screen still waits.
        var refused = Run("join 76561198000000004 Dave", "say 76561198000000004 HTFCM|1|STATE|2|1|0|0|3000|knife|-1|0|-1|0|1",
            $"say {Carol} HTFCM|1|STATE|2|1|0|0|3000", "frames 1", "screen");
        Assert.Contains("Message State refused from 76561198000000004", refused);
        Assert.Contains("Duel message rejected (field count 8 instead of 14)", refused);
        Assert.Contains("native text: Waiting for an opponent…", refused);

        // 3000 ms remaining, less the 1.2 s waited, shows as 0:02, along with the large countdown
        // 2.
        var countdown = Run($"say {Carol} HTFCM|1|STATE|2|1|0|0|3000|pistol+knife|-1|0|-1|0|1", "wait 1.2", "screen");
        Assert.Contains("native text: Player 0 - 0 Carol\n  native text: Round 1  ·  0:02  ·  Kit: pistol+knife\n  native text: 2", countdown);
        // 90000 ms shows as 1:30.
        Assert.Contains("Round 1  ·  1:30", Run($"say {Carol} HTFCM|1|STATE|3|1|0|0|90000|pistol+knife|-1|0|-1|0|1", "frames 1", "screen"));
        Assert.Contains("native text: Player 1 - 0 Carol\n  native text: Round 1  ·  0:03  ·  Kit: pistol+knife\n  native text: YOU WIN THE ROUND",
            Run($"say {Carol} HTFCM|1|STATE|4|1|0|1|3000|pistol+knife|1|0|-1|0|1", "frames 1", "screen"));

        var end = Run($"say {Carol} HTFCM|1|STATE|5|1|1|3|0|pistol+knife|1|0|1|0|1", "frames 1", "screen");
        Assert.Contains("native text: VICTORY 3 - 1\n  native text: Player 3 - 1 Carol\n  native button: Rematch\n  native button: Quit", end);
        // On a guest, Rematch sends a REMATCH request instead of restarting.
        Assert.Contains("Player: HTFCM|1|REQ|REMATCH", Run("click Rematch"));
        Run($"leave {Carol}");
    }

    [Fact]
    public void RandomUpgrades_RolledOncePerRoundForBothCopies_AndOffLeavesWeaponsBare()
    {
        var settings = CombatSession.Settings;
        try
        {
            var fight = HostAgainstBob();
            // The kit's items come from the "kit …, island" log text, and each item has one
            // loadout line.
            var items = Regex.Match(fight, @"kit ([^,]+), island").Groups[1].Value.Split('+');
            Assert.Equal(items.Length, Regex.Matches(fight, @"\] Attachments \w+ : Loadout \{").Count);
            var local = GameHost.Find(76561198000000001);
            var loadout = WeaponUpgrades.Describe(local);
            // Both copies must describe the same loadout, and the HUD shows that text.
            Assert.Equal(loadout, WeaponUpgrades.Describe(GameHost.Find(ulong.Parse(Bob))));
            Assert.Contains("native text: " + loadout + "\n", fight);

            // Switched off mid-match. After the next round starts, nothing is rolled and the HUD
            // lists each item as bare.
            CombatSession.UseSettings(settings with { RandomUpgrades = false });
            var bare = Run($"hit {Bob} me 100", "wait 8", "screen");
            Assert.DoesNotContain("Attachments", bare);
            Assert.Matches(@"native text: \w[\w ]* \(bare\)(  ·  \w[\w ]* \(bare\))*\n", bare);
        }
        finally
        {
            CombatSession.UseSettings(settings);
        }
    }
}
