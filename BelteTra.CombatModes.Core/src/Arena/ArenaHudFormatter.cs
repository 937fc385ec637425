/*
 * Turns an arena wire state into HUD text: a standings order, a top line comparing the local
 * player with the leader, a clock or level sub-line, scoreboard rows, an end banner, and short
 * banners found by comparing two successive states. All wording comes from the passed `UiText`,
 * and display names come from the caller's `name` function. `TopLine` takes its leader from
 * `Ranking`. Gun game shows levels one-based, so a stored `Level` of 0 appears as 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena
{
    public static class ArenaHudFormatter
    {
        /// <summary>
        /// Gun game sorts by level, then kills; other modes sort by kills, then fewest deaths.
        /// `SteamId` breaks any remaining tie, so equal scores always come out in the same order.
        /// </summary>
        public static IReadOnlyList<ArenaWirePlayer> Ranking(ArenaWire w) =>
            (w.Mode == GameMode.GunGame
                ? w.Players.OrderByDescending(p => p.Level).ThenByDescending(p => p.Kills).ThenBy(p => p.SteamId)
                : w.Players.OrderByDescending(p => p.Kills).ThenBy(p => p.Deaths).ThenBy(p => p.SteamId)
            ).ToList();

        public static string TopLine(UiText t, ArenaWire w, ulong local, System.Func<ulong, string> name)
        {
            var me = w.Players.FirstOrDefault(p => p.SteamId == local);
            var leader = Ranking(w).FirstOrDefault();
            // If the local player is absent, or there are no players, only the mode label is
            // shown.
            if (me == null || leader == null)
                return t.ModeLabel(w.Mode);
            return t.LocalAndLeader(Score(t, me, w.Mode), name(leader.SteamId), Score(t, leader, w.Mode));
        }

        public static string SubLine(UiText t, ArenaWire w, ulong local, double remainingSeconds)
        {
            if (w.Mode == GameMode.Deathmatch)
                return t.ClockKit(HudFormatter.Clock(remainingSeconds), w.KitName);
            var me = w.Players.FirstOrDefault(p => p.SteamId == local);
            // Gun game with an empty ladder, or a local player not in the list, gives an empty
            // line.
            return me != null && w.Ladder.Count > 0 ? LevelLine(t, w.Ladder, me.Level) : "";
        }

        public static string LevelLine(UiText t, IReadOnlyList<string> ladder, int level)
        {
            int max = ladder.Count - 1;
            // Clamps the level into the ladder, so with 5 rungs a level of -1 shows rung 0 and a
            // level of 7 shows rung 4; on the last rung no next weapon is passed.
            int current = System.Math.Max(0, System.Math.Min(level, max));
            return t.LevelLine(current + 1, ladder.Count, ladder[current], current == max ? null : ladder[current + 1]);
        }

        public static string Row(UiText t, int rank, ArenaWirePlayer p, GameMode mode, System.Func<ulong, string> name) =>
            mode == GameMode.GunGame
                ? t.GunGameRow(rank, name(p.SteamId), p.Level + 1, p.Kills)
                : t.DeathmatchRow(rank, name(p.SteamId), p.Kills, p.Deaths);

        public static string EndBanner(UiText t, ArenaWire w, ulong local, System.Func<ulong, string> name)
        {
            if (!w.Winner.HasValue) return t.GameOver;
            var winner = w.Winner.Value;
            return winner == local ? t.Victory : t.PlayerWins(name(winner));
        }

        public static (string Text, BannerTone Tone)? BannerFor(UiText t, ArenaWire before, ArenaWire after, ulong local)
        {
            // Banners come only from a change between two Playing states; a null earlier state
            // gives none.
            if (before == null || before.Phase != ArenaPhase.Playing || after.Phase != ArenaPhase.Playing) return null;
            var was = before.Players.FirstOrDefault(p => p.SteamId == local);
            var now = after.Players.FirstOrDefault(p => p.SteamId == local);
            if (was == null || now == null) return null;
            // Checks run in priority order (elimination, then gun-game level-up, then kill), so
            // one update yields at most one banner.
            if (was.Alive && !now.Alive) return (t.Eliminated, BannerTone.Bad);
            if (after.Mode == GameMode.GunGame && now.Level > was.Level && after.Ladder.Count > 0) return (LevelUpText(t, after.Ladder, now.Level), BannerTone.Good);
            if (now.Kills > was.Kills) return (t.Kill, BannerTone.Good);
            return null;
        }

        static string LevelUpText(UiText t, IReadOnlyList<string> ladder, int level) =>
            level < ladder.Count - 1 ? t.LevelUp(level + 1, ladder[level]) : t.FinalLevel;

        static string Score(UiText t, ArenaWirePlayer p, GameMode mode) =>
            mode == GameMode.GunGame ? t.LevelScore(p.Level + 1) : p.Kills.ToString();
    }
}
