// Stand-in for Unity Localization's selected locale (UnityEngine.Localization.Settings and
// UnityEngine.Localization: LocalizationSettings, Locale, LocaleIdentifier), written for the
// Combat Modes plugin's host here. The default locale is "en"; the host may select another.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;

        public string Code { get; }
    }

    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code) => new() { Identifier = new LocaleIdentifier(code), name = code };
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; } = Locale.CreateLocale("en");
    }
}
