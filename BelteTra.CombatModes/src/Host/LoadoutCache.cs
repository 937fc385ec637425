using System.Collections.Generic;
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Host;

/// <summary>Un tirage d'accessoires par arme, conservé jusqu'à <see cref="Clear"/> et réappliqué à
/// chaque nouvel exemplaire de la même arme.</summary>
internal sealed class LoadoutCache
{
    private readonly Dictionary<string, Loadout> _loadouts = new();
    private readonly SystemRandomSource _random = new(new Random());

    public void Clear() => _loadouts.Clear();

    public void Apply(string itemName, Item item)
    {
        // Only the first item with a given name rolls attachments; later copies reuse the same
        // loadout until Clear, so every respawn gets the same build.
        if (!_loadouts.TryGetValue(itemName, out var loadout))
        {
            // The roll works on the option counts read from this first item, so every copy is
            // assumed to offer the same attachments.
            loadout = UpgradeRoller.Roll(WeaponUpgrades.ReadOptions(item), _random);
            _loadouts[itemName] = loadout;
            CombatModesPlugin.Log.LogInfo($"Attachments {itemName} : {loadout}");
        }

        WeaponUpgrades.Apply(item, loadout);
    }
}
