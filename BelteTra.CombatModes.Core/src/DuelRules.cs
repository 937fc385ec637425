namespace BelteTra.CombatModes.Core;

// The duel state machine: determines the next snapshot and the effect to realise from the
// "snapshot x event" pair.
// All decisions use the time passed in from the outside (pure function), so the results are
// deterministic for the same input and easy to verify with regression tests.
public sealed class DuelRules
{
    /// <summary>
    /// Rounds to win, round time, countdown, kits and islands are read from these settings on every
    /// transition.
    /// </summary>
    private readonly DuelSettings _settings;
    private readonly IRandomSource _random;

    public DuelRules(DuelSettings settings, IRandomSource random)
    {
        _settings = settings;
        _random = random;
    }

    // Applies an event to the current state
    public DuelStep Apply(DuelSnapshot snapshot, DuelEvent duelEvent, double now) =>
        duelEvent switch
        {
            PlayerLeft left => OnPlayerLeft(snapshot, left.Side),
            PlayersReady => snapshot.Phase is DuelPhase.Waiting 
                ? StartMatch(null, now) 
                : Same(snapshot),
            RematchRequested => snapshot.Phase is DuelPhase.MatchEnd 
                ? StartMatch(snapshot.Island, now) 
                : Same(snapshot),
            PlayerDied died => OnPlayerDied(snapshot, died.Side, now),
            Tick tick => OnTick(snapshot, tick, now),
            _ => Same(snapshot)
        };

    // True only during a fight / right after a round ends (ignores damage during countdowns,
    // result displays and over-time).
    public static bool AllowsDamage(DuelSnapshot s, double now) =>
        s.Phase == DuelPhase.Fighting ||
        (s.Phase == DuelPhase.RoundEnd && !s.LastRoundDraw && now - s.RoundDecidedAt <= GraceSeconds);

    // If the other side still has health, the tick that decides "timeout winner" may arrive
    // slightly after the round has already ended, so the death from just before is applied
    // within this window.
    private const double GraceSeconds = DuelSettings.DoubleKoWindowSeconds;

    /// <summary>
    /// Unhandled or out-of-phase events return the snapshot unchanged with no effect.
    /// </summary>
    private static DuelStep Same(DuelSnapshot s) => new(s, DuelEffect.None);

    // Enter a match: 1st round in Preparing, pick island and kit
    private DuelStep StartMatch(int? previousIsland, double now)
    {
        // A new match passes no previous kit, while the island avoids the previous match's island
        // on a rematch.
        var kit = KitPicker.Pick(_settings.Kits, null, _random);
        // Starting from Initial resets scores, winner and forfeit flags, so a rematch begins from
        // zero.
        var snap = DuelSnapshot.Initial with
        {
            Phase = DuelPhase.Preparing,
            Round = 1,
            Kit = kit,
            PhaseEndsAt = now + DuelSettings.PrepareSeconds,
            Island = IslandPicker.Pick(_settings.Islands, previousIsland, _random)
        };
        return new DuelStep(snap, DuelEffect.PrepareRound);
    }

    private static DuelStep OnPlayerLeft(DuelSnapshot s, Side side)
    {
        // In Waiting there is no match to forfeit, so a leave changes nothing.
        if (s.Phase == DuelPhase.Waiting)
            return Same(s);
        // Any leave outside Waiting discards the whole match state and awards the match to the
        // remaining side as a forfeit.
        var snap = DuelSnapshot.Initial with
        {
            Forfeit = true,
            MatchWinner = side.Other()
        };
        return new DuelStep(snap, DuelEffect.ResetToWaiting);
    }

