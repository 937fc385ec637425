namespace BelteTra.CombatModes.Core.Arena
{
    /// <summary>
    /// The arena settings as written in the config file, before validation: kits and
    /// islands travel separately and the ladder is still a string.
    /// </summary>
    public sealed record RawArenaSettings(
        int KillTarget,
        int TimeLimitSeconds,
        int KitRotationSeconds,
        int RespawnSeconds,
        int SpawnProtectionSeconds,
        string Ladder);
}
