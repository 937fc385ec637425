namespace BelteTra.CombatModes.Arena;

using UnityEngine;

/// Remembers who last hit whom, set from the Player.ApplyHit patch and read when the host
/// detects a death, so the kill is credited to the right player. The game's own
/// hit event fires on both ends and without the attacker, so damage is read here.
internal static class HitTracker
{
    private static readonly Dictionary<ulong, Hit> LastHits = new();

    /// One recorded hit: who dealt it, with what, and when.
    public sealed class Hit(ulong attacker, string weapon, float at)
    {
        public ulong Attacker { get; } = attacker;
        public string Weapon { get; } = weapon;
        public float At { get; } = at;
    }

    /// Run on the host only, from the ApplyHit patch.
    public static void Record(Player victim, Player attacker, float now)
    {
        // Self-hits are ignored, so damaging oneself never counts as a hit.
        if (victim == null || attacker == null || victim == attacker) return;
        // every hit counts toward the rules, even one that may not deal damage
        ArenaHost.Instance?.OnHitDealt(attacker.SteamID);
        // Hits while damage is off still reach the rules above but never earn kill credit.
        if (ArenaHost.Instance == null || !ArenaHost.Instance.AllowsDamage(victim)) return;
        var item = attacker.Holding.HeldItem;
        var weapon = item != null ? Core.ItemNames.KeyOf(item.name) : "";
        LastHits[victim.SteamID] = new Hit(attacker.SteamID, weapon, now);
    }

    /// The credit for this death, only if the last hit is recent enough.
    public static Hit? TakeCredit(ulong victim, float now)
    {
        if (!LastHits.TryGetValue(victim, out var hit)) return null;
        // The entry is removed whether or not it is used, so a stale hit cannot credit a later
        // death.
        LastHits.Remove(victim);
        // Only a hit within 10 s of the death counts; e.g. hit at 100, death at 111 is recorded as
        // a plain death.
        return now - hit.At <= Core.Arena.ArenaSettings.KillCreditSeconds ? hit : null;
    }

    public static void Clear() => LastHits.Clear();
}
