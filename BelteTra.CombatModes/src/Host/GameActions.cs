using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using BelteTra.CombatModes.Core;
using UnityEngine;

namespace BelteTra.CombatModes.Host;

/// Points d'entrée vers les coutures repérées dans le jeu décompilé, un par action.
///
/// Coutures retenues :
/// - état d'un joueur : `Player.Vitals` (`ServerResetVitals`, `Heal`) et `Player.Dying.DeadPlayer`
/// - armes dans le sac : `Inventory._items` + `SetSyncedHolder` + `ServerManager.Spawn`
/// - balistique : `Weapon`/`Attachments._syncedX`. Les noms `_syncedX` viennent du décompilé.
internal static class GameActions
{
    /// Point d'où sonder le sol, et profondeur de la sonde.
    private const float GroundProbeHeight = 100f;
    /// <summary>
    /// The ray starts 100 units above the point and reaches 300 units, so it finds ground from 100
    /// above down to 200 below the point.
    /// </summary>
    private const float GroundProbeDistance = 300f;

    /// Vie rendue par un soin complet.
    private const int MaxHealth = 100;

    /// Motif de destruction passé au corps laissé par la mort précédente.
    private const byte CorpseDestroyReason = 7;

    // --- Le jeu reste la source de vérité : on lui demande s'il connaît l'arme ---

    /// <summary>Demander à `GameInfo` plutôt que de lire <c>Data/Items/</c> : on utiliserait alors un deuxième
    /// moteur de résolution des noms, susceptible de diverger, et l'arme serait alors introuvable quand
    /// on la délivre.</summary>
    public static bool ItemExists(string name)
        => GameInfo.GetSpawnable(name) != null;

    /// <summary>Tous les indices d'îles que le jeu tient pour principales.</summary>
    public static int[] MainIslands()
        => Enumerable.Range(0, IslandManager.TotalIslands).Where(IsMainIsland).ToArray();

    /// L'index est borné à un octet avant d'interroger le jeu.
    public static bool IsMainIsland(int index)
        => index is >= 0 and <= byte.MaxValue && IslandManager.IsMainIsland((byte)index);

    // --- État du joueur ---

    /// Détruit le corps laissé par la mort précédente puis remet le joueur en état de départ.
    public static void Revive(Player p)
    {
        // The body left by the previous death is destroyed first, so no corpse stays next to the
        // revived player.
        var dead = p.Dying.DeadPlayer;
        if (dead != null)
        {
            dead.DestroyItem(CorpseDestroyReason);
        }

        // `Vitals.ServerResetVitals` remet les constantes vitales au départ. Le respawn est le départ.
        p.Vitals.ServerResetVitals();
    }

    /// Soigne le joueur jusqu'à la vie maximale.
    public static void HealToFull(Player p) => p.Vitals.Heal(MaxHealth);

    // --- Armes ---

    /// Vide le sac du joueur et détruit l'objet qu'il tient en main.
    public static void ClearInventory(Player p)
    {
        // The keys are copied with ToList before the loop, because writing into a dictionary while
        // enumerating its live key collection throws.
        var items = p.Inventory._items;
        // La clé est le slot du sac.
        foreach (byte slot in items.Keys.ToList())
        {
            var item = items[slot];
            if (item != null)
            {
                item.DestroyItem();
            }
            // The slot is kept with a null value rather than removed, so readers of the bag must
            // skip null entries.
            items[slot] = null;
        }

        // L'objet tenu en main n'est pas dans le sac.
        var held = p.Holding.HeldItem;
        if (held != null)
        {
            held.DestroyItem();
        }
    }

    /// <summary>
    /// Null entries and items already being destroyed are skipped, so calling this twice on the
    /// same list destroys nothing twice.
    /// </summary>
    public static void Destroy(IEnumerable<Item> items)
    {
        foreach (var item in items.Where(i => i != null && !i.IsDestroying))
        {
            item.DestroyItem();
        }
    }

