/*
 * Unit tests for the pure settings and parsing logic. FromRaw on duel and arena settings puts each
 * out-of-range value back to its default and records one warning per fallback. KitParser and
 * GunGameLadder turn text into lower-case, space-free names, or return null with an error message.
 * The filter methods drop entries whose items are unavailable, and QuickMatchPolicy picks the
 * waiting lobby to merge into. Most assertions compare exact warning and error strings, so
 * rewording messages in the settings code breaks these tests.
 */
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;

namespace BelteTra.CombatModes.Tests.Core;

public class SettingsTests
{
    [Fact]
    public void DuelFromRaw_OutOfRangeValuesFallBackWithAWarningEach()
    {
        // Five values each just outside the range the next test keeps: 0 rounds, 601 s per round,
        // an 11 s countdown, radius 5 and island 300. Each should be replaced by its own default
        // and add its own warning.
        var raw = DuelSettings.Defaults with
        {
            RoundsToWin = 0, RoundTimeSeconds = 601, CountdownSeconds = 11, ArenaRadius = 5, IslandIndex = 300,
        };

        var s = DuelSettings.FromRaw(raw, out var warnings);

        // The defaults, traced: 5 rounds to win, 90 s per round, 3 s countdown, radius 60 and
        // island 0.
        Assert.Equal((5, 90, 3, 60f, 0), (s.RoundsToWin, s.RoundTimeSeconds, s.CountdownSeconds, s.ArenaRadius, s.IslandIndex));
        Assert.Equal(5, warnings.Count);
        // Only this message is pinned word for word, bracketed range included; the host start log
        // test checks the same text.
        Assert.Contains("RoundsToWin=0 out of range [1-15], using default 5", warnings);
    }

    [Fact]
    public void DuelFromRaw_KeepsValuesOnTheInclusiveBounds()
    {
        // Each value sits on an edge (15, 15, 0, 500, 255) and must be kept, so every range check
        // is inclusive.
        var raw = DuelSettings.Defaults with
        {
            RoundsToWin = 15, RoundTimeSeconds = 15, CountdownSeconds = 0, ArenaRadius = 500, IslandIndex = 255,
        };

        var s = DuelSettings.FromRaw(raw, out var warnings);

        Assert.Empty(warnings);
        Assert.Equal((15, 15, 0, 500f, 255), (s.RoundsToWin, s.RoundTimeSeconds, s.CountdownSeconds, s.ArenaRadius, s.IslandIndex));
        // A kept IslandIndex also becomes the single entry of Islands.
        Assert.Equal(new[] { 255 }, s.Islands);
    }

    [Fact]
    public void DuelFromRaw_MalformedKitsFallBackToTheDefaultKits()
    {
        // A doubled '+' leaves an empty item, and the whole Kits value then falls back.
        // DefaultKits equals the kit names joined with ';', as the join below rebuilds it.
        var s = DuelSettings.FromRaw(DuelSettings.Defaults with { Kits = "pistol++knife" }, out var warnings);

        Assert.Equal("Invalid Kits (empty item in kit 'pistol++knife'), using default kits", Assert.Single(warnings));
        Assert.Equal(DuelSettings.DefaultKits, string.Join(";", s.Kits.Select(k => k.Name)));
    }

    /// <summary>
    /// Spaces around numbers are trimmed and negatives are accepted. Blank text means no override
    /// and no warning. Two parts instead of three give a null spawn plus exactly one warning.
    /// </summary>
    [Theory]
    [InlineData(" 1.5, 2 ,-3", new[] { 1.5f, 2f, -3f }, 0)]
    [InlineData("  ", null, 0)]
    [InlineData("1,2", null, 1)]
    public void DuelFromRaw_SpawnIsXyzOrNoOverride(string text, float[] expected, int warningCount)
    {
        var s = DuelSettings.FromRaw(DuelSettings.Defaults with { SpawnA = text }, out var warnings);

        // The cast gives both branches the same nullable Vector3 type, so null compares against
        // the parsed spawn.
        Assert.Equal(expected is null ? null : (System.Numerics.Vector3?)new System.Numerics.Vector3(expected), s.SpawnA);
        Assert.Equal(warningCount, warnings.Count);
        if (warningCount == 1)
            Assert.Equal($"SpawnA='{text}' invalid (expected format x,y,z), using automatic calculation", warnings[0]);
    }

    [Fact]
    public void ArenaFromRaw_InvalidLadderAndOutOfRangeValuesFallBack()
    {
        // Arena settings are built on top of already-validated duel settings.
        var shared = DuelSettings.FromRaw(DuelSettings.Defaults, out _);
        // Positional raw values: kill target 0, timers 59 and 601, respawn 16, protection 11, and
        // a ladder not ending in knife. All six fall back.
        var raw = new RawArenaSettings(0, 59, 601, 16, 11, "pistol;smg");

        var s = ArenaSettings.FromRaw(raw, shared, out var warnings);

        Assert.Equal((20, 600, 120, 3, 2),
            (s.KillTarget, s.TimeLimitSeconds, s.KitRotationSeconds, s.RespawnSeconds, s.SpawnProtectionSeconds));
        Assert.Equal(ArenaSettings.DefaultLadder, string.Join(";", s.Ladder.Weapons));
        Assert.Equal(6, warnings.Count);
        // The ladder warning comes first, ahead of the numeric ones.
        Assert.Equal("Invalid Ladder (the last level must be knife), using default ladder", warnings[0]);
    }
}

