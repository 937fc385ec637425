/*
 * Each time the death screen opens, hides four hint and give-up objects, read by reflection, while
 * the game's respawn is blocked in combat, and shows them again on a later opening outside combat.
 * Closing the screen changes nothing.
 */
using System.Collections.Generic;
using HarmonyLib;
using BelteTra.CombatModes.Core;
using UnityEngine;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The death screen's respawn hints and give-up controls mean nothing in a fight.</summary>
    [HarmonyPatch(typeof(DeathUI), nameof(DeathUI.ToggleDeathUI))]
    internal static class HideRespawnHintsPatch
    {
        private static readonly string[] HintFields =
            { "_friendsHelpText", "_giveUpMask", "_giveUpEvent", "_giveUpHolderEvent" };

        /// <summary>
        /// Remembers only objects this patch deactivated, so an object the game had hidden itself
        /// is never turned back on.
        /// </summary>
        private static readonly HashSet<GameObject> Hidden = new HashSet<GameObject>();

        private static void Postfix(DeathUI __instance, bool to)
        {
            if (!to) return;

            bool blocked = CombatUiRules.BlocksGameRespawn(Ui.CombatUiState.InCombat);
            foreach (string field in HintFields)
            {
                object value = Traverse.Create(__instance).Field(field).GetValue();
                // A field may hold a component or a GameObject; anything else, or a missing field,
                // gives null and is skipped.
                GameObject target = value is Component component ? component.gameObject : value as GameObject;
                if (target == null) continue;

                if (blocked && target.activeSelf)
                {
                    target.SetActive(false);
                    Hidden.Add(target);
                }
                else if (!blocked && Hidden.Remove(target))
                {
                    // Reached only when the object was in the set, which the Remove call also
                    // clears.
                    target.SetActive(true);
                }
            }
        }
    }
}
