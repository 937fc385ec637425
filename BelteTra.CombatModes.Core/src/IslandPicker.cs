using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core;

/// <summary>
/// Host-side draw from the configured island pool. Kits and islands are drawn the same way
/// on purpose: both are "a small configured list".
/// </summary>
public static class IslandPicker
{
    /// <summary>
    /// With a single-island pool, or every entry equal to previous, the same island is returned
    /// again.
    /// </summary>
    public static int Pick(IReadOnlyList<int> islands, int? previous, IRandomSource random) =>
        RandomPicker.PickAvoiding(islands, i => previous is { } p && i == p, random, nameof(islands));
}

/// <summary>
/// Uniform draw that leaves the previous pick alone while anything else is on offer -
/// a repeated kit or map is a repeated round - and falls back to repeating it rather
/// than refuse when the pool holds nothing else.
/// </summary>
internal static class RandomPicker
{
    /// <summary>
    /// Throws on an empty pool. Example: pool [1,2,3] with previous 2 draws uniformly from [1,3];
    /// pool [2] returns 2.
    /// </summary>
    public static T PickAvoiding<T>(IReadOnlyList<T> items, System.Func<T, bool> isPrevious,
        IRandomSource random, string paramName)
    {
        if (items.Count == 0)
        {
            throw new System.ArgumentException("At least one element is required.", paramName);
        }

        var others = items.Where(i => !isPrevious(i)).ToList();
        return others.Count > 0 ? others[random.Next(others.Count)] : items[random.Next(items.Count)];
    }
}
