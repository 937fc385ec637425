namespace BelteTra.CombatModes.Core;

// Raw settings values the host hands to the domain layer as text (plain strings and numbers)
// The parsing and validation of the boundary formats (kit and spawn coordinates) is handled by
// the pure domain layer, keeping it unit-testable.
public sealed record RawDuelSettings(
    int RoundsToWin,
    int RoundTimeSeconds,
    int CountdownSeconds,
    float ArenaRadius,
    int IslandIndex,
    string Kits,
    string SpawnA,
    string SpawnB,
    bool DebugSolo,
    bool IslandRotation,
    bool RandomUpgrades);
