/*
 * Runs DuelRules as a step function: each call hands a snapshot, an event and a time to Apply and
 * checks the snapshot and the single effect returned. Settings are the defaults with two rounds to
 * win, and FirstPick fixes any random choice. Next ticks at the instant the current phase ends, so
 * chained Next calls walk the phases in order, and Fight reaches a running fight from a fresh
 * match or a given preparing snapshot.
 */
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Tests.Core;

/// <summary>Deterministic random source: always the first candidate.</summary>
internal sealed class FirstPick : IRandomSource
{
    /// <summary>
    /// Always 0, so any draw takes the first candidate; the arena tests use it too.
    /// </summary>
    public int Next(int maxExclusive) => 0;
}

public class DuelRulesTests
{
    private static readonly DuelRules Rules = new(
        DuelSettings.FromRaw(DuelSettings.Defaults with { RoundsToWin = 2 }, out _), new FirstPick());
    /// <summary>
    /// Equal health for host and guest, so health decides nothing on these ticks.
    /// </summary>
    private static readonly Tick Even = new(100, 100);

    private static DuelStep Apply(DuelSnapshot s, DuelEvent e, double now) => Rules.Apply(s, e, now);

    /// <summary>The tick that lands exactly when the current phase runs out.</summary>
    private static DuelStep Next(DuelSnapshot s, Tick tick = null) => Apply(s, tick ?? Even, s.PhaseEndsAt);

    /// <summary>Match started at 0: Preparing -> Countdown -> Fighting (fight starts at 4).</summary>
    private static DuelSnapshot Fight(DuelSnapshot s = null)
    {
        // A given snapshot is expected in Preparing, two phase ends before the fight; only a fresh
        // match needs PlayersReady at 0.
        s ??= Apply(DuelSnapshot.Initial, new PlayersReady(), 0).Snapshot;
        s = Next(s).Snapshot;
        var fight = Next(s);
        Assert.Equal(DuelEffect.StartFight, fight.Effect);
        Assert.Equal(DuelPhase.Fighting, fight.Snapshot.Phase);
        return fight.Snapshot;
    }

    [Theory]
    [InlineData(Side.Host, Side.Guest)]
    [InlineData(Side.Guest, Side.Host)]
    public void DeathInFight_ScoresTheRoundForTheOtherSide(Side died, Side winner)
    {
        // Whichever side dies, the other wins the round: RoundEnd, one point to the winner, none
        // to the dead side.
        var step = Apply(Fight(), new PlayerDied(died), 10);

        Assert.Equal(DuelEffect.AnnounceRoundResult, step.Effect);
        Assert.Equal(DuelPhase.RoundEnd, step.Snapshot.Phase);
        Assert.Equal(winner, step.Snapshot.LastRoundWinner);
        Assert.Equal(1, step.Snapshot.ScoreOf(winner));
        Assert.Equal(0, step.Snapshot.ScoreOf(died));
    }

    [Theory]
    [InlineData(60, 40, Side.Host)]
    [InlineData(40, 60, Side.Guest)]
    public void Timeout_GoesToTheHigherHealth(int hostHealth, int guestHealth, Side winner)
    {
        var fight = Fight();
        var tick = new Tick(hostHealth, guestHealth);
        // A tenth of a second before the fight runs out the round is still on; at the phase end
        // the side with more health, 60 against 40, wins.
        Assert.Equal(DuelPhase.Fighting, Apply(fight, tick, fight.PhaseEndsAt - 0.1).Snapshot.Phase);

        var end = Next(fight, tick).Snapshot;

        Assert.Equal(DuelPhase.RoundEnd, end.Phase);
        Assert.Equal(winner, end.LastRoundWinner);
        Assert.Equal(1, end.ScoreOf(winner));
    }

    [Fact]
    public void TimeoutWithEqualHealth_IsADrawThatReplaysTheSameRound()
    {
        // Equal health at timeout is a draw with no winner and no point; the next phase end
        // prepares round 1 again, not round 2.
        var draw = Next(Fight(), new Tick(50, 50)).Snapshot;
        Assert.True(draw.LastRoundDraw);
        Assert.Null(draw.LastRoundWinner);
        Assert.Equal((0, 0), (draw.HostScore, draw.GuestScore));

        var replay = Next(draw);
        Assert.Equal(DuelEffect.PrepareRound, replay.Effect);
        Assert.Equal(DuelPhase.Preparing, replay.Snapshot.Phase);
        Assert.Equal(1, replay.Snapshot.Round);
    }

