// Stand-in for BepInEx's configuration entries (ConfigDefinition, ConfigDescription, ConfigEntryBase,
// ConfigEntry<T>), written for the Combat Modes plugin's host here.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>Where a setting lives: [Section] then Key.</summary>
public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public ConfigDefinition(string section, string key)
    {
        if (string.IsNullOrWhiteSpace(section) || section.IndexOfAny(new[] { '[', ']', '\n', '\r' }) >= 0)
            throw new ArgumentException($"Invalid section name '{section}'", nameof(section));
        if (string.IsNullOrWhiteSpace(key) || key.IndexOfAny(new[] { '=', '#', '\n', '\r' }) >= 0)
            throw new ArgumentException($"Invalid key name '{key}'", nameof(key));
        Section = section.Trim();
        Key = key.Trim();
    }

    public string Section { get; }
    public string Key { get; }

    public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description)
    {
        Description = description ?? "";
    }

    public string Description { get; }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue,
        ConfigDescription description)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }

    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ValueText.Write(SettingType, BoxedValue);

    /// <summary>A value that does not parse as the setting's type is dropped for the default, with a warning.</summary>
    public void SetSerializedValue(string value)
    {
        if (ValueText.TryRead(SettingType, value, out var parsed))
        {
            BoxedValue = parsed;
            return;
        }
        // An unparsable value is replaced by the default here, whereas BepInEx logs a warning and
        // leaves the entry's current value as it was.
        ConfigFile.Warn($"Setting [{Definition.Section}] {Definition.Key}: \"{value}\" is not a valid "
            + $"{SettingType.Name}, using the default {ValueText.Write(SettingType, DefaultValue)}");
        BoxedValue = DefaultValue;
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, typeof(T), defaultValue, description)
    {
        _value = defaultValue;
    }

    /// <summary>Raised when Value changes; the file is saved too.</summary>
    public event EventHandler SettingChanged;

    public T Value
    {
        get => _value;
        // Unlike BepInEx, which first clamps the value through the description's acceptable
        // values, this setter stores any value, and the description here has no acceptable values.
        set
        {
            if (Equals(_value, value)) return;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnEntryChanged();
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }
}

/// <summary>Text form of the supported setting types: int, float (invariant culture), bool, string.</summary>
internal static class ValueText
{
    /// <summary>
    /// Only these four types are accepted here, while BepInEx's TomlTypeConverter also reads and
    /// writes enums and other numeric types.
    /// </summary>
    public static bool Supports(Type type) =>
        type == typeof(int) || type == typeof(float) || type == typeof(bool) || type == typeof(string);

    public static string Write(Type type, object value) => value switch
    {
        null => "",
        int i => i.ToString(CultureInfo.InvariantCulture),
        float f => f.ToString(CultureInfo.InvariantCulture),
        bool b => b ? "true" : "false",
        string s => Escape(s),
        _ => throw new NotSupportedException($"Setting type {type.Name} is not supported"),
    };

    public static bool TryRead(Type type, string text, out object value)
    {
        text ??= "";
        value = null;
        if (type == typeof(int) && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            value = i;
        else if (type == typeof(float) && float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
            value = f;
        else if (type == typeof(bool) && bool.TryParse(text.Trim(), out var b))
            value = b;
        else if (type == typeof(string))
            value = Unescape(text);
        return value != null;
    }

    // A value is one line of the file, so line breaks (and the escape character) are escaped.
    private static string Escape(string text) =>
        text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

    private static string Unescape(string text)
    {
        var result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c != '\\' || i + 1 == text.Length)
            {
                result.Append(c);
                continue;
            }
            char next = text[++i];
            result.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', '\\' => '\\', _ => next });
        }
        return result.ToString();
    }
}
