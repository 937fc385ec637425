/*
 * Runs arena players on the host. Respawn revives a player, moves them to a spawn picked by the
 * current ArenaSpawns, re-equips the kit and books a heal, which Update performs once its clock
 * passes the due time. Handed-out items are tracked per SteamID, so Equip, Strip and ResetForGame
 * destroy exactly those. With random upgrades on, each spawned item goes through the LoadoutCache,
 * so one weapon name keeps one roll until the cache is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using BelteTra.CombatModes.Host;

namespace BelteTra.CombatModes.Arena;

/// <summary>L'exécutant de l'arène, hôte seul : objets distribués, accessoires aléatoires et soin
/// différé après chaque réapparition.</summary>
internal sealed class ArenaExecutor
{
    /// <summary>Délai entre la réapparition et le soin complet.</summary>
    private const float HealDelay = 0.5f;

    private readonly bool _randomUpgrades;
    /// <summary>
    /// Items given by the last Equip, per SteamID. Strip and ResetForGame destroy only the items
    /// listed here.
    /// </summary>
    private readonly Dictionary<ulong, List<Item>> _items = new();
    /// <summary>
    /// Holds one pending heal time per player, and a new respawn overwrites it. For example, a
    /// respawn at 10 gives a heal at 10.5.
    /// </summary>
    private readonly Dictionary<ulong, float> _healAt = new();
    private readonly LoadoutCache _loadouts = new();

    private ArenaSpawns _spawns = ArenaSpawns.Empty;

    public ArenaExecutor(bool randomUpgrades) => _randomUpgrades = randomUpgrades;

    public void UseSpawns(ArenaSpawns spawns) => _spawns = spawns;

    public void ResetForGame()
    {
        foreach (var items in _items.Values)
        {
            GameActions.Destroy(items);
        }
        _items.Clear();
        _healAt.Clear();
        _loadouts.Clear();
    }

    /// <summary>Oublie les tirages d'accessoires, qui seront refaits à la prochaine distribution.</summary>
    public void ClearLoadouts() => _loadouts.Clear();

    public void Respawn(Player player, Kit kit, float now)
    {
        GameActions.Revive(player);
        GameActions.Place(player, _spawns.PickFor(player, now));
        Equip(player, kit);
        _healAt[player.SteamID] = now + HealDelay;
    }

    /// <summary>Remplace l'équipement du joueur par le kit.</summary>
    public void Equip(Player player, Kit kit)
    {
        // The previous kit is destroyed first from the tracked list, then the bag and the held
        // item are cleared, so nothing from before remains.
        Strip(player.SteamID);
        GameActions.ClearInventory(player);

        var (items, unknown) = GameActions.GiveKit(player, kit, ApplyLoadout);
        _items[player.SteamID] = items.ToList();
        foreach (var item in unknown)
        {
            CombatModesPlugin.Log.LogWarning($"Item not found when giving : {item}");
        }
    }

    public void Strip(ulong id)
    {
        if (!_items.TryGetValue(id, out var items))
        {
            return;
        }
        GameActions.Destroy(items);
        _items.Remove(id);
    }

    public void Update(float now)
    {
        // The due ids are copied to a list first because entries are removed inside the loop. A
        // player no longer listed just loses the pending heal.
        foreach (var id in _healAt.Where(p => now >= p.Value).Select(p => p.Key).ToList())
        {
            _healAt.Remove(id);
            var player = PlayerManager.Players.FirstOrDefault(p => p != null && p.SteamID == id);
            if (player != null)
            {
                GameActions.HealToFull(player);
            }
        }
    }

    private void ApplyLoadout(string itemName, Item item)
    {
        if (_randomUpgrades)
        {
            _loadouts.Apply(itemName, item);
        }
    }
}
