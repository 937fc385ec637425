using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena;

public sealed record ArenaWirePlayer(ulong SteamId, int Kills, int Deaths, int Level, bool Alive);

/// <summary>Tradução domínio → wire. RemainingMs conta até o fim da fase fora da partida; na partida, até o fim do deathmatch (0 no gun game).</summary>
public sealed record ArenaWire(
    GameMode Mode,
    ArenaPhase Phase,
    int RemainingMs,
    string KitName,
    ulong? Winner,
    IReadOnlyList<ArenaWirePlayer> Players,
    IReadOnlyList<string> Ladder)
{
    public static ArenaWire From(ArenaSnapshot s, double now, IReadOnlyList<string> ladder)
    {
        // While playing in gun game the target is now, so RemainingMs is 0. There is no clock, and
        // the match ends on the ladder.
        double target = s.Phase != ArenaPhase.Playing
            ? s.PhaseEndsAt
            : s.Mode == GameMode.Deathmatch ? s.EndsAt : now;
        // A past end time clamps to 0. For example, 1.2346 s left rounds to 1235 ms.
        return new ArenaWire(
            s.Mode, s.Phase,
            (int)Math.Round(Math.Max(0, target - now) * 1000),
            s.Kit?.Name ?? "",
            s.Winner,
            s.Players.Select(p => new ArenaWirePlayer(p.SteamId, p.Kills, p.Deaths, p.Level, p.Alive)).ToList(),
            s.Mode == GameMode.GunGame ? ladder : Array.Empty<string>());
    }
}
