/*
 * Checks the text and tone the HUD formatters build from wire states, in English and French. Duel
 * cases share one RoundEnd state with scores 3 and 1 and vary only the round and match winners;
 * arena cases use four players whose kills, deaths and levels rank differently per mode. The
 * formatters are static functions of the wire data, the local side or id and a name lookup, so
 * each expected string traces back to those inputs.
 */
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;

namespace BelteTra.CombatModes.Tests.Core;

public class DuelHudTests
{
    private static readonly UiText En = UiText.English;

    /// <summary>
    /// Host score 3 and guest score 1 stay fixed; only the round winner, draw flag and match winner
    /// vary.
    /// </summary>
    private static WireState State(Side? roundWinner = null, bool draw = false, Side? matchWinner = null) =>
        new(DuelPhase.RoundEnd, 4, 3, 1, 0, "pistol", roundWinner, draw, matchWinner, false, true);

    /// <summary>
    /// The local name comes first with its own score: the host reads 3 - 1, the guest 1 - 3.
    /// </summary>
    [Theory]
    [InlineData(Side.Host, "Ann 3 - 1 Bob")]
    [InlineData(Side.Guest, "Ann 1 - 3 Bob")]
    public void ScoreLine_PutsTheLocalScoreFirst(Side local, string expected) =>
        Assert.Equal(expected, HudFormatter.ScoreLine(State(), local, "Ann", "Bob"));

    /// <summary>
    /// Seconds round up, 61.2 to 1:02 and 0.01 to 0:01; negative time shows 0:00.
    /// </summary>
    [Theory]
    [InlineData(61.2, "1:02")]
    [InlineData(0.01, "0:01")]
    [InlineData(-3.0, "0:00")]
    public void Clock_RoundsUpAndNeverGoesNegative(double seconds, string expected) =>
        Assert.Equal(expected, HudFormatter.Clock(seconds));

    /// <summary>
    /// The draw flag outranks a named winner, and no winner without the flag also reads DRAW.
    /// </summary>
    [Theory]
    [InlineData(Side.Host, false, Side.Host, "YOU WIN THE ROUND", BannerTone.Good)]
    [InlineData(Side.Host, false, Side.Guest, "YOUR OPPONENT WINS THE ROUND", BannerTone.Bad)]
    [InlineData(Side.Host, true, Side.Host, "DRAW", BannerTone.Neutral)]
    [InlineData(null, false, Side.Host, "DRAW", BannerTone.Neutral)]
    public void RoundBanner_AndToneAgree(Side? winner, bool draw, Side local, string text, BannerTone tone)
    {
        var s = State(winner, draw);
        Assert.Equal(text, HudFormatter.RoundBanner(En, s, local));
        Assert.Equal(tone, HudFormatter.RoundTone(s, local));
    }

    /// <summary>
    /// The local score comes first, and a match with no winner reads as a defeat.
    /// </summary>
    [Theory]
    [InlineData(Side.Host, Side.Host, "VICTORY 3 - 1", BannerTone.Good)]
    [InlineData(Side.Host, Side.Guest, "DEFEAT 1 - 3", BannerTone.Bad)]
    [InlineData(null, Side.Guest, "DEFEAT 1 - 3", BannerTone.Bad)]
    public void MatchBanner_AndToneAgree(Side? winner, Side local, string text, BannerTone tone)
    {
        var s = State(matchWinner: winner);
        Assert.Equal(text, HudFormatter.MatchBanner(En, s, local));
        Assert.Equal(tone, HudFormatter.MatchTone(s, local));
    }
}

public class ArenaHudTests
{
    private static readonly UiText En = UiText.English;
    private static readonly string[] Ladder = { "pistol", "smg", "knife" };
    private static string Name(ulong id) => "p" + id;

    // Deathmatch order: 2, 4, 1, 3 (kills, fewest deaths, id); gun game order: 3, 1, 2, 4 (level, kills, id).
    private static ArenaWire Wire(GameMode mode, ulong? winner = null) => new(mode, ArenaPhase.Playing, 0, "pistol", winner,
        new[]
        {
            new ArenaWirePlayer(1, 3, 2, 1, true), new ArenaWirePlayer(2, 3, 1, 1, true),
            new ArenaWirePlayer(3, 1, 0, 2, true), new ArenaWirePlayer(4, 3, 1, 1, true),
        },
        mode == GameMode.GunGame ? Ladder : Array.Empty<string>());

    /// <summary>
    /// Deathmatch puts 2 and 4 (3 kills, 1 death) before 1 (3 kills, 2 deaths), then 3; gun game
    /// puts 3 (level 2) first, then 1, 2 and 4 by id, their levels and kills being equal and deaths
    /// not counted.
    /// </summary>
    [Theory]
    [InlineData(GameMode.Deathmatch, "2,4,1,3")]
    [InlineData(GameMode.GunGame, "3,1,2,4")]
    public void Ranking_FollowsTheModesOrder(GameMode mode, string expected) =>
        Assert.Equal(expected, string.Join(",", ArenaHudFormatter.Ranking(Wire(mode)).Select(p => p.SteamId)));

