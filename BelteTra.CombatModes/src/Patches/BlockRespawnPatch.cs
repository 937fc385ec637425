using HarmonyLib;
using BelteTra.CombatModes.Core;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The game's respawn must not bring a player back during a fight.</summary>
    [HarmonyPatch(typeof(Server), "RpcLogic___RespawnPlayer___2210451296")]
    internal static class BlockGameRespawnPatch
    {
        /// <summary>
        /// Returning false skips the game's RPC, so no respawn happens while the rule blocks it in
        /// a combat lobby.
        /// </summary>
        private static bool Prefix() => !CombatUiRules.BlocksGameRespawn(CombatSession.IsDuelLobby);
    }

    /// <summary>Neither must the game's own resurrection.</summary>
    [HarmonyPatch(typeof(Server), "RpcLogic___ResurrectPlayer___2247010027")]
    internal static class BlockCorpseResurrectionPatch
    {
        private static bool Prefix() => !CombatUiRules.BlocksGameRespawn(CombatSession.IsDuelLobby);
    }

    /// <summary>Nor the give-up click on the death screen.</summary>
    [HarmonyPatch(typeof(PlayerDying), "MouseClick")]
    internal static class BlockGiveUpClickPatch
    {
        /// <summary>
        /// The death screen click is tied to being in combat rather than to the lobby, unlike the
        /// two server-side patches above.
        /// </summary>
        private static bool Prefix() => !CombatUiRules.BlocksGameRespawn(Ui.CombatUiState.InCombat);
    }
}
