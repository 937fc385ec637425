using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Net;
using UnityEngine;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// Shared launch path for the mod panel and the game's own button. Both call
/// here so validation and error feedback stay in one place.
/// </summary>
internal static class CombatLaunch
{
    /// <summary>
    /// Returns true only when a host or quick-match request was issued; callers close their panel
    /// on true. A missing lobby is logged, while a failed validation shows its message as a notice
    /// instead.
    /// </summary>
    public static bool Launch(GameMode mode, bool quickMatch)
    {
        if (CombatLobby.Instance == null)
        {
            CombatModesPlugin.Log.LogError("CombatLobby missing");
            return false;
        }
        if (!Validate(mode, out var error))
        {
            CombatSession.ShowNotice(error, Time.time);
            return false;
        }
        if (quickMatch) CombatLobby.Instance.StartQuickMatch(mode);
        else CombatLobby.Instance.Host(mode, isPublic: false);
        return true;
    }

    static bool Validate(GameMode mode, out string error)
    {
        // Duel checks only the shared settings; every other mode also checks arena settings
        // against those same settings for the chosen mode.
        if (mode == GameMode.Duel)
            return Host.Preflight.TryValidate(CombatSession.Settings, out _, out error);
        return Host.Preflight.TryValidateArena(
            CombatSession.ArenaSettings, CombatSession.Settings, mode, out _, out error);
    }
}