    private static DuelStep OnPlayerDied(DuelSnapshot s, Side side, double now)
    {
        // Death during a fight ==> that round goes to the other side
        if (s.Phase == DuelPhase.Fighting)
            return EndRound(s, side.Other(), now);

        // When the other side still has health, while still inside the grace window after a
        // round was decided by death, the death from just before (socket echo, etc.) was
        // overtaken by the winner judgement, so undo the point and change it to a draw
        if (s.Phase == DuelPhase.RoundEnd && !s.LastRoundDraw && s.LastRoundWinner == side &&
            now - s.RoundDecidedAt <= GraceSeconds)
        {
            // A death by the round's winner inside the grace window takes back that winner's point
            // and turns the round into a draw; a draw cannot be reverted twice because
            // LastRoundDraw is then true.
            var snap = s with
            {
                HostScore = side == Side.Host ? s.HostScore - 1 : s.HostScore,
                GuestScore = side == Side.Guest ? s.GuestScore - 1 : s.GuestScore,
                LastRoundWinner = null,
                LastRoundDraw = true
            };
            return new DuelStep(snap, DuelEffect.AnnounceRoundResult);
        }

        return Same(s);
    }

    private static DuelStep EndRound(DuelSnapshot s, Side? winner, double now)
    {
        // PhaseEndsAt here gives 3 seconds of result display; a round decided at now = 40.0 moves
        // on at the first tick at or after 43.0.
        var snap = s with
        {
            Phase = DuelPhase.RoundEnd,
            HostScore = winner == Side.Host ? s.HostScore + 1 : s.HostScore,
            GuestScore = winner == Side.Guest ? s.GuestScore + 1 : s.GuestScore,
            LastRoundWinner = winner,
            LastRoundDraw = winner is null,
            RoundDecidedAt = now,
            PhaseEndsAt = now + DuelSettings.RoundEndSeconds
        };
        return new DuelStep(snap, DuelEffect.AnnounceRoundResult);
    }

    private DuelStep OnTick(DuelSnapshot s, Tick tick, double now)
    {
        // Transition only once the phase time has elapsed (ignore ticks that arrive early)
        if (now < s.PhaseEndsAt)
            return Same(s);

        // Preparing moves to Countdown without an effect; only the start of Fighting is announced
        // to the host.
        return s.Phase switch
        {
            DuelPhase.Preparing =>
                Same(s with { Phase = DuelPhase.Countdown, PhaseEndsAt = now + _settings.CountdownSeconds }),

            DuelPhase.Countdown =>
                new DuelStep(
                    s with
                    {
                        Phase = DuelPhase.Fighting,
                        PhaseEndsAt = now + _settings.RoundTimeSeconds
                    },
                    DuelEffect.StartFight),

            DuelPhase.Fighting =>
                // Timeout ==> judge by remaining health (draw if equal)
                EndRound(s, TimeoutWinner(tick), now),

            DuelPhase.RoundEnd => AfterRound(s, now),

            _ => Same(s)
        };
    }

    // Timeout judgement: the higher remaining health wins; None for a draw
    private static Side? TimeoutWinner(Tick tick) =>
        tick.HostHealth == tick.GuestHealth
            ? null
            : tick.HostHealth > tick.GuestHealth ? Side.Host : Side.Guest;

    // End of RoundEnd: on a match win ==> MatchEnd, otherwise prepare the next round
    private DuelStep AfterRound(DuelSnapshot s, double now)
    {
        // Only a decided round can end the match; after a draw LastRoundWinner is null, so the
        // match always continues. With RoundsToWin 3, a winner reaching score 3 ends it here.
        if (s.LastRoundWinner is { } matchWinner && s.ScoreOf(matchWinner) >= _settings.RoundsToWin)
        {
            var snap = s with
            {
                Phase = DuelPhase.MatchEnd,
                MatchWinner = matchWinner
            };
            return new DuelStep(snap, DuelEffect.AnnounceMatchResult);
        }

        // HostAtSpawnA flips every round, including a replayed draw, so sides swap spawns each
        // time.
        var next = s with
        {
            Phase = DuelPhase.Preparing,
            // After a draw, replay the same round (do not advance the round number)
            Round = s.LastRoundDraw ? s.Round : s.Round + 1,
            Kit = KitPicker.Pick(_settings.Kits, s.Kit, _random),
            Island = IslandPicker.Pick(_settings.Islands, s.Island, _random),
            HostAtSpawnA = !s.HostAtSpawnA,
            LastRoundWinner = null,
            LastRoundDraw = false,
            PhaseEndsAt = now + DuelSettings.PrepareSeconds
        };
        return new DuelStep(next, DuelEffect.PrepareRound);
    }
}
