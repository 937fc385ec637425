using BelteTra.CombatModes.Core;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace BelteTra.CombatModes.Ui;

/// <summary>
/// Picks the UI language from the game's own locale, falling back to English.
/// </summary>
internal static class Lang
{
    public static UiText Text
    {
        get
        {
            try
            {
                // No selected locale passes a null code on to the language lookup.
                var code = LocalizationSettings.SelectedLocale != null
                    ? LocalizationSettings.SelectedLocale.Identifier.Code
                    : null;
                return UiText.For(UiText.LanguageFromLocale(code));
            }
            catch (System.Exception) { return UiText.English; }
        }
    }
}
