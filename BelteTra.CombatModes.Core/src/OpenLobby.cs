namespace BelteTra.CombatModes.Core;

/// <summary>
/// A lobby advertised to the connect-window list: its id and member count.
/// </summary>
public sealed record OpenLobby(ulong Id, int Members);
