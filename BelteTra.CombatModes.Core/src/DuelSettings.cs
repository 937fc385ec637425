/*
 * Turns raw duel settings into a checked DuelSettings record. FromRaw passes each number through
 * its allowed range and collects a readable warning whenever a value has to be replaced. It also
 * parses the kit list and the two optional spawn points. Bad kit text falls back to the default
 * kit list. Bad or blank spawn text leaves that spawn null so it is computed automatically. The
 * constants hold fixed phase durations in seconds and the default kit string, which both Defaults
 * and the kit fallback use.
 */
using System.Collections.Generic;
using System.Numerics;

namespace BelteTra.CombatModes.Core;

public sealed record DuelSettings(
    int RoundsToWin,
    int RoundTimeSeconds,
    int CountdownSeconds,
    float ArenaRadius,
    int IslandIndex,
    IReadOnlyList<Kit> Kits,
    Vector3? SpawnA,
    Vector3? SpawnB,
    bool DebugSolo,
    bool IslandRotation,
    IReadOnlyList<int> Islands,
    bool RandomUpgrades)
{
    public const double PrepareSeconds = 1.0;
    public const double RoundEndSeconds = 3.0;
    public const double DoubleKoWindowSeconds = 1.0;
    public const double StateBroadcastSeconds = 2.0;
    public const double HelloTimeoutSeconds = 5.0;

    public const string DefaultKits = "pistol+knife;shotgun+knife;smg+knife;assaultrifle+knife;sniperrifle+pistol;bow+knife;knife";
    public const int DefaultIslandIndex = 0;

    /// <summary>
    /// The blank spawn strings here make FromRaw leave both spawns null, so the default is
    /// automatic spawn placement.
    /// </summary>
    public static RawDuelSettings Defaults { get; } = new(
        5, 90, 3, 60, DefaultIslandIndex,
        DefaultKits,
        "", "", false, true, RandomUpgrades: true);

    public DuelSettings WithKits(IReadOnlyList<Kit> kits) => this with { Kits = kits };

    public static DuelSettings FromRaw(RawDuelSettings raw, out IReadOnlyList<string> warnings)
    {
        var warns = new List<string>();
        var defaults = Defaults;

        // Each numeric field is given its inclusive bounds, its value from Defaults and the shared
        // warning list. For example, RoundsToWin must lie in 1..15 and is paired with the default
        // of 5.
        int islandIndex = SettingRange.Int("IslandIndex", raw.IslandIndex, 0, 255, defaults.IslandIndex, warns);
        int roundsToWin = SettingRange.Int("RoundsToWin", raw.RoundsToWin, 1, 15, defaults.RoundsToWin, warns);
        int roundTimeSeconds = SettingRange.Int("RoundTimeSeconds", raw.RoundTimeSeconds, 15, 600, defaults.RoundTimeSeconds, warns);
        int countdownSeconds = SettingRange.Int("CountdownSeconds", raw.CountdownSeconds, 0, 10, defaults.CountdownSeconds, warns);
        float arenaRadius = SettingRange.Float("ArenaRadius", raw.ArenaRadius, 10, 500, defaults.ArenaRadius, warns);
        var kits = ParseKits(raw.Kits, warns);
        Vector3? spawnA = ParseSpawn("SpawnA", raw.SpawnA, warns);
        Vector3? spawnB = ParseSpawn("SpawnB", raw.SpawnB, warns);

        // The island list built here holds only the checked island index.
        var islands = new[] { islandIndex };

        warnings = warns;
        return new DuelSettings(
            roundsToWin, roundTimeSeconds, countdownSeconds, arenaRadius, islandIndex,
            kits, spawnA, spawnB, raw.DebugSolo, raw.IslandRotation, islands, raw.RandomUpgrades);
    }

    private static IReadOnlyList<Kit> ParseKits(string text, List<string> warnings)
    {
        var parsed = KitParser.Parse(text, out var error);
        if (parsed is not null)
        {
            return parsed;
        }

        // The parser's error text is carried into the warning. The `!` on the fallback parse
        // relies on DefaultKits itself being a valid kit list.
        warnings.Add($"Invalid Kits ({error}), using default kits");
        return KitParser.Parse(DefaultKits, out _)!;
    }

    private static Vector3? ParseSpawn(string name, string text, List<string> warnings)
    {
        // Blank input is not treated as an error and adds no warning. It simply means the spawn is
        // calculated automatically.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var parts = text.Split(',');
        // Exactly three comma-separated floats are needed. "1, 2.5,3" gives (1, 2.5, 3), while
        // "1,2" adds a warning and returns null.
        if (parts.Length == 3 &&
            TryFloat(parts[0], out var x) &&
            TryFloat(parts[1], out var y) &&
            TryFloat(parts[2], out var z))
        {
            return new Vector3(x, y, z);
        }

        warnings.Add($"{name}='{text}' invalid (expected format x,y,z), using automatic calculation");
        return null;
    }

    /// <summary>
    /// Invariant culture means "2.5" parses the same on every locale, which keeps the comma free to
    /// act as the coordinate separator.
    /// </summary>
    private static bool TryFloat(string text, out float value) =>
        float.TryParse(text.Trim(), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out value);
}