    /// <summary>
    /// Levels show one-based, stored 1 as level 2; a local id not among the players gives the plain
    /// Free-for-all line.
    /// </summary>
    [Theory]
    [InlineData(GameMode.Deathmatch, 1UL, "You: 3  ·  Leader: p2 3")]
    [InlineData(GameMode.GunGame, 1UL, "You: level 2  ·  Leader: p3 level 3")]
    [InlineData(GameMode.Deathmatch, 9UL, "Free-for-all")]
    public void TopLine_ShowsLocalAndLeader(GameMode mode, ulong local, string expected) =>
        Assert.Equal(expected, ArenaHudFormatter.TopLine(En, Wire(mode), local, Name));

    /// <summary>
    /// Deathmatch shows the clock, 61.2 s as 1:02, and the kit; gun game shows the local ladder
    /// level and no clock.
    /// </summary>
    [Theory]
    [InlineData(GameMode.Deathmatch, "1:02  ·  Kit: pistol")]
    [InlineData(GameMode.GunGame, "Level 2/3: smg, next knife")]
    public void SubLine_ShowsClockAndKitOrLadderLevel(GameMode mode, string expected) =>
        Assert.Equal(expected, ArenaHudFormatter.SubLine(En, Wire(mode), 1, 61.2));

    /// <summary>
    /// A level past the ladder shows as the last rung, 9 as 3/3; in French the last rung reads
    /// couteau while lower rungs keep the ladder's own names.
    /// </summary>
    [Theory]
    [InlineData(false, 0, "Level 1/3: pistol, next smg")]
    [InlineData(false, 9, "Level 3/3: knife, one kill to win")]
    [InlineData(true, 0, "Niveau 1/3 : pistol, ensuite smg")]
    [InlineData(true, 2, "Niveau 3/3 : couteau, un kill pour gagner")]
    public void LevelLine_NamesTheNextWeaponOrTheFinalKnife(bool french, int level, string expected) =>
        Assert.Equal(expected, ArenaHudFormatter.LevelLine(french ? UiText.French : En, Ladder, level));

    [Theory]
    [InlineData(GameMode.GunGame, false, 1, 1, "ELIMINATED", BannerTone.Bad)]
    [InlineData(GameMode.GunGame, true, 1, 1, "LEVEL 2: smg", BannerTone.Good)]
    [InlineData(GameMode.GunGame, true, 2, 1, "FINAL LEVEL: knife", BannerTone.Good)]
    [InlineData(GameMode.Deathmatch, true, 0, 1, "KILL", BannerTone.Good)]
    [InlineData(GameMode.Deathmatch, true, 0, 0, null, BannerTone.Neutral)]
    public void BannerFor_EliminationOutranksLevelUpAndKill(GameMode mode, bool alive, int level, int kills,
        string text, BannerTone tone)
    {
        // Compares one local player before, alive with nothing, and after, with the given kills,
        // level and alive state.
        ArenaWire Local(ArenaWirePlayer p) => Wire(mode) with { Players = new[] { p } };
        var before = Local(new ArenaWirePlayer(1, 0, 0, 0, true));
        var after = Local(new ArenaWirePlayer(1, kills, 0, level, alive));

        var banner = ArenaHudFormatter.BannerFor(En, before, after, 1);

        // Death outranks a level gain and a kill; a gun game level gain names the rung weapon,
        // FINAL on the last rung; no change gives null.
        Assert.Equal(text is null ? null : (text, tone), banner);
    }

    /// <summary>
    /// No winner reads GAME OVER, the local id VICTORY, any other id that player's name in capitals
    /// with WINS.
    /// </summary>
    [Theory]
    [InlineData(null, "GAME OVER")]
    [InlineData(1UL, "VICTORY")]
    [InlineData(2UL, "P2 WINS")]
    public void EndBanner_NamesTheWinner(ulong? winner, string expected) =>
        Assert.Equal(expected, ArenaHudFormatter.EndBanner(En, Wire(GameMode.Deathmatch, winner), 1, Name));
}

public class UiTextTests
{
    /// <summary>
    /// English pluralises zero, French does not.
    /// </summary>
    [Theory]
    [InlineData(false, 0, "0 rounds")]
    [InlineData(false, 1, "1 round")]
    [InlineData(true, 0, "0 manche")]
    [InlineData(true, 2, "2 manches")]
    public void Rounds_AgreesInNumberPerLanguage(bool french, int count, string expected) =>
        Assert.Equal(expected, (french ? UiText.French : UiText.English).Rounds(count));

    /// <summary>
    /// French needs an fr prefix in any case, before '-' or '_'; null gives English, and For
    /// returns the one shared instance per language.
    /// </summary>
    [Theory]
    [InlineData("fr-CA", Language.French)]
    [InlineData("FR_be", Language.French)]
    [InlineData("en", Language.English)]
    [InlineData(null, Language.English)]
    public void LanguageFromLocale_IsFrenchOnlyForAFrPrefix(string locale, Language expected)
    {
        Assert.Equal(expected, UiText.LanguageFromLocale(locale));
        Assert.Same(expected == Language.French ? UiText.French : UiText.English, UiText.For(expected));
    }
}
