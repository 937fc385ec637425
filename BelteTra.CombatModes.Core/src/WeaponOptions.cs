/*
 * Immutable value-equal bundle of weapon upgrade counts and flags; None is all zero and false.
 */
namespace BelteTra.CombatModes.Core;

public sealed record WeaponOptions(
    int Sights,
    int Barrels,
    int BulletLevels,
    int QuiverLevels,
    bool HasExtendedMag,
    bool HasLaser,
    int SharpnessLevels)
{
    public static WeaponOptions None { get; } = new(0, 0, 0, 0, false, false, 0);
}
