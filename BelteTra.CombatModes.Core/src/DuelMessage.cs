namespace BelteTra.CombatModes.Core;

/// <summary>Abstract message envelope; nothing here depends on the transport.</summary>
public sealed record DuelMessage(MessageKind Kind, WireState? State)
{
    /// <summary>
    /// Hello and Rematch carry no state; only State messages hold a WireState.
    /// </summary>
    public static DuelMessage Hello() => new(MessageKind.Hello, null);
    public static DuelMessage Rematch() => new(MessageKind.Rematch, null);
    public static DuelMessage Of(WireState state) => new(MessageKind.State, state);
}