    [Fact]
    public void DecidedRound_LeadsToTheNextRoundWithSpawnsSwapped()
    {
        var fight = Fight();
        Assert.True(fight.HostAtSpawnA);
        var end = Apply(fight, new PlayerDied(Side.Guest), 10).Snapshot;

        var next = Next(end).Snapshot;
        Assert.Equal(DuelPhase.Preparing, next.Phase);
        Assert.Equal(2, next.Round);
        Assert.False(next.HostAtSpawnA);

        // Spawns swap on each preparation: host at spawn A in round 1, not in round 2, and back at
        // A when round 2 is prepared again after the 10-10 draw, so third is still round 2.
        var third = Next(Next(Fight(next), new Tick(10, 10)).Snapshot).Snapshot;
        Assert.True(third.HostAtSpawnA);
    }

    [Theory]
    [InlineData(0.5, true)]
    [InlineData(1.0, true)]
    [InlineData(1.5, false)]
    public void WinnerDyingInTheGraceWindow_TurnsTheRoundIntoADraw(double delay, bool reverted)
    {
        var end = Apply(Fight(), new PlayerDied(Side.Guest), 10).Snapshot;

        // The guest died at 10, giving the round to the host; a host death up to 1 s later, at
        // 10.5 or 11.0, makes it a draw and takes the point back, while at 11.5 the result stands.
        var after = Apply(end, new PlayerDied(Side.Host), 10 + delay).Snapshot;

        Assert.Equal(reverted, after.LastRoundDraw);
        Assert.Equal(reverted ? 0 : 1, after.HostScore);
        Assert.Equal(reverted ? (Side?)null : Side.Host, after.LastRoundWinner);
    }

    [Fact]
    public void FirstToRoundsToWin_EndsTheMatch()
    {
        var oneZero = Apply(Fight(), new PlayerDied(Side.Guest), 10).Snapshot;
        var round2 = Next(oneZero).Snapshot;
        Assert.Equal(DuelPhase.Preparing, round2.Phase);

        var twoZero = Apply(Fight(round2), new PlayerDied(Side.Guest), 30).Snapshot;
        // The 2-0 match result is announced when the RoundEnd phase after the second death runs
        // out.
        var end = Next(twoZero);

        Assert.Equal(DuelEffect.AnnounceMatchResult, end.Effect);
        Assert.Equal(DuelPhase.MatchEnd, end.Snapshot.Phase);
        Assert.Equal(Side.Host, end.Snapshot.MatchWinner);
    }

    [Fact]
    public void Rematch_FromMatchEndRestartsAtZeroZeroRoundOne()
    {
        var fight = Fight();
        // A rematch request outside MatchEnd leaves the snapshot unchanged.
        Assert.Equal(fight, Apply(fight, new RematchRequested(), 10).Snapshot);
        // A finished 2-1 match in round 4, built by hand; the rematch clears scores, round and
        // winner.
        var ended = fight with { Phase = DuelPhase.MatchEnd, HostScore = 2, GuestScore = 1, Round = 4, MatchWinner = Side.Host };

        var step = Apply(ended, new RematchRequested(), 50);

        Assert.Equal(DuelEffect.PrepareRound, step.Effect);
        var s = step.Snapshot;
        Assert.Equal((DuelPhase.Preparing, 1, 0, 0), (s.Phase, s.Round, s.HostScore, s.GuestScore));
        Assert.Null(s.MatchWinner);
    }

    [Theory]
    [InlineData(Side.Guest, Side.Host)]
    [InlineData(Side.Host, Side.Guest)]
    public void PlayerLeavingMidMatch_GivesAForfeitToTheOtherSide(Side leaver, Side winner)
    {
        // Leaving mid-fight ends the match at once: back to Waiting, marked as a forfeit, the
        // other side as winner.
        var step = Apply(Fight(), new PlayerLeft(leaver), 10);

        Assert.Equal(DuelEffect.ResetToWaiting, step.Effect);
        Assert.Equal(DuelPhase.Waiting, step.Snapshot.Phase);
        Assert.True(step.Snapshot.Forfeit);
        Assert.Equal(winner, step.Snapshot.MatchWinner);
    }

    [Theory]
    [InlineData(DuelPhase.Countdown, false, 10.0, false)]
    [InlineData(DuelPhase.Fighting, false, 10.0, true)]
    [InlineData(DuelPhase.RoundEnd, false, 11.0, true)]
    [InlineData(DuelPhase.RoundEnd, false, 11.5, false)]
    [InlineData(DuelPhase.RoundEnd, true, 10.5, false)]
    public void AllowsDamage_OnlyInTheFightAndTheGraceWindow(DuelPhase phase, bool draw, double now, bool allowed)
    {
        // Decided at 10: damage is allowed while Fighting and in RoundEnd up to 11, not at 11.5;
        // after a draw none is allowed even at 10.5, and none during the countdown.
        var s = DuelSnapshot.Initial with { Phase = phase, LastRoundDraw = draw, RoundDecidedAt = 10 };
        Assert.Equal(allowed, DuelRules.AllowsDamage(s, now));
    }
}
