/*
 * Reads and writes weapon upgrade state through private game fields. ReadOptions counts how many
 * choices of each kind an item offers, which LoadoutCache passes to the roller. Apply then writes
 * the rolled indices back, and Describe and RefillLocalAmmo walk the non-null items in the
 * player's bag. Melee items carry only a sharpness grade. Items that are neither Melee nor Weapon,
 * or weapons without Attachments, get no options and no changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using BelteTra.CombatModes.Core;
using UnityEngine;

namespace BelteTra.CombatModes.Host;

/// <summary>Les champs privés des armes sont l'état balistique, et le jeu ne les publie pas.</summary>
internal static class WeaponUpgrades
{
    /// <summary>
    /// Accessors to private fields of Attachments and Melee, each bound once by field name. They
    /// expose the lists and arrays that hold every available choice.
    /// </summary>
    private static readonly AccessTools.FieldRef<Attachments, List<Sight>> SightsOf =
        AccessTools.FieldRefAccess<Attachments, List<Sight>>("_sights");
    private static readonly AccessTools.FieldRef<Attachments, List<BarrelAttachment>> BarrelsOf =
        AccessTools.FieldRefAccess<Attachments, List<BarrelAttachment>>("_barrelAttachments");
    private static readonly AccessTools.FieldRef<Attachments, BulletUpgrade[]> BulletsOf =
        AccessTools.FieldRefAccess<Attachments, BulletUpgrade[]>("_bulletUpgrades");
    private static readonly AccessTools.FieldRef<Attachments, QuiverUpgrade[]> QuiversOf =
        AccessTools.FieldRefAccess<Attachments, QuiverUpgrade[]>("_quiverUpgrades");
    private static readonly AccessTools.FieldRef<Attachments, AttachmentInfo> ExtendedMagOf =
        AccessTools.FieldRefAccess<Attachments, AttachmentInfo>("_extendedMagInfo");
    private static readonly AccessTools.FieldRef<Attachments, LaserSight> LaserOf =
        AccessTools.FieldRefAccess<Attachments, LaserSight>("_laserSight");
    private static readonly AccessTools.FieldRef<Melee, SharpnessUpgrade[]> SharpnessOf =
        AccessTools.FieldRefAccess<Melee, SharpnessUpgrade[]>("_sharpnessUpgrades");

    public static WeaponOptions ReadOptions(Item item)
    {
        // Melee items report only how many sharpness grades exist. Every other count stays as in
        // WeaponOptions.None, and a missing array counts as zero.
        if (item is Melee melee)
        {
            // Une arme de mêlée n'a que des grades de tranchant.
            return WeaponOptions.None with
            {
                SharpnessLevels = SharpnessOf(melee)?.Length ?? 0,
            };
        }
        if (item is not Weapon weapon || weapon.Attachments == null)
        {
            return WeaponOptions.None;
        }

        var attachments = weapon.Attachments;
        var laser = LaserOf(attachments);
        // Each count is the size of the matching list or array, or zero when it is missing. The
        // extended magazine is offered only when its info exists, and the laser only when both the
        // component and its Info exist.
        return new WeaponOptions(
            SightsOf(attachments)?.Count ?? 0,
            BarrelsOf(attachments)?.Count ?? 0,
            BulletsOf(attachments)?.Length ?? 0,
            QuiversOf(attachments)?.Length ?? 0,
            ExtendedMagOf(attachments) != null,
            laser != null && laser.Info != null,
            0);
    }

    public static void Apply(Item item, Loadout loadout)
    {
        // Melee gets only its sharpness index. Indices are cast to byte, so a loadout must keep
        // them within 0 to 255.
        if (item is Melee melee)
        {
            // Variable privée `_syncedSharpnessIndex` (décompilé).
            melee._syncedSharpnessIndex.Value = (byte)loadout.Sharpness;
            return;
        }
        if (item is not Weapon weapon || weapon.Attachments == null)
        {
            return;
        }

        var attachments = weapon.Attachments;
        // Each loadout index is written into its synced field. In GiveKit these writes run through
        // ApplyLoadout right after the item's network spawn.
        attachments._syncedSight.Value = (byte)loadout.Sight;
        attachments._syncedBarrelAttachment.Value = (byte)loadout.Barrel;
        attachments._syncedBulletIndex.Value = (byte)loadout.Bullet;
        attachments._syncedQuiverIndex.Value = (byte)loadout.Quiver;
        attachments._syncedExtendedMag.Value = loadout.ExtendedMag;
        attachments._syncedLaserSight.Value = loadout.Laser;
    }

    /// <summary>Remet à plein, en local, le chargeur de chaque arme du joueur.</summary>
    public static void RefillLocalAmmo(Player player)
    {
        foreach (var weapon in Items(player).OfType<Weapon>().Where(w => w.Attachments != null))
        {
            // Ammo is set by reflection on the property named Ammo, to the magazine size given by
            // the weapon's current attachments.
            Traverse.Create(weapon).Property("Ammo").SetValue(weapon.Attachments.AmmoPerMag);
        }
    }

    // --- Composition affichée au panneau détails ---

    public static string Describe(Player player) =>
        string.Join("  ·  ", Items(player).Select(DescribeItem));

    private static string DescribeItem(Item item)
    {
        // Drops the "(Clone)" suffix Unity adds to instantiated copies, so "Rifle(Clone)" becomes
        // "Rifle".
        var name = item.name.Replace("(Clone)", "").Trim();
        var details = new List<string>();

        if (item is Melee melee && melee.SharpnessIndex > 0)
        {
            details.Add(Ui.Lang.Text.Sharpness(melee.SharpnessIndex));
        }

        if (item is Weapon weapon && weapon.Attachments is { } attachments)
        {
            details.AddRange(DescribeAttachments(attachments));
        }

        // An item with no upgrade at all, including one that is not a weapon, is labelled bare
        // rather than listed empty.
        return details.Count == 0
            ? $"{name} ({Ui.Lang.Text.Bare})"
            : $"{name} : {string.Join(", ", details)}";
    }

    private static IEnumerable<string> DescribeAttachments(Attachments attachments)
    {
        // Index 0 means no sight. Any other index looks up that entry in the private list, and an
        // entry without Info is skipped.
        var sight = attachments.Sight != 0 ? SightsOf(attachments)[attachments.Sight].Info : null;
        if (sight != null)
        {
            yield return sight.NameLocalized;
        }

        var barrel = attachments.BarrelAttachment != 0 ? BarrelsOf(attachments)[attachments.BarrelAttachment].Info : null;
        if (barrel != null)
        {
            yield return barrel.NameLocalized;
        }

        if (attachments.LaserSight)
        {
            yield return Ui.Lang.Text.Laser;
        }

        if (attachments.ExtendedMag)
        {
            yield return Ui.Lang.Text.ExtendedMag;
        }

        if (attachments.AmmoType > 0)
        {
            yield return Ui.Lang.Text.AmmoLevel(attachments.AmmoType);
        }

        if (attachments.QuiverIndex > 0)
        {
            yield return Ui.Lang.Text.QuiverLevel(attachments.QuiverIndex);
        }
    }

    /// <summary>Le sac peut contenir des cases nulles.</summary>
    private static IEnumerable<Item> Items(Player player)
        => player.Inventory._items.Values.Where(item => item != null);
}
