/*
 * Decides whether PlayerVitals.TakeDamage runs: the Harmony prefix returning false skips the
 * game's damage. An arena host asks ArenaHost about the player read from the private "_player"
 * field, and lets damage through when no ArenaHost instance exists; every other machine follows
 * CombatSession.BlocksDamage.
 */
using HarmonyLib;
using BelteTra.CombatModes.Arena;
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>Outside a fight — waiting room, countdown, result — nobody must get hurt.</summary>
    [HarmonyPatch(typeof(PlayerVitals), "TakeDamage")]
    internal static class BlockDamageOutsideFightPatch
    {
        private static readonly AccessTools.FieldRef<PlayerVitals, Player> PlayerOf =
            AccessTools.FieldRefAccess<PlayerVitals, Player>("_player");

        private static bool Prefix(PlayerVitals __instance)
        {
            if (CombatSession.IsHostingArena)
            {
                return ArenaHost.Instance == null || ArenaHost.Instance.AllowsDamage(PlayerOf(__instance));
            }
            return !CombatSession.BlocksDamage;
        }
    }
}
