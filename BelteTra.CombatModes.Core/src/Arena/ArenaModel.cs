/*
 * Immutable arena state: per-player records, a snapshot of the whole match, and join, leave and
 * start events. Snapshot changes go through `with` expressions and return new instances.
 * `WithPlayer` keeps the player list sorted by `SteamId`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena
{
    public sealed record ArenaPlayer(
        ulong SteamId,
        int Kills,
        int Deaths,
        int Level,
        bool Alive,
        double RespawnAt,
        double ProtectedUntil);

    public sealed record ArenaSnapshot(
        GameMode Mode,
        ArenaPhase Phase,
        IReadOnlyList<ArenaPlayer> Players,
        Kit Kit,
        double KitChangesAt,
        double PhaseEndsAt,
        double EndsAt,
        int Island,
        ulong? Winner)
    {
        /// <summary>
        /// Starts with no players and no kit, zero times, island -1 and no winner.
        /// </summary>
        public static ArenaSnapshot Lobby(GameMode mode) =>
            new ArenaSnapshot(mode, ArenaPhase.Lobby, Array.Empty<ArenaPlayer>(), null, 0, 0, 0, -1, null);
        /// <summary>
        /// Lobby, and any phase not listed here, counts as not live.
        /// </summary>
        public bool IsLive => Phase is ArenaPhase.Preparing or ArenaPhase.Countdown or ArenaPhase.Playing or ArenaPhase.Ended;
        public ArenaPlayer Find(ulong id) => Players.FirstOrDefault(p => p.SteamId == id);
        public ArenaSnapshot WithPlayer(ArenaPlayer player) =>
            this with { Players = Players.Where(p => p.SteamId != player.SteamId).Append(player).OrderBy(p => p.SteamId).ToList() };
        /// <summary>
        /// An unknown id leaves the players unchanged but still builds a new list.
        /// </summary>
        public ArenaSnapshot Without(ulong id) => this with { Players = Players.Where(p => p.SteamId != id).ToList() };
    }

    public sealed record ArenaStart() : ArenaEvent;
    public sealed record ArenaJoin(ulong Id) : ArenaEvent;
    public sealed record ArenaLeave(ulong Id) : ArenaEvent;
}