    /// <summary>Fait apparaître chaque objet du kit dans le sac du joueur. Les noms non résolus sont
    /// renvoyés, pour le log côté appelant.</summary>
    public static (IReadOnlyList<Item> Items, IReadOnlyList<string> Unknown) GiveKit(
        Player p, Kit kit, Action<string, Item> afterSpawn)
    {
        var gave = new List<Item>();
        var unknown = new List<string>();
        // Les slots partent à 0 et suivent l'ordre du kit.
        byte slot = 0;
        foreach (string name in kit.Items)
        {
            var source = GameInfo.GetSpawnable(name);
            if (source == null)
            {
                unknown.Add(name);
                continue;
            }

            // SetSyncedHolder rattache l'objet au joueur avant le spawn réseau.
            var item = Object.Instantiate(
                source,
                p.CamObject.position + p.CamObject.forward,
                Quaternion.identity);
            // The holder is set before ServerManager.Spawn, so the object is spawned already
            // attached to the player.
            item.SetSyncedHolder(p, false);

            InstanceFinder.ServerManager.Spawn(item.gameObject);
            p.Inventory._items[slot] = item;
            gave.Add(item);
            // A byte counter wraps to 0 after 255, so a kit with more than 256 resolved items
            // would overwrite slot 0.
            slot++;

            // Un échec sur les accessoires laisse l'arme brute sans défaire la distribution.
            try
            {
                // The attachment callback runs after the item is in the bag and in the returned
                // list, so a throw here leaves the item given and tracked.
                afterSpawn(name, item);
            }
            catch (Exception err)
            {
                CombatModesPlugin.Log.LogError($"Attachments for {name} not applied, bare weapon : {err}");
            }
        }

        return (gave, unknown);
    }

    // --- Emplacement ---

    /// <summary>Téléporte le joueur au point de spawn, orienté selon son lacet.</summary>
    public static void Place(Player p, SpawnPoint spawn)
        => Server.Instance.TeleportPlayer(p, ToUnity(spawn.Position), spawn.Yaw);

    /// <summary>Vrai quand l'île demandée est chargée ; sinon demande au jeu d'y aller, si ce n'est pas
    /// déjà l'île courante, et renvoie faux.</summary>
    public static bool EnsureIsland(int index)
    {
        // While an island is loading or players are being teleported, nothing is asked of the game
        // and the caller is expected to try again.
        if (IslandManager.IsLoading || OnlineIslandManager.TeleportPlayers)
        {
            return false;
        }

        var current = Island.CurIsland;
        // Ready only when the online manager names this island and the loaded scene matches it;
        // the scene build index is the island index plus one, so island 0 is scene 1.
        if (OnlineIslandManager.CurIsland == index && current != null
            && current.gameObject.scene.buildIndex == index + 1)
        {
            return true;
        }
        // A move is requested only when the target differs, so calling this again during a load
        // does not send a second teleport.
        if (OnlineIslandManager.CurIsland != index)
        {
            // The index is cast to a byte, so a caller must pass a value from 0 to 255, as
            // IsMainIsland checks.
            OnlineIslandManager.TpToSpecificIsland((byte)index);
        }
        return false;
    }

    /// Journal : la chaîne de chargement se voit dessus.
    public static string IslandStatus()
    {
        var current = Island.CurIsland;
        var scene = current != null ? current.gameObject.scene.buildIndex.ToString() : "aucune";
        return $"loading={IslandManager.IsLoading}, teleport={OnlineIslandManager.TeleportPlayers}, "
               + $"current island={OnlineIslandManager.CurIsland}, scene={scene}";
    }

    // --- Géométrie ---

    /// Le centre vient de la carte (`Island.IslandPos`).
    public static Vector3 ArenaCenter() => Island.IslandPos;

    /// <summary>La surface sous un point par lancer d'un rayon vers le bas ; le point lui-même si rien
    /// n'est touché.</summary>
    public static Vector3 Ground(Vector3 around)
        => TryGround(around, out var ground) ? ground : around;

    public static bool TryGround(Vector3 around, out Vector3 ground)
    {
        if (Physics.Raycast(
            around + Vector3.up * GroundProbeHeight,
            Vector3.down,
            out var hit,
            GroundProbeDistance))
        {
            // The result is lifted one unit above the hit surface; a hit at y = 4 gives y = 5.
            ground = hit.point + Vector3.up;
            return true;
        }
        ground = around;
        return false;
    }

    public static Vector3 ToUnity(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);

    public static System.Numerics.Vector3 ToNumerics(Vector3 v) => new(v.x, v.y, v.z);
}
