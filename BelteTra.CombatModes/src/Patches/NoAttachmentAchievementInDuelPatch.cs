using HarmonyLib;

namespace BelteTra.CombatModes.Patches
{
    /// <summary>No attachment achievement is checked inside a combat lobby.</summary>
    [HarmonyPatch(typeof(AchievementManager), "CheckAttachmentsAchievement")]
    internal static class NoAttachmentAchievementInDuelPatch
    {
        /// <summary>
        /// The achievement check is skipped for the whole combat lobby, not only during a fight.
        /// </summary>
        private static bool Prefix() => !CombatSession.IsDuelLobby;
    }
}
