/*
 * Maps each game mode to a short text tag and back, and gives the member cap for each mode: Duel
 * allows two and the other modes allow ArenaMaxMembers.
 */
using System.Collections.Generic;

namespace BelteTra.CombatModes.Core;

public static class GameModes
{
    // Duel has exactly 2 members; the two arenas hold up to 8.
    public const int ArenaMaxMembers = 8;
    private const int DuelMaxMembers = 2;

    public static IReadOnlyList<GameMode> All { get; } =
        new[] { GameMode.Duel, GameMode.Deathmatch, GameMode.GunGame };

    /// <summary>
    /// Any mode other than Duel and Deathmatch falls through to the "gungame" tag.
    /// </summary>
    public static string Tag(GameMode mode) => mode switch
    {
        GameMode.Duel => "duel",
        GameMode.Deathmatch => "ffa",
        _ => "gungame",
    };

    /// <summary>
    /// Scans All, so only the three listed modes can match. On a miss, mode is set to Duel and
    /// false is returned.
    /// </summary>
    public static bool TryParseTag(string tag, out GameMode mode)
    {
        foreach (var candidate in All)
        {
            if (Tag(candidate) == tag)
            {
                mode = candidate;
                return true;
            }
        }
        mode = GameMode.Duel;
        return false;
    }

    public static int MaxMembers(GameMode mode) =>
        mode == GameMode.Duel ? DuelMaxMembers : ArenaMaxMembers;
}
