// Stand-in for Steamworks.NET's id types (CSteamID, SteamAPICall_t), written for the Combat Modes
// plugin's host here.
namespace Steamworks;

/// <summary>A Steam id (user or lobby). The default value is Nil.</summary>
public struct CSteamID
{
    public static readonly CSteamID Nil = new();

    public ulong m_SteamID;

    public CSteamID(ulong ulSteamID)
    {
        m_SteamID = ulSteamID;
    }

    public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
    public static bool operator !=(CSteamID x, CSteamID y) => x.m_SteamID != y.m_SteamID;

    public override bool Equals(object other) => other is CSteamID id && m_SteamID == id.m_SteamID;
    public override int GetHashCode() => m_SteamID.GetHashCode();
}

/// <summary>The handle of an asynchronous call whose result comes through a CallResult.</summary>
public struct SteamAPICall_t
{
    public static readonly SteamAPICall_t Invalid = new(0);

    public ulong m_SteamAPICall;

    public SteamAPICall_t(ulong value)
    {
        m_SteamAPICall = value;
    }

    public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) => x.m_SteamAPICall == y.m_SteamAPICall;
    public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) => x.m_SteamAPICall != y.m_SteamAPICall;

    public override bool Equals(object other) => other is SteamAPICall_t call && m_SteamAPICall == call.m_SteamAPICall;
    public override int GetHashCode() => m_SteamAPICall.GetHashCode();
}
