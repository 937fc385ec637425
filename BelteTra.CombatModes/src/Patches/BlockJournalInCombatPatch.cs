using HarmonyLib;
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The journal must not open during a fight.</summary>
    [HarmonyPatch(typeof(PlayerThinking), nameof(PlayerThinking.ThinkingInput))]
    internal static class BlockJournalInCombatPatch
    {
        /// <summary>
        /// Skipping the input handler stops the journal from opening in combat.
        /// </summary>
        private static bool Prefix() => !CombatUiRules.BlocksJournal(Ui.CombatUiState.InCombat);
    }
}
