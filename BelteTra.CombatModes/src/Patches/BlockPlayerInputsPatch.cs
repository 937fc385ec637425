using HarmonyLib;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Ui;
using BelteTra.CombatModes.Ui.Native;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The local player's inputs are blocked while one of our screens asks for it.</summary>
    [HarmonyPatch(typeof(Player), "BlockInputs", MethodType.Getter)]
    internal static class BlockInputsOnCombatScreensPatch
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            // The game's own block is never lifted, and only the local player is affected.
            if (__result || __instance != Player.LocalPlayer) return;
            __result = CombatUiRules.BlocksInputs(CombatUiState.Screen);
        }
    }

    /// <summary>Escape goes to our combat menu first; the game's pause only runs when it does not handle it.</summary>
    [HarmonyPatch(typeof(PauseManager), "PauseInput")]
    internal static class EscapeBacksOutOfCombatMenuPatch
    {
        /// <summary>
        /// Returning false skips the game's pause input whenever the combat menu has consumed
        /// Escape.
        /// </summary>
        private static bool Prefix() => CombatMenuScreen.Instance == null || !CombatMenuScreen.Instance.HandleEscape();
    }
}