public class KitsAndLadderTests
{
    [Fact]
    public void KitParser_NormalisesItemsAndNames()
    {
        // Spaces inside items are removed and case is lowered. Empty kits from ';;' and from the
        // trailing ';' are skipped. An empty error string signals success.
        var kits = KitParser.Parse(" Assault Rifle + KNIFE ;; pistol;", out var error);

        Assert.Equal("", error);
        Assert.Equal(new[] { "assaultrifle+knife", "pistol" }, kits.Select(k => k.Name));
        Assert.Equal(new[] { "assaultrifle", "knife" }, kits[0].Items);
    }

    /// <summary>
    /// '|' is refused outright. A trailing '+' still yields an empty item after trimming. Text of
    /// only separators and spaces defines no kit.
    /// </summary>
    [Theory]
    [InlineData("pistol|knife", "the '|' character is not allowed in kits")]
    [InlineData("knife; pistol+ ", "empty item in kit 'pistol+'")]
    [InlineData(" ; ", "no kit defined")]
    public void KitParser_RefusesMalformedLists(string text, string expected)
    {
        Assert.Null(KitParser.Parse(text, out var error));
        Assert.Equal(expected, error);
    }

    [Fact]
    public void KitFilter_DropsKitsWithAMissingItem_ReportingEachOnce()
    {
        // A kit with any unavailable item is dropped whole. The duplicate 'bow' kits both survive,
        // yet 'laser' is reported once.
        var kits = KitParser.Parse("pistol+laser;laser+knife;bow;pistol+knife;bow", out _);

        var kept = KitFilter.KeepAvailable(kits, item => item != "laser", out var missing);

        Assert.Equal(new[] { "bow", "pistol+knife", "bow" }, kept.Select(k => k.Name));
        Assert.Equal(new[] { "laser" }, missing);
    }

    [Fact]
    public void Ladder_ParseNormalises()
    {
        var ladder = GunGameLadder.Parse("Assault Rifle;;KNIFE", out var error);

        Assert.Equal("", error);
        Assert.Equal(new[] { "assaultrifle", "knife" }, ladder.Weapons);
    }

    /// <summary>
    /// One level, or null text, fails the two-level minimum. A two-level ladder whose last level is
    /// not knife fails the second rule.
    /// </summary>
    [Theory]
    [InlineData("knife", "at least 2 levels required")]
    [InlineData(null, "at least 2 levels required")]
    [InlineData("knife;pistol", "the last level must be knife")]
    public void Ladder_ParseRefusesInvalidLadders(string text, string expected)
    {
        Assert.Null(GunGameLadder.Parse(text, out var error));
        Assert.Equal(expected, error);
    }

    [Fact]
    public void Ladder_KeepAvailableDropsMissingWeapons_AndFailsWithoutTheKnife()
    {
        // Both 'smg' rungs are removed, but 'smg' is reported once.
        var ladder = GunGameLadder.Parse("pistol;smg;smg;knife", out _);

        var kept = ladder.KeepAvailable(w => w != "smg", out var missing);
        Assert.Equal(new[] { "pistol", "knife" }, kept.Weapons);
        Assert.Equal(new[] { "smg" }, missing);

        // Without the knife the ladder cannot end in knife, so null comes back and knife is the
        // missing entry.
        Assert.Null(ladder.KeepAvailable(w => w != "knife", out missing));
        Assert.Equal(new[] { "knife" }, missing);
    }

    /// <summary>
    /// KitAt clamps the level: -1 reads level 0 and 9 reads the top. Each level below the top pairs
    /// its weapon with the knife; the top is the knife alone.
    /// </summary>
    [Theory]
    [InlineData(-1, "pistol+knife")]
    [InlineData(1, "smg+knife")]
    [InlineData(2, "knife")]
    [InlineData(9, "knife")]
    public void Ladder_KitAtAddsTheKnifeBelowTheTopAndClamps(int level, string expected)
    {
        var kit = GunGameLadder.Parse("pistol;smg;knife", out _).KitAt(level);

        Assert.Equal(expected, kit.Name);
        // The items equal the name split on '+', so a kit name is its items joined with '+'.
        Assert.Equal(expected.Split('+'), kit.Items);
    }
}

public class QuickMatchPolicyTests
{
    /// <summary>
    /// With no member counts, the target is the lowest id below one's own. 42 picks 17; 17 has
    /// nothing lower and stays.
    /// </summary>
    [Theory]
    [InlineData(42UL, 17UL)]
    [InlineData(17UL, null)]
    public void MergeTarget_PicksTheLowestLowerId(ulong own, ulong? expected) =>
        Assert.Equal(expected, QuickMatchPolicy.MergeTarget(own, new ulong[] { 17, 58, 30 }));

    [Theory]
    [InlineData("5:3,2:3,9:1", 8UL, true, 2UL)]   // fullest populated, tie to the lower id
    [InlineData("9:2,1:1", 3UL, true, 9UL)]       // populated beats lower id, even higher
    [InlineData("3:4,9:2", 3UL, true, 9UL)]       // own lobby never chosen
    [InlineData("9:2,1:1", 3UL, false, 1UL)]      // duel ignores members
    [InlineData("9:1,4:1", 3UL, true, null)]      // nobody populated, nothing lower: stay
    public void MergeTarget_ArenaPrefersTheFullestPopulatedLobby(string lobbies, ulong own, bool arena, ulong? expected)
    {
        // Each "id:members" pair becomes an OpenLobby.
        var open = lobbies.Split(',').Select(l => l.Split(':'))
            .Select(f => new OpenLobby(ulong.Parse(f[0]), int.Parse(f[1])));

        Assert.Equal(expected, QuickMatchPolicy.MergeTarget(own, open, arena));
    }
}
