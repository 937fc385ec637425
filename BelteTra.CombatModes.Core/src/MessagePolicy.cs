/*
 * Accepts State only from the lobby owner to a non-host, and Hello or Rematch only from a
 * non-owner to the host. Every other message kind is rejected.
 */
namespace BelteTra.CombatModes.Core;

public static class MessagePolicy
{
    public static bool IsAccepted(MessageKind kind, bool senderIsLobbyOwner, bool localIsHost) => kind switch
    {
        MessageKind.State => senderIsLobbyOwner && !localIsHost,
        MessageKind.Hello or MessageKind.Rematch => !senderIsLobbyOwner && localIsHost,
        _ => false,
    };
}
