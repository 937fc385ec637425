// Stand-in for the host game's items (Item, Weapon, Melee, Attachments and their option types),
// written for the Combat Modes plugin's host here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A value the game keeps in sync over the network; here simply held. A struct, so a copied
/// item keeps its own values.</summary>
public struct SyncedValue<T>
{
    public T Value { get; set; }
}

public class Item : MonoBehaviour
{
    private Player _holder;

    public bool IsDestroying { get; private set; }

    /// <summary>Gives the item to a player; with <paramref name="equip"/> he also takes it in hand.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSyncedHolder(Player holder, bool equip)
    {
        _holder = holder;
        if (holder != null)
        {
            transform.SetParent(holder.transform, true);
            if (equip) holder.Holding.Hold(this);
            GameLog.Print($"item given: {name} to {holder.SteamName}");
        }
        AchievementManager.CheckAttachmentsAchievement(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyItem(byte reason = 0)
    {
        if (IsDestroying) return;
        IsDestroying = true;
        if (_holder != null && _holder.Inventory != null)
        {
            var items = _holder.Inventory._items;
            foreach (byte slot in new List<byte>(items.Keys))
                if (items[slot] == this) items[slot] = null;
        }
        GameLog.Print($"item destroyed: {name} (reason {reason})");
        Destroy(gameObject);
    }
}

public class Weapon : Item
{
    public Attachments Attachments;

    /// <summary>Rounds in the magazine; only the weapon's own reload code writes it.</summary>
    public int Ammo { get; private set; }

    internal void Reload() => Ammo = Attachments != null ? Attachments.AmmoPerMag : 1;
}

public class Melee : Item
{
    private SharpnessUpgrade[] _sharpnessUpgrades;

    public SyncedValue<byte> _syncedSharpnessIndex;

    public int SharpnessIndex => _syncedSharpnessIndex.Value;

    internal void Setup(SharpnessUpgrade[] levels) => _sharpnessUpgrades = levels;
}

/// <summary>A weapon's attachment options and the chosen ones (index 0 of sights and barrels is none).</summary>
public class Attachments : MonoBehaviour
{
    private List<Sight> _sights = new();
    private List<BarrelAttachment> _barrelAttachments = new();
    private BulletUpgrade[] _bulletUpgrades = new BulletUpgrade[0];
    private QuiverUpgrade[] _quiverUpgrades = new QuiverUpgrade[0];
    private AttachmentInfo _extendedMagInfo;
    private LaserSight _laserSight;
    private int _magSize;
    private int _extendedMagSize;

    public SyncedValue<byte> _syncedSight;
    public SyncedValue<byte> _syncedBarrelAttachment;
    public SyncedValue<byte> _syncedBulletIndex;
    public SyncedValue<byte> _syncedQuiverIndex;
    public SyncedValue<bool> _syncedExtendedMag;
    public SyncedValue<bool> _syncedLaserSight;

    public int Sight => _syncedSight.Value;
    public int BarrelAttachment => _syncedBarrelAttachment.Value;
    public int AmmoType => _syncedBulletIndex.Value;
    public int QuiverIndex => _syncedQuiverIndex.Value;
    public bool ExtendedMag => _syncedExtendedMag.Value && _extendedMagInfo != null;
    public bool LaserSight => _syncedLaserSight.Value && _laserSight != null;
    public int AmmoPerMag => ExtendedMag ? _extendedMagSize : _magSize;

    internal void Setup(string[] sights, string[] barrels, int bulletLevels, int quiverLevels,
        int magSize, int extendedMagSize, bool laser)
    {
        _sights = new List<Sight> { new Sight(null) };
        foreach (string s in sights) _sights.Add(new Sight(new AttachmentInfo(s)));
        _barrelAttachments = new List<BarrelAttachment> { new BarrelAttachment(null) };
        foreach (string b in barrels) _barrelAttachments.Add(new BarrelAttachment(new AttachmentInfo(b)));
        _bulletUpgrades = new BulletUpgrade[bulletLevels];
        for (int i = 0; i < bulletLevels; i++) _bulletUpgrades[i] = new BulletUpgrade();
        _quiverUpgrades = new QuiverUpgrade[quiverLevels];
        for (int i = 0; i < quiverLevels; i++) _quiverUpgrades[i] = new QuiverUpgrade();
        _magSize = magSize;
        _extendedMagSize = extendedMagSize;
        _extendedMagInfo = extendedMagSize > magSize ? new AttachmentInfo("Extended Magazine") : null;
        _laserSight = laser ? new LaserSight(new AttachmentInfo("Laser Sight")) : null;
    }
}

public class AttachmentInfo
{
    public AttachmentInfo(string name) => NameLocalized = name;

    public string NameLocalized { get; }
}

public class Sight
{
    public Sight(AttachmentInfo info) => Info = info;

    public AttachmentInfo Info;
}

public class BarrelAttachment
{
    public BarrelAttachment(AttachmentInfo info) => Info = info;

    public AttachmentInfo Info;
}

public class LaserSight
{
    public LaserSight(AttachmentInfo info) => Info = info;

    public AttachmentInfo Info;
}

public class BulletUpgrade
{
}

public class QuiverUpgrade
{
}

public class SharpnessUpgrade
{
}

public static class AchievementManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CheckAttachmentsAchievement(Item item)
    {
        GameLog.Print($"attachment achievement checked ({(item != null ? item.name : "none")})");
    }
}
