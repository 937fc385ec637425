namespace BelteTra.CombatModes.Core;

/// <summary>The rolled kit, materialised: one level per slot where present, one flag per
/// toggle.</summary>
public sealed record Loadout(int Sight, int Barrel, int Bullet, int Quiver,
    bool ExtendedMag, bool Laser, int Sharpness)
{
    public static Loadout Bare { get; } = new(0, 0, 0, 0, false, false, 0);
}

/// <summary>Rolls a <see cref="Loadout"/> from what the held weapon makes available. Slots with
/// one option or none roll nothing and draw nothing from the random source.</summary>
public static class UpgradeRoller
{
    /// <summary>
    /// Each call draws in a fixed order, sight to sharpness, so a seeded source replays the same
    /// kit only while this order stays unchanged.
    /// </summary>
    public static Loadout Roll(WeaponOptions options, IRandomSource random) => new(
        Sight: Level(options.Sights, random),
        Barrel: Level(options.Barrels, random),
        Bullet: Level(options.BulletLevels, random),
        Quiver: Level(options.QuiverLevels, random),
        ExtendedMag: Toggle(options.HasExtendedMag, random),
        Laser: Toggle(options.HasLaser, random),
        Sharpness: Level(options.SharpnessLevels, random));

    /// <summary>
    /// With three sights this returns 0, 1 or 2; a count of zero or one yields level 0 without a
    /// draw.
    /// </summary>
    private static int Level(int count, IRandomSource random) =>
        count <= 1 ? 0 : random.Next(count);

    private static bool Toggle(bool available, IRandomSource random) =>
        available && random.Next(2) == 1;
}
