using System;
using System.Runtime.CompilerServices;
using BelteTra.CombatModes.Arena;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Host;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// Debug tools: position logging, plus key-driven solo test actions while
/// DebugSolo is on.
/// </summary>
internal sealed class DebugTools : MonoBehaviour
{
    /// <summary>
    /// Key that logs the position, parsed from config, default F9.
    /// F10 kills the solo duel opponent / the arena bot, F11 adds an arena bot.
    /// </summary>
    Key _positionKey = Key.F9;

    void Awake()
    {
        // Case-insensitive parse, so "f9" and "F9" both work; any unknown name leaves F9 in place
        // and logs a warning.
        if (Enum.TryParse<Key>(CombatSession.DebugPositionKey, ignoreCase: true, out var key))
        {
            _positionKey = key;
            return;
        }
        CombatModesPlugin.Log.LogWarning(FormattableString.Invariant(
            $"DebugPositionKey '{CombatSession.DebugPositionKey}' unknown, using F9"));
    }

    void Update()
    {
        var keyboard = Keyboard.current;
        // No keyboard device (for example pad-only input) means no debug keys at all this frame.
        if (keyboard == null) return;
        // Position logging works outside DebugSolo too; it only needs a local player.
        if (keyboard[_positionKey].wasPressedThisFrame && Player.LocalPlayer != null)
        {
            var p = Player.LocalPlayer.Transform.position;
            // Invariant formatting keeps the decimal point a dot in every culture, so the
            // comma-separated triple stays parseable.
            var text = FormattableString.Invariant($"{p.x:F1},{p.y:F1},{p.z:F1}");
            CombatModesPlugin.Log.LogInfo("Position: " + text);
            CombatSession.ShowNotice(Lang.Text.Position(text), Time.time);
        }
        // Everything below acts on match state and is limited to solo testing.
        if (!CombatSession.Settings.DebugSolo) return;
        if (keyboard.f10Key.wasPressedThisFrame)
        {
            // Solo test helpers both take F10: the duel's fake second competitor
            // and the arena's bot. Only one of the two is around at a time.
            if (CombatSession.IsHostingArena) ArenaHost.Instance?.KillBot();
            else DuelHost.Instance?.SimulateGuestDeath();
        }
        // Bots exist only in the arena, so F11 does nothing while hosting a duel.
        if (keyboard.f11Key.wasPressedThisFrame && CombatSession.IsHostingArena)
            ArenaHost.Instance?.AddBot();
    }
}
