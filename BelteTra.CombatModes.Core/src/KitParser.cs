using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core;

/// <summary>
/// A kit is the loadout to fight with: a name plus the item keys to put in the inventory.
/// Keys are lowercase and whitespace-free.
/// </summary>
public sealed record Kit(string Name, IReadOnlyList<string> Items);

public static class KitParser
{
    /// <summary>
    /// Removes spaces and lowercases so items compare equal to ItemNames.KeyOf output.
    /// </summary>
    private static string Normalize(string item) =>
        item.Replace(" ", "").Trim().ToLowerInvariant();

    /// <summary>
    /// Parses a kit list. Null on the first malformed kit, with why.
    /// </summary>
    public static IReadOnlyList<Kit>? Parse(string text, out string error)
    {
        // '|' is rejected up front so it can never appear inside a kit.
        if (text.Contains('|'))
        {
            error = "the '|' character is not allowed in kits";
            return null;
        }

        var kits = new List<Kit>();
        foreach (var raw in text.Split(';'))
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue; // trailing ';' and stray blanks are harmless
            }
            // A doubled or trailing '+' gives an empty item and rejects the whole list rather than
            // dropping it.
            var items = raw.Split('+').Select(Normalize).ToList();
            if (items.Any(string.IsNullOrEmpty))
            {
                error = $"empty item in kit '{raw.Trim()}'";
                return null;
            }
            // The name is the normalized items joined again, so " Pistol + Knife" is named
            // "pistol+knife".
            kits.Add(new Kit(string.Join("+", items), items));
        }

        if (kits.Count == 0)
        {
            error = "no kit defined";
            return null;
        }
        error = "";
        return kits;
    }
}

/// <summary>
/// Keeps the kits whose items all exist. Order and duplicates are preserved; the items
/// that were not found are reported.
/// </summary>
public static class KitFilter
{
    public static IReadOnlyList<Kit> KeepAvailable(
        IReadOnlyList<Kit> kits,
        System.Func<string, bool> itemExists,
        out IReadOnlyList<string> missingItems)
    {
        // One missing item removes every kit that uses it; each missing key is reported once.
        var missing = kits.SelectMany(k => k.Items).Where(i => !itemExists(i)).Distinct().ToList();
        missingItems = missing;
        return kits.Where(k => k.Items.All(i => !missing.Contains(i))).ToList();
    }
}
