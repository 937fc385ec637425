/*
 * Exercises ArenaRules as a step function: each test hands a snapshot, an event and a time in
 * seconds to Apply, then checks the returned snapshot and the ordered actions the host is to carry
 * out. The shared rules use island 7, a three-rung ladder and FirstPick, so every time below can
 * be traced from the settings. Helpers chain joins, the start and two ticks to reach a live match
 * at time 4, and Set overwrites scores before an event is applied.
 */
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;

namespace BelteTra.CombatModes.Tests.Core;

public class ArenaRulesTests
{
    private const GameMode DM = GameMode.Deathmatch, GG = GameMode.GunGame;

    // Island 7 only, countdown 3 s; arena defaults: respawn 3 s, protection 2 s,
    // rotation 120 s, time limit 600 s; short ladder pistol -> smg -> knife.
    private static readonly DuelSettings Shared =
        DuelSettings.FromRaw(DuelSettings.Defaults with { IslandIndex = 7 }, out _);

    /// <summary>
    /// Only the kill target varies, so only the kill-target test needs its own instance and the
    /// rest share R; errors from FromRaw are discarded.
    /// </summary>
    private static ArenaRules RulesWith(int killTarget = 20) => new(ArenaSettings.FromRaw(
        ArenaSettings.Defaults with { KillTarget = killTarget, Ladder = "pistol;smg;knife" }, Shared, out _),
        new FirstPick());

    private static readonly ArenaRules R = RulesWith();

    /// <summary>
    /// Folds one ArenaJoin per id over an empty lobby of the mode, all at time 0, keeping each
    /// step's snapshot and dropping its actions.
    /// </summary>
    private static ArenaSnapshot Joined(GameMode mode, params ulong[] ids) =>
        ids.Aggregate(ArenaSnapshot.Lobby(mode), (s, id) => R.Apply(s, new ArenaJoin(id), 0).Snapshot);

    /// <summary>Started at 0, countdown from 1, Playing from 4 (time limit at 604, rotation at 124).</summary>
    private static ArenaSnapshot Live(GameMode mode, params ulong[] ids)
    {
        // Actions of every step are dropped, so tests that check Respawn or StartFight build these
        // steps themselves.
        var s = R.Apply(Joined(mode, ids), new ArenaStart(), 0).Snapshot;
        s = R.Apply(s, new ArenaTick(), 1).Snapshot;
        return R.Apply(s, new ArenaTick(), 4).Snapshot;
    }

    /// <summary>
    /// Kills, deaths and level are set outright and any left out become 0, so Set(s, 1, level: 2)
    /// also clears player 1's kills and deaths.
    /// </summary>
    private static ArenaSnapshot Set(ArenaSnapshot s, ulong id, int kills = 0, int deaths = 0, int level = 0) =>
        s.WithPlayer(s.Find(id) with { Kills = kills, Deaths = deaths, Level = level });

    [Fact]
    public void Start_NeedsTwoPlayers()
    {
        var alone = R.Apply(Joined(DM, 1), new ArenaStart(), 0);
        Assert.Equal(ArenaPhase.Lobby, alone.Snapshot.Phase);
        Assert.Empty(alone.Actions);

        // Two players are enough: the phase becomes Preparing and the only action prepares island
        // 7, the index set in Shared.
        var start = R.Apply(Joined(DM, 1, 2), new ArenaStart(), 0);
        Assert.Equal(ArenaPhase.Preparing, start.Snapshot.Phase);
        Assert.Equal(new PrepareIsland(7), Assert.Single(start.Actions));
    }

    [Fact]
    public void Countdown_RespawnsEveryoneWithTheKit_ThenPlaying()
    {
        var prep = R.Apply(Joined(DM, 1, 2), new ArenaStart(), 0).Snapshot;
        Assert.Equal(ArenaPhase.Preparing, R.Apply(prep, new ArenaTick(), 0.5).Snapshot.Phase);

        // Preparation runs out at 1: every player is revived and gets one Respawn, here in id
        // order, carrying the snapshot's current kit.
        var countdown = R.Apply(prep, new ArenaTick(), 1);
        Assert.Equal(ArenaPhase.Countdown, countdown.Snapshot.Phase);
        Assert.All(countdown.Snapshot.Players, p => Assert.True(p.Alive));
        var respawns = countdown.Actions.Cast<Respawn>().ToList();
        Assert.Equal(new ulong[] { 1, 2 }, respawns.Select(r => r.Id));
        Assert.All(respawns, r => Assert.Equal(countdown.Snapshot.Kit.Name, r.Kit.Name));
        // Player 1 cannot be damaged at time 2, mid-countdown.
        Assert.False(ArenaRules.AllowsDamage(countdown.Snapshot, 1, 2));

        // The countdown from 1 lasts 3 s: still running at 3.9, over at 4, where StartFight is the
        // only action.
        Assert.Equal(ArenaPhase.Countdown, R.Apply(countdown.Snapshot, new ArenaTick(), 3.9).Snapshot.Phase);
        var play = R.Apply(countdown.Snapshot, new ArenaTick(), 4);
        Assert.Equal(ArenaPhase.Playing, play.Snapshot.Phase);
        Assert.Equal(new StartFight(), Assert.Single(play.Actions));
    }

