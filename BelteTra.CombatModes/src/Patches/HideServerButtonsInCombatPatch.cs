/*
 * After the pause menu opens during combat, deactivates every entry of PauseManager's private
 * "_serverButtons" list, reaching the singleton through its static "_instance" field. Outside
 * combat it does nothing, leaving the buttons as the game set them. A null instance, list or entry
 * is skipped.
 */
using System.Collections.Generic;
using HarmonyLib;
using BelteTra.CombatModes.Core;
using UnityEngine;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The pause menu's server buttons must not show during a fight.</summary>
    [HarmonyPatch(typeof(PauseManager), nameof(PauseManager.OnPause))]
    internal static class HideServerButtonsInCombatPatch
    {
        private static void Postfix()
        {
            if (!CombatUiRules.HidesServerButtons(Ui.CombatUiState.InCombat)) return;

            PauseManager instance = Traverse.Create<PauseManager>().Field("_instance").GetValue<PauseManager>();
            if (instance == null) return;

            List<GameObject> buttons = Traverse.Create(instance).Field("_serverButtons").GetValue<List<GameObject>>();
            if (buttons == null) return;
            foreach (GameObject buttonObject in buttons)
            {
                if (buttonObject != null) buttonObject.SetActive(false);
            }
        }
    }
}
