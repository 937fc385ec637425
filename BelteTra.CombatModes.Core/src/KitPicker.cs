using System.Collections.Generic;

namespace BelteTra.CombatModes.Core;

public sealed class SystemRandomSource : IRandomSource
{
    private readonly System.Random _random;

    public SystemRandomSource(System.Random random)
    {
        _random = random;
    }

    public int Next(int maxExclusive) => _random.Next(maxExclusive);
}

/// <summary>
/// Two kits with the same name count as the same for avoidance.
/// </summary>
public static class KitPicker
{
    /// <summary>
    /// Host-side draw of this round's kit. <paramref name="previous"/> is the kit just played:
    /// the same loadout two rounds running is a repeated round, so when a different kit exists
    /// the choice narrows to those.
    /// </summary>
    public static Kit Pick(IReadOnlyList<Kit> kits, Kit? previous, IRandomSource random) =>
        RandomPicker.PickAvoiding(kits, k => previous is not null && k.Name == previous.Name, random, nameof(kits));
}
