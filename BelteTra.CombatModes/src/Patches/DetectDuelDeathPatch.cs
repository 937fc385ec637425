/*
 * After PlayerDying.ServerDie, reads the dying player from the private "_player" field and
 * forwards it to whichever host this machine runs. The duel host takes precedence and returns
 * early; the arena host is told only when no duel is hosted. Nothing happens when neither is
 * hosted or the matching host instance is null.
 */
using HarmonyLib;
using BelteTra.CombatModes.Arena;
using BelteTra.CombatModes.Host;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>Tells the hosting duel or arena when a player dies.</summary>
    [HarmonyPatch(typeof(PlayerDying), "ServerDie")]
    internal static class DetectDuelDeathPatch
    {
        private static readonly AccessTools.FieldRef<PlayerDying, Player> PlayerOf =
            AccessTools.FieldRefAccess<PlayerDying, Player>("_player");

        private static void Postfix(PlayerDying __instance)
        {
            Player player = PlayerOf(__instance);
            if (CombatSession.IsHostingDuel)
            {
                DuelHost.Instance?.OnPlayerDied(player);
                return;
            }

            if (CombatSession.IsHostingArena)
            {
                ArenaHost.Instance?.OnPlayerDied(player);
            }
        }
    }
}
