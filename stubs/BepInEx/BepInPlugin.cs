// Stand-in for BepInEx's BepInPlugin attribute and BaseUnityPlugin, written for the Combat Modes
// plugin's host here.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

/// <summary>Names a plugin class: its GUID, display name and version.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var parsed) ? parsed : null;
    }

    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }
}

/// <summary>A plugin's component: its Logger and Config are made from its own BepInPlugin attribute.</summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType().FullName} has no BepInPlugin attribute");
        Logger = new ManualLogSource(metadata.Name);
        string path = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", metadata.GUID + ".cfg");
        Config = new ConfigFile(path, false, metadata);
    }

    protected ManualLogSource Logger { get; }

    public ConfigFile Config { get; }
}
