/*
 * Builds validated arena settings from raw user values. The ladder is parsed first, and an invalid
 * one is replaced by the parsed DefaultLadder with a warning. Each numeric field goes to
 * SettingRange.Int with its name, allowed range, Defaults value and the shared warning list.
 * CountdownSeconds, kits, islands and RandomUpgrades are copied from the shared DuelSettings
 * without checks.
 */
using System.Collections.Generic;

namespace BelteTra.CombatModes.Core.Arena;

/// <summary>Configuração validada do arena. Erros caem no default do campo e viram aviso.</summary>
public sealed record ArenaSettings(
    int KillTarget,
    int TimeLimitSeconds,
    int KitRotationSeconds,
    int RespawnSeconds,
    int SpawnProtectionSeconds,
    int CountdownSeconds,
    GunGameLadder Ladder,
    IReadOnlyList<Kit> Kits,
    IReadOnlyList<int> Islands,
    bool RandomUpgrades)
{
    public const int MaxPlayers = 8;
    public const double PrepareSeconds = 1;
    public const double KillCreditSeconds = 10;
    public const string DefaultLadder = "sniperrifle;assaultrifle;smg;shotgun;bow;pistol;knife";

    /// <summary>
    /// Supplies the fallback for each range-checked field. For example, KillTarget falls back to 20
    /// and must lie between 1 and 100.
    /// </summary>
    public static RawArenaSettings Defaults { get; } = new(20, 600, 120, 3, 2, DefaultLadder);

    public static ArenaSettings FromRaw(RawArenaSettings raw, DuelSettings shared, out IReadOnlyList<string> warnings)
    {
        var ws = new List<string>();
        RawArenaSettings def = Defaults;
        GunGameLadder ladder = GunGameLadder.Parse(raw.Ladder, out string ladderError);
        if (ladder is null)
        {
            ws.Add($"Invalid Ladder ({ladderError}), using default ladder");
            // The null-forgiving operator holds because DefaultLadder has seven names ending in
            // "knife", which passes both Validate rules.
            ladder = GunGameLadder.Parse(DefaultLadder, out _)!;
        }
        var s = new ArenaSettings(
            SettingRange.Int("KillTarget", raw.KillTarget, 1, 100, def.KillTarget, ws),
            SettingRange.Int("TimeLimitSeconds", raw.TimeLimitSeconds, 60, 3600, def.TimeLimitSeconds, ws),
            SettingRange.Int("KitRotationSeconds", raw.KitRotationSeconds, 30, 600, def.KitRotationSeconds, ws),
            SettingRange.Int("RespawnSeconds", raw.RespawnSeconds, 0, 15, def.RespawnSeconds, ws),
            SettingRange.Int("SpawnProtectionSeconds", raw.SpawnProtectionSeconds, 0, 10, def.SpawnProtectionSeconds, ws),
            shared.CountdownSeconds,
            ladder,
            shared.Kits,
            shared.Islands,
            shared.RandomUpgrades);
        // Assigned even when no warning was added, so callers always get a list, possibly empty.
        warnings = ws;
        return s;
    }
}
