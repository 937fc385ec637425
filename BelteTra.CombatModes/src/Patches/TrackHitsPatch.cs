/*
 * Before the server's hit RPC runs, an arena host passes the RPC's first and sixth Player
 * arguments to HitTracker.Record together with the current time.
 */
using HarmonyLib;
using BelteTra.CombatModes.Arena;
using UnityEngine;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>The arena host records who hit whom.</summary>
    [HarmonyPatch(typeof(Server), "RpcLogic___HitPlayer___2449261505")]
    internal static class TrackHitsPatch
    {
        private static void Prefix(Player __0, Player __5)
        {
            if (CombatSession.IsHostingArena)
            {
                HitTracker.Record(__0, __5, Time.time);
            }
        }
    }
}
