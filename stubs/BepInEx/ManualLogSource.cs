// Stand-in for BepInEx's logging (ManualLogSource, LogLevel), written for the Combat Modes plugin's
// host here. Lines go to stdout as the BepInEx console shows them: "[Info   :Combat Modes] message".
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel
{
    Error = 2,
    Warning = 4,
    Info = 16,
}

public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    /// <summary>Level padded to 7, source name right-aligned to 10.</summary>
    public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}
