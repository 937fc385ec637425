using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena
{
    /// <summary>
    /// The pure arena machine: a deterministic reducer. No game server, no
    /// clock, no randomness of its own - time and randomness arrive as inputs, which
    /// is what lets every rule be tested and no rule depend on the tick rate.
    /// </summary>
    public sealed class ArenaRules
    {
        /// <summary>With fewer, the round cannot start.</summary>
        public const int MinPlayers = 2;

        private readonly ArenaSettings _settings;
        private readonly IRandomSource _random;

        public ArenaRules(ArenaSettings settings, IRandomSource random)
        {
            _settings = settings;
            _random = random;
        }

        public ArenaStep Apply(ArenaSnapshot s, ArenaEvent e, double now) => e switch
        {
            ArenaStart       => CanStart(s) ? Start(s, now) : Same(s),
            ArenaJoin j      => Join(s, j.Id, now),
            ArenaLeave l     => Leave(s, l.Id),
            ArenaKill k when s.Phase == ArenaPhase.Playing => OnKill(s, k, now),
            ArenaDeath d when s.Phase == ArenaPhase.Playing => OnDeath(s, d.Victim, now, true),
            ArenaHit h       => Unprotect(s, h.Attacker),
            ArenaTick        => OnTick(s, now),
            _                => Same(s),
        };

        /// <summary>
        /// Protection ends on a shot, not on a firing action: it is an input, and
        /// firing is already covered by MeleeCombat - one gun in the bank, not two.
        /// </summary>
        public static bool AllowsDamage(ArenaSnapshot s, ulong victim, double now)
        {
            if (s.Phase != ArenaPhase.Playing)
            {
                return false;
            }
            ArenaPlayer p = s.Find(victim);
            // Damage is refused outside Playing, to unknown or dead victims, and while the victim
            // is still protected.
            return p is { Alive: true } && now >= p.ProtectedUntil;
        }

        private Kit KitFor(ArenaSnapshot s, ArenaPlayer p) =>
            s.Mode == GameMode.GunGame ? _settings.Ladder.KitAt(p.Level) : s.Kit;

        /// <summary>
        /// Start is also allowed from Ended, so a finished match can restart with the same roster.
        /// </summary>
        private static bool CanStart(ArenaSnapshot s) =>
            s.Phase is ArenaPhase.Lobby or ArenaPhase.Ended && s.Players.Count >= MinPlayers;

        // Preparing is the island ramp: the old mesh streams out and the
        // new one streams in here. The fight does not begin until Countdown ends.
        private ArenaStep Start(ArenaSnapshot s, double now)
        {
            // A negative Island means no island has been played yet, so there is nothing to
            // exclude from the pick.
            int? from = s.Island >= 0 ? s.Island : null;
            int island = IslandPicker.Pick(_settings.Islands, from, _random);
            Kit kit = s.Mode == GameMode.Deathmatch ? KitPicker.Pick(_settings.Kits, null, _random) : null;

            // Every score, level and timer is reset to zero, and players start dead until
            // BeginCountdown brings them all back.
            List<ArenaPlayer> cleared = s.Players
                .Select(p => new ArenaPlayer(p.SteamId, 0, 0, 0, false, 0, 0))
                .ToList();

            return Step(
                s with
                {
                    Phase = ArenaPhase.Preparing, Players = cleared, Kit = kit, Island = island,
                    Winner = null, PhaseEndsAt = now + ArenaSettings.PrepareSeconds, EndsAt = 0, KitChangesAt = 0,
                },
                new PrepareIsland(island));
        }

        private ArenaStep OnTick(ArenaSnapshot s, double now) => s.Phase switch
        {
            ArenaPhase.Preparing => now >= s.PhaseEndsAt ? BeginCountdown(s, now) : Same(s),
            ArenaPhase.Countdown => Chain(Respawns(s, now), r => now >= r.PhaseEndsAt ? BeginPlay(r, now) : Same(r)),
            ArenaPhase.Playing   => Chain(Respawns(s, now), r => Clock(r, now)),
            _                    => Same(s),
        };

        private ArenaStep BeginCountdown(ArenaSnapshot s, double now)
        {
            // Everyone spawns for the countdown without protection, and any pending respawns are
            // cleared.
            List<ArenaPlayer> players = s.Players
                .Select(p => p with { Alive = true, RespawnAt = 0, ProtectedUntil = 0 })
                .ToList();
            var next = s with { Phase = ArenaPhase.Countdown, Players = players,
                PhaseEndsAt = now + _settings.CountdownSeconds };
            return new ArenaStep(next,
                players.Select(p => (ArenaAction)new Respawn(p.SteamId, KitFor(next, p))).ToList());
        }

        private ArenaStep BeginPlay(ArenaSnapshot s, double now) => Step(
            s with
            {
                Phase = ArenaPhase.Playing,
                EndsAt = s.Mode == GameMode.Deathmatch ? now + _settings.TimeLimitSeconds : 0,
                KitChangesAt = now + _settings.KitRotationSeconds,
            },
            new StartFight());

        private ArenaStep Clock(ArenaSnapshot s, double now)
        {
            // Gun Game has no time limit or rotation, since EndsAt is 0 there. An empty arena has
            // no Leader, and First would throw on it.
            if (s.Mode != GameMode.Deathmatch || s.Players.Count == 0)
            {
                return Same(s);
            }
            // The time limit is checked before rotation, so a tick that reaches both deadlines
            // ends the match and does not rotate the kit.
            if (now >= s.EndsAt)
            {
                return End(s, Leader(s), Array.Empty<ArenaAction>());
            }
            if (now < s.KitChangesAt)
            {
                return Same(s);
            }

            Kit kit = KitPicker.Pick(_settings.Kits, s.Kit, _random);
            return Step(
                s with { Kit = kit, KitChangesAt = s.KitChangesAt + _settings.KitRotationSeconds },
                new RotateKit(kit));
        }

        // Most kills then fewest deaths; ties and zero kills fall to lowest SteamId,
        // whose numeric order is creation order - so the first joiner wins the tie.
        private static ulong Leader(ArenaSnapshot s) =>
            s.Players.OrderByDescending(p => p.Kills).ThenBy(p => p.Deaths).ThenBy(p => p.SteamId).First().SteamId;

        // Respawns both Countdown and Playing: respawning outside combat costs
        // nothing, and one matchmode is better than three.
        private ArenaStep Respawns(ArenaSnapshot s, double now)
        {
            ArenaSnapshot snap = s;
            var actions = new List<ArenaAction>();
            // The filter reads the original list while snap builds up, so each player is respawned
            // at most once per tick. KitFor reads snap, which only changes player entries, so the
            // kit comes from the same Mode and Kit.
            foreach (ArenaPlayer p in s.Players.Where(p => !p.Alive && p.RespawnAt <= now))
            {
                ArenaPlayer back = p with { Alive = true, ProtectedUntil = now + _settings.SpawnProtectionSeconds };
                snap = snap.WithPlayer(back);
                actions.Add(new Respawn(p.SteamId, KitFor(snap, back)));
            }
            return actions.Count == 0 ? Same(s) : new ArenaStep(snap, actions);
        }

        private static ArenaStep Join(ArenaSnapshot s, ulong id, double now)
        {
            // Eight is the hard cap on players. A duplicate join is ignored, so Join never creates
            // two entries for one id.
            if (s.Find(id) is not null || s.Players.Count >= ArenaSettings.MaxPlayers)
            {
                return Same(s); // already in, or the lobby is full
            }
            // Gun Game climbs the ladder; a player joining mid-match starts at the
            // lowest level anyone holds, not at the bottom.
            int level = s.Mode == GameMode.GunGame && s.IsLive && s.Players.Count > 0
                ? s.Players.Min(p => p.Level)
                : 0;
            // A new player starts dead, with RespawnAt set to now. During Countdown or Playing,
            // the next tick respawns them with protection.
            return Same(s.WithPlayer(new ArenaPlayer(id, 0, 0, level, false, now, 0)));
        }

        private static ArenaStep Leave(ArenaSnapshot s, ulong id)
        {
            if (s.Find(id) is null)
            {
                return Same(s);
            }
            ArenaSnapshot after = s.Without(id);

            // When the last player leaves, the arena returns to a fresh lobby but keeps the
            // island, so the next Start will not pick it again.
            if (after.Players.Count == 0)
            {
                return Same(ArenaSnapshot.Lobby(s.Mode) with { Island = s.Island });
            }
            // In a live match, a single remaining player wins the match at once.
            if (s.IsLive && after.Players.Count == 1)
            {
                return End(after, after.Players[0].SteamId,
                    new ArenaAction[] { new Strip(id) });
            }
            // Never switched in: traders sell an arena uniform, which must not stay.
            return Step(after, new Strip(id));
        }

        private ArenaStep OnDeath(ArenaSnapshot s, ulong id, double now, bool penalize)
        {
            ArenaPlayer p = s.Find(id);
            if (p is null || !p.Alive)
            {
                return Same(s);
            }
            // Dead clears protection, adds a death and sets RespawnAt; a suicide in Deathmatch
            // also loses one kill, which can take Kills below zero.
            ArenaPlayer dead = Dead(p, now) with
            {
                // Only Deathmatch penalizes a suicide; Gun Game's only rule is knife.
                Kills = penalize && s.Mode == GameMode.Deathmatch ? p.Kills - 1 : p.Kills,
            };
            return Step(s.WithPlayer(dead), new Strip(id));
        }

        private ArenaStep OnKill(ArenaSnapshot s, ArenaKill k, double now)
        {
            if (k.Killer == k.Victim)
            {
                return OnDeath(s, k.Victim, now, penalize: true);
            }
            ArenaPlayer killer = s.Find(k.Killer);
            if (killer is null)
            {
                // A killer not in the arena still kills the victim, but that death is not
                // penalized, since it is not a suicide.
                return OnDeath(s, k.Victim, now, penalize: false);
            }

            ArenaPlayer victim = s.Find(k.Victim);
            if (victim is null || !victim.Alive)
            {
                // The victim must be found and alive; a second kill event for the same death ends
                // here, so neither the killer nor the victim is counted twice.
                return Same(s); // a duplicate kill event must not count twice
            }
            var actions = new List<ArenaAction> { new Strip(victim.SteamId) };
            ArenaPlayer dead = Dead(victim, now);
            if (s.Mode == GameMode.GunGame)
            {
                return GunGameKill(s, killer, dead, k.Weapon == "knife", actions);
            }

            ArenaPlayer won = killer with { Kills = killer.Kills + 1 };
            ArenaSnapshot snap = s.WithPlayer(dead).WithPlayer(won);
            return won.Kills >= _settings.KillTarget ? End(snap, won.SteamId, actions) : new ArenaStep(snap, actions);
        }

        // A weapon kill climbs a rung, a knife kill sinks one and doing
        // it at the top rung wins the match.
        private ArenaStep GunGameKill(ArenaSnapshot s, ArenaPlayer killer, ArenaPlayer dead, bool knife,
            List<ArenaAction> actions)
        {
            int last = _settings.Ladder.LastLevel;

            // A knife kill sinks the victim one rung, floored at 0, so a victim at level 0 stays
            // there.
            ArenaPlayer deadAfter = knife ? dead with { Level = Math.Max(0, dead.Level - 1) } : dead;
            ArenaPlayer climbed = killer with
            {
                Kills = killer.Kills + 1,
                Level = Math.Min(killer.Level + 1, last),
            };
            ArenaSnapshot snap = s.WithPlayer(deadAfter).WithPlayer(climbed);

            // The win test reads the killer's level before the climb, so a knife kill only wins if
            // the killer was already on the last rung; reaching it by this kill does not count.
            if (knife && killer.Level >= last)
            {
                return End(snap, killer.SteamId, actions);
            }
            // The level changed while alive: re-equip now, not at respawn, so the
            // new reward is in hand rather than carried in a closed set.
            if (climbed.Alive && climbed.Level != killer.Level)
            {
                actions.Add(new Equip(climbed.SteamId, _settings.Ladder.KitAt(climbed.Level)));
            }
            return new ArenaStep(snap, actions);
        }

        private ArenaPlayer Dead(ArenaPlayer p, double now) => p with
        {
            Deaths = p.Deaths + 1,
            Alive = false,
            RespawnAt = now + _settings.RespawnSeconds,
            ProtectedUntil = 0,
        };

        private static ArenaStep Unprotect(ArenaSnapshot s, ulong id)
        {
            ArenaPlayer p = s.Find(id);
            // Hitting drops only the attacker's own protection. An unknown attacker, or one with
            // no protection, changes nothing.
            return p is { ProtectedUntil: > 0 } ? Same(s.WithPlayer(p with { ProtectedUntil = 0 })) : Same(s);
        }

        private static ArenaStep End(ArenaSnapshot s, ulong winner, IEnumerable<ArenaAction> actions) =>
            new(s with { Phase = ArenaPhase.Ended, Winner = winner },
                actions.Append(new EndGame(winner)).ToList());

        private static ArenaStep Chain(ArenaStep first, Func<ArenaSnapshot, ArenaStep> next)
        {
            ArenaStep second = next(first.Snapshot);
            // The actions of the first step come before those of the second.
            return new ArenaStep(second.Snapshot, first.Actions.Concat(second.Actions).ToList());
        }

        private static ArenaStep Step(ArenaSnapshot s, ArenaAction action) => new(s, new[] { action });

        private static ArenaStep Same(ArenaSnapshot s) => new(s, Array.Empty<ArenaAction>());
    }
}