    [Fact]
    public void Respawn_AfterTheDelayWithProtection_DroppedWhenTheProtectedPlayerHits()
    {
        // Player 2 dies at 10; a dead player takes no damage, and with the 3 s respawn delay
        // nothing is emitted up to 12.9.
        var s = R.Apply(Live(DM, 1, 2), new ArenaKill(1, 2, "pistol"), 10).Snapshot;
        Assert.False(ArenaRules.AllowsDamage(s, 2, 10));
        Assert.Empty(R.Apply(s, new ArenaTick(), 12.9).Actions);

        var back = R.Apply(s, new ArenaTick(), 13);
        Assert.Equal(2UL, Assert.IsType<Respawn>(Assert.Single(back.Actions)).Id);
        s = back.Snapshot;
        Assert.True(s.Find(2).Alive);
        // Protection lasts 2 s from the respawn at 13: damage is refused at 14.9 and allowed from
        // 15.
        Assert.False(ArenaRules.AllowsDamage(s, 2, 14.9));
        Assert.True(ArenaRules.AllowsDamage(s, 2, 15));

        // A hit dealt by the protected player at 14 ends the protection early, so damage is
        // allowed at 14 itself.
        s = R.Apply(s, new ArenaHit(2), 14).Snapshot;
        Assert.True(ArenaRules.AllowsDamage(s, 2, 14));
    }

    [Fact]
    public void Kill_IsCreditedToTheKillerOnce()
    {
        var kill = new ArenaKill(1, 2, "pistol");
        var step = R.Apply(Live(DM, 1, 2), kill, 10);

        Assert.Equal((1, 0), (step.Snapshot.Find(1).Kills, step.Snapshot.Find(1).Deaths));
        Assert.Equal((0, 1), (step.Snapshot.Find(2).Kills, step.Snapshot.Find(2).Deaths));
        Assert.Equal(new Strip(2), Assert.Single(step.Actions));

        // The same kill replayed 0.1 s later changes no score and emits nothing, so a repeated
        // report cannot credit it twice.
        var duplicate = R.Apply(step.Snapshot, kill, 10.1);
        Assert.Equal(1, duplicate.Snapshot.Find(1).Kills);
        Assert.Empty(duplicate.Actions);
    }

    [Fact]
    public void ReachingTheKillTarget_EndsTheMatch()
    {
        // With a kill target of 1 the first kill ends the match; the victim is stripped before
        // EndGame names the killer.
        var rules = RulesWith(killTarget: 1);
        var step = rules.Apply(Live(DM, 1, 2), new ArenaKill(1, 2, "pistol"), 10);

        Assert.Equal((ArenaPhase.Ended, (ulong?)1), (step.Snapshot.Phase, step.Snapshot.Winner));
        Assert.Equal(new ArenaAction[] { new Strip(2), new EndGame(1) }, step.Actions);
    }

    // A suicide and a plain death (no hitter to credit) both cost the victim a kill in
    // Deathmatch; a killer who is not in the arena is no suicide and costs nothing.
    [Theory]
    [InlineData(1UL, -1)]
    [InlineData(null, -1)]
    [InlineData(99UL, 0)]
    public void DeathmatchDeath_WithoutAnotherPlayersCredit(ulong? killer, int kills)
    {
        var live = Live(DM, 1, 2);
        // A killer id equal to the victim is a suicide; a null killer becomes an ArenaDeath with
        // nobody to credit.
        ArenaEvent death = killer is { } k ? new ArenaKill(k, 1, "pistol") : new ArenaDeath(1);

        var s = R.Apply(live, death, 10).Snapshot;

        // In every row the victim gains one death and is down; only the change to their kills
        // differs, and player 2 is never credited.
        Assert.Equal((kills, 1, false), (s.Find(1).Kills, s.Find(1).Deaths, s.Find(1).Alive));
        Assert.Equal(0, s.Find(2).Kills);
    }

    [Fact]
    public void Kit_RotatesEveryKitRotationSeconds()
    {
        var s = Live(DM, 1, 2);
        // Rotation is due 120 s after play starts at 4: nothing at 123.9, one RotateKit at 124.
        Assert.Empty(R.Apply(s, new ArenaTick(), 123.9).Actions);

        var step = R.Apply(s, new ArenaTick(), 124);

        var rotate = Assert.IsType<RotateKit>(Assert.Single(step.Actions));
        // FirstPick always takes the first candidate, yet the new kit differs from the old one.
        Assert.NotEqual(s.Kit.Name, rotate.Kit.Name);
        Assert.Equal(rotate.Kit.Name, step.Snapshot.Kit.Name);
        // The next change falls one full period later: 124 + 120 = 244.
        Assert.Equal(244, step.Snapshot.KitChangesAt);
    }

