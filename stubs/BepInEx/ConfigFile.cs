// Stand-in for BepInEx's ConfigFile (a plugin's .cfg: [Section], "Key = value", "## description"),
// written for the Combat Modes plugin's host here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private static readonly ManualLogSource Log = new("BepInEx");

    private readonly BepInPlugin _owner;
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
    // Values read from the file for keys not bound (yet); they are kept and written back.
    private readonly Dictionary<ConfigDefinition, string> _orphans = new();
    // Set while values come from the file, which is written once afterwards (if at all).
    private bool _reading;

    /// <summary>Reads the file if it exists, otherwise writes an empty one when saveOnInit.</summary>
    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        if (string.IsNullOrEmpty(configPath)) throw new ArgumentException("A config path is needed", nameof(configPath));
        ConfigFilePath = Path.GetFullPath(configPath);
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    /// <summary>
    /// The entry for [section] key, made with the default value unless the file gave one. Binding the
    /// same key again returns the same entry.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        if (!ValueText.Supports(typeof(T))) throw new ArgumentException($"Setting type {typeof(T).Name} is not supported");
        var definition = new ConfigDefinition(section, key);
        if (_entries.TryGetValue(definition, out var existing))
        {
            return existing as ConfigEntry<T>
                ?? throw new InvalidOperationException($"{definition} is already bound as {existing.SettingType.Name}");
        }

        var entry = new ConfigEntry<T>(this, definition, defaultValue, new ConfigDescription(description));
        _entries.Add(definition, entry);
        if (_orphans.Remove(definition, out var text)) Read(entry, text);
        Save();
        return entry;
    }

    /// <summary>Reads the file again: bound entries take its values, other keys are kept for later binds.</summary>
    public void Reload()
    {
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }
            int equals = line.IndexOf('=');
            if (equals <= 0 || section.Length == 0) continue;

            string key = line[..equals].Trim();
            string value = line[(equals + 1)..].Trim();
            ConfigDefinition definition;
            try
            {
                definition = new ConfigDefinition(section, key);
            }
            catch (ArgumentException)
            {
                continue;
            }
            if (_entries.TryGetValue(definition, out var entry)) Read(entry, value);
            else _orphans[definition] = value;
        }
    }

    /// <summary>Writes every bound key (description, type, default, value) and every kept unbound key, by section.</summary>
    public void Save()
    {
        var text = new StringBuilder();
        if (_owner != null)
        {
            text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
            text.AppendLine($"## Plugin GUID: {_owner.GUID}");
            text.AppendLine();
        }

        var lines = _entries.Values.Select(e => (e.Definition, Entry: e, Value: e.GetSerializedValue()))
            .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, o.Value)));
        foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            text.AppendLine($"[{section.Key}]");
            text.AppendLine();
            foreach (var (definition, entry, value) in section.OrderBy(l => l.Definition.Key, StringComparer.Ordinal))
            {
                if (entry != null)
                {
                    foreach (string descriptionLine in entry.Description.Description.Split('\n'))
                        text.AppendLine("## " + descriptionLine.TrimEnd('\r'));
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ValueText.Write(entry.SettingType, entry.DefaultValue));
                }
                text.AppendLine($"{definition.Key} = {value}");
                text.AppendLine();
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnEntryChanged()
    {
        if (!_reading) Save();
    }

    private void Read(ConfigEntryBase entry, string text)
    {
        _reading = true;
        try
        {
            entry.SetSerializedValue(text);
        }
        finally
        {
            _reading = false;
        }
    }

    internal void Warn(string message) => Log.LogWarning(message + $" ({Path.GetFileName(ConfigFilePath)})");
}
