// Stand-in for the Steamworks.NET enums used by the Combat Modes plugin and the game stand-in
// (lobby types, list filters, chat and result codes), written for the plugin's host here.
using System;

namespace Steamworks;

public enum ELobbyType
{
    k_ELobbyTypeFriendsOnly = 1,
    k_ELobbyTypePublic = 2,
}

public enum ELobbyComparison
{
    k_ELobbyComparisonEqualToOrLessThan = -2,
    k_ELobbyComparisonLessThan = -1,
    k_ELobbyComparisonEqual = 0,
    k_ELobbyComparisonGreaterThan = 1,
    k_ELobbyComparisonEqualToOrGreaterThan = 2,
    k_ELobbyComparisonNotEqual = 3,
}

public enum ELobbyDistanceFilter
{
    k_ELobbyDistanceFilterWorldwide = 3,
}

public enum EChatRoomEnterResponse
{
    k_EChatRoomEnterResponseSuccess = 1,
    k_EChatRoomEnterResponseDoesntExist = 2,
    k_EChatRoomEnterResponseFull = 4,
}

public enum EChatEntryType
{
    k_EChatEntryTypeInvalid = 0,
    k_EChatEntryTypeChatMsg = 1,
}

[Flags]
public enum EChatMemberStateChange
{
    k_EChatMemberStateChangeEntered = 0x0001,
    k_EChatMemberStateChangeLeft = 0x0002,
}

public enum EResult
{
    k_EResultOK = 1,
    k_EResultFail = 2,
}