    [Theory]
    [InlineData(2, 5, 3, 9, 1, 0, 2)]   // most kills
    [InlineData(3, 4, 3, 2, 0, 0, 2)]   // then fewest deaths
    [InlineData(1, 1, 2, 2, 2, 2, 2)]   // then lowest id
    public void TimeLimit_EndsWithTheLeaderAsWinner(int k1, int d1, int k2, int d2, int k3, int d3, ulong winner)
    {
        // The limit falls at 604. Row 1: player 2 leads on 3 kills. Row 2: players 1 and 2 tie on
        // 3 kills and player 2 has 2 deaths to 4. Row 3: players 2 and 3 tie on 2 kills and 2
        // deaths, so the lower id, 2, wins.
        var s = Live(DM, 1, 2, 3);
        s = Set(Set(Set(s, 1, k1, d1), 2, k2, d2), 3, k3, d3);
        Assert.Equal(ArenaPhase.Playing, R.Apply(s, new ArenaTick(), 603.9).Snapshot.Phase);

        var step = R.Apply(s, new ArenaTick(), 604);

        Assert.Equal((ArenaPhase.Ended, (ulong?)winner), (step.Snapshot.Phase, step.Snapshot.Winner));
        Assert.Equal(new EndGame(winner), Assert.Single(step.Actions));
    }

    [Fact]
    public void GunGameWeaponKill_ClimbsARungAndReEquipsAtOnce()
    {
        var step = R.Apply(Live(GG, 1, 2), new ArenaKill(1, 2, "pistol"), 10);

        Assert.Equal((1, 0), (step.Snapshot.Find(1).Level, step.Snapshot.Find(2).Level));
        // The victim is stripped first, then the killer is equipped at once with the level-1 kit,
        // its rung weapon plus the knife.
        Assert.Equal(2, step.Actions.Count);
        Assert.Equal(new Strip(2), step.Actions[0]);
        var equip = Assert.IsType<Equip>(step.Actions[1]);
        Assert.Equal((1UL, "smg+knife"), (equip.Id, equip.Kit.Name));
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, false)]   // reaching the last rung by this kill does not win
    [InlineData(2, true)]
    public void GunGameKnifeKill_SinksTheVictim_AndWinsFromTheLastRung(int killerLevel, bool wins)
    {
        // Killer at the given level, victim at 1. The knife sits on rung 2 of rungs 0 to 2; only a
        // killer already there wins, and in every row the victim drops to 0.
        var s = Set(Set(Live(GG, 1, 2), 1, level: killerLevel), 2, level: 1);

        var step = R.Apply(s, new ArenaKill(1, 2, "knife"), 10);

        Assert.Equal(0, step.Snapshot.Find(2).Level);
        Assert.Equal(wins ? ArenaPhase.Ended : ArenaPhase.Playing, step.Snapshot.Phase);
        Assert.Equal(wins ? (ulong?)1 : null, step.Snapshot.Winner);
        Assert.Equal(wins, step.Actions.Contains(new EndGame(1)));
    }

    [Fact]
    public void GunGameLateJoiner_StartsAtTheLowestLevelHeld()
    {
        var s = Set(Set(Live(GG, 1, 2), 1, level: 2), 2, level: 1);

        s = R.Apply(s, new ArenaJoin(3), 10).Snapshot;
        Assert.Equal(1, s.Find(3).Level);

        // Levels 2 and 1 are held, so the joiner starts at 1; a tick at the same instant, 10,
        // already respawns them with the level-1 kit, so no respawn delay applies.
        var respawn = Assert.IsType<Respawn>(Assert.Single(R.Apply(s, new ArenaTick(), 10).Actions));
        Assert.Equal((3UL, "smg+knife"), (respawn.Id, respawn.Kit.Name));
    }

    [Fact]
    public void Leaving_ALiveMatchOfTwoEndsIt_EvenWhilePreparing_AndTheLastLeaverResetsTheLobbyKeepingTheIsland()
    {
        // When one of two players leaves a live match, the leaver is stripped and the other wins
        // at once.
        var left = R.Apply(Live(DM, 1, 2), new ArenaLeave(1), 10);
        Assert.Equal((ArenaPhase.Ended, (ulong?)2), (left.Snapshot.Phase, left.Snapshot.Winner));
        Assert.Equal(new ArenaAction[] { new Strip(1), new EndGame(2) }, left.Actions);

        var preparing = R.Apply(Joined(DM, 1, 2), new ArenaStart(), 0).Snapshot;
        var leftWhilePreparing = R.Apply(preparing, new ArenaLeave(2), 0.5).Snapshot;
        Assert.Equal((ArenaPhase.Ended, (ulong?)1), (leftWhilePreparing.Phase, leftWhilePreparing.Winner));

        // The last leaver returns the arena to an empty lobby with no winner, keeping island 7.
        var empty = R.Apply(left.Snapshot, new ArenaLeave(2), 11).Snapshot;
        Assert.Equal((ArenaPhase.Lobby, 7, (ulong?)null), (empty.Phase, empty.Island, empty.Winner));
        Assert.Empty(empty.Players);
    }
}
