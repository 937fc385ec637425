// Stand-in for the Steam backend behind SteamMatchmaking/SteamFriends/SteamUser: one in-memory lobby
// service holding the local user, the names of remote users and every lobby, written for the
// Combat Modes plugin's host here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Steamworks;

internal sealed class Lobby
{
    public ulong Id;
    public ELobbyType Type;
    public int MemberLimit;
    public bool Joinable = true;
    public bool Closed;
    public ulong Owner;
    public readonly List<ulong> Members = new();
    public readonly Dictionary<string, string> Data = new(StringComparer.Ordinal);
    public readonly List<(ulong Sender, byte[] Body)> Chat = new();

    public bool IsOpen => !Closed;
    public bool HasRoom => Members.Count < MemberLimit;
}

internal static class LobbyService
{
    /// <summary>Steam's cap on one lobby chat message, in bytes.</summary>
    public const int MaxChatBytes = 4096;
    public const int MaxMembers = 250;
    /// <summary>RunCallbacks calls (frames) before a lobby list comes back.</summary>
    private const int ListRoundTripRuns = 10;

    private static readonly Dictionary<ulong, Lobby> Lobbies = new();
    private static readonly Dictionary<ulong, string> Names = new();
    private static ulong _nextLobbyId = 109775240000000001UL;

    private static readonly List<(string Key, string Value, ELobbyComparison Comparison)> StringFilters = new();
    private static int _slotsFilter;
    private static List<ulong> _lastList = new();

    /// <summary>
    /// The local user is a fixed id here, and its name is "Player" until SetName changes it, unlike
    /// Steam, where both come from the signed-in account.
    /// </summary>
    public static ulong LocalId { get; } = 76561198000000001UL;
    public static string LocalName { get; private set; } = "Player";
    public static ulong LocalLobby { get; private set; }

    // ---- Users ----

    public static void SetName(ulong id, string name)
    {
        if (id == LocalId) LocalName = name ?? "";
        else Names[id] = name ?? "";
    }

    public static string Name(ulong id)
    {
        if (id == LocalId) return LocalName;
        return Names.TryGetValue(id, out var name) ? name : "[unknown]";
    }

    // ---- Lookups ----

    public static CSteamID LobbyOf(ulong user) =>
        new(Lobbies.Values.FirstOrDefault(l => l.IsOpen && l.Members.Contains(user))?.Id ?? 0);

    public static Lobby Find(CSteamID lobby) => Lobbies.TryGetValue(lobby.m_SteamID, out var found) ? found : null;

    /// <summary>A lobby that still exists (not closed).</summary>
    public static Lobby FindOpen(CSteamID lobby) => Find(lobby) is { IsOpen: true } found ? found : null;

    /// <summary>An open lobby the local user owns: only the owner may change a lobby.</summary>
    public static Lobby FindOwned(CSteamID lobby) => FindOpen(lobby) is { } found && found.Owner == LocalId ? found : null;

    // ---- Local user ----

    public static SteamAPICall_t CreateLobby(ELobbyType type, int maxMembers)
    {
        var call = CallbackQueue.NewCall();
        if (maxMembers < 1 || maxMembers > MaxMembers)
        {
            Print($"lobby creation by {LocalName} refused (member limit {maxMembers})");
            var refused = new LobbyCreated_t { m_eResult = EResult.k_EResultFail };
            CallbackQueue.PostResult(call, refused);
            CallbackQueue.PostCallback(refused);
            return call;
        }

        LeaveCurrent();
        var lobby = Open(LocalId, type, maxMembers);
        LocalLobby = lobby.Id;
        Print($"lobby {lobby.Id} created by {LocalName} ({TypeName(type)}, member limit {maxMembers})");

        var created = new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id };
        CallbackQueue.PostResult(call, created);
        CallbackQueue.PostCallback(created);
        CallbackQueue.PostCallback(Entered(lobby.Id, EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess));
        return call;
    }

    public static SteamAPICall_t JoinLobby(CSteamID id)
    {
        var call = CallbackQueue.NewCall();
        var response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        var lobby = FindOpen(id);
        if (lobby == null)
        {
            response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
        }
        else if (!lobby.Members.Contains(LocalId))
        {
            if (!lobby.Joinable || !lobby.HasRoom) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            else
            {
                LeaveCurrent();
                AddMember(lobby, LocalId);
                LocalLobby = lobby.Id;
            }
        }

        Print(response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
            ? $"{LocalName} joined lobby {id.m_SteamID}"
            : $"{LocalName} could not join lobby {id.m_SteamID}: {ResponseName(response)}");
        var entered = Entered(id.m_SteamID, response);
        CallbackQueue.PostResult(call, entered);
        CallbackQueue.PostCallback(entered);
        return call;
    }

    public static void LeaveLobby(CSteamID id)
    {
        var lobby = FindOpen(id);
        if (lobby == null || !lobby.Members.Contains(LocalId)) return;
        Leave(lobby, LocalId);
    }

    // ---- Data, members ----

    public static bool SetData(CSteamID id, string key, string value)
    {
        var lobby = FindOwned(id);
        if (lobby == null || string.IsNullOrEmpty(key)) return false;
        // Setting a key to "" removes it, as Steam does.
        if (string.IsNullOrEmpty(value)) lobby.Data.Remove(key);
        else lobby.Data[key] = value;
        // Members get no LobbyDataUpdate_t here when the data changes, unlike Steam, which posts
        // one to the lobby's members.
        Print($"lobby {lobby.Id} data {key}={value}");
        return true;
    }

    public static string GetData(CSteamID id, string key)
    {
        var lobby = FindOpen(id);
        if (lobby == null || key == null) return "";
        return lobby.Data.TryGetValue(key, out var value) ? value : "";
    }

    // ---- Chat ----

    public static bool Send(CSteamID id, byte[] body, int length)
    {
        var lobby = FindOpen(id);
        if (lobby == null || !lobby.Members.Contains(LocalId)) return false;
        if (body == null || length <= 0 || length > body.Length || length > MaxChatBytes) return false;
        AddChat(lobby, LocalId, body.Take(length).ToArray());
        return true;
    }

    public static int ReadChat(CSteamID id, int chatId, out CSteamID sender, byte[] data, int length, out EChatEntryType type)
    {
        sender = CSteamID.Nil;
        type = EChatEntryType.k_EChatEntryTypeInvalid;
        var lobby = Find(id);
        if (lobby == null || chatId < 0 || chatId >= lobby.Chat.Count || data == null) return 0;

        var (from, body) = lobby.Chat[chatId];
        int copied = Math.Min(body.Length, Math.Min(length, data.Length));
        if (copied < 0) copied = 0;
        Array.Copy(body, data, copied);
        sender = new CSteamID(from);
        type = EChatEntryType.k_EChatEntryTypeChatMsg;
        return copied;
    }

    // ---- Lobby list ----

    public static void AddStringFilter(string key, string value, ELobbyComparison comparison) =>
        StringFilters.Add((key ?? "", value ?? "", comparison));

    public static void AddSlotsFilter(int slots) => _slotsFilter = slots;

    public static SteamAPICall_t RequestList()
    {
        var filters = StringFilters.ToList();
        int slots = _slotsFilter;
        StringFilters.Clear();
        _slotsFilter = 0;

        var matching = Lobbies.Values
            .Where(l => l.IsOpen && l.Joinable && l.Type == ELobbyType.k_ELobbyTypePublic)
            .Where(l => l.MemberLimit - l.Members.Count >= slots)
            .Where(l => filters.All(f => Matches(l, f.Key, f.Value, f.Comparison)))
            .OrderBy(l => l.Id)
            .Select(l => l.Id)
            .ToList();

        var call = CallbackQueue.NewCall();
        var result = new LobbyMatchList_t { m_nLobbiesMatching = (uint)matching.Count };
        // The list is taken now and comes back some frames later, as from Steam's servers;
        // GetLobbyByIndex reads it once the result is delivered.
        CallbackQueue.PostLater(() =>
        {
            _lastList = matching;
            CallResult<LobbyMatchList_t>.Complete(call, result, false);
            Callback<LobbyMatchList_t>.Dispatch(result);
        }, ListRoundTripRuns);
        return call;
    }

    public static CSteamID ListEntry(int index) =>
        index >= 0 && index < _lastList.Count ? new CSteamID(_lastList[index]) : CSteamID.Nil;

    // ---- Remote users ----

    public static bool RemoteJoin(CSteamID id, ulong user, string name)
    {
        CheckRemote(user);
        if (name != null) SetName(user, name);
        var lobby = FindOpen(id);
        if (lobby != null && lobby.Members.Contains(user)) return true;

        var response = lobby == null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist
            : !lobby.Joinable || !lobby.HasRoom ? EChatRoomEnterResponse.k_EChatRoomEnterResponseFull
            : EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        if (response != EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Print($"{Name(user)} could not join lobby {id.m_SteamID}: {ResponseName(response)}");
            return false;
        }

        AddMember(lobby, user);
        Print($"{Name(user)} joined lobby {lobby.Id}");
        return true;
    }

    public static bool RemoteLeave(CSteamID id, ulong user)
    {
        CheckRemote(user);
        var lobby = FindOpen(id);
        if (lobby == null || !lobby.Members.Contains(user)) return false;
        Leave(lobby, user);
        return true;
    }

    public static bool RemoteChat(CSteamID id, ulong user, string text)
    {
        CheckRemote(user);
        var lobby = FindOpen(id);
        if (lobby == null || !lobby.Members.Contains(user)) return false;
        var body = Encoding.UTF8.GetBytes(text ?? "");
        if (body.Length == 0 || body.Length > MaxChatBytes) return false;
        AddChat(lobby, user, body);
        return true;
    }

    public static CSteamID RemoteOpenLobby(ulong owner, string name, IReadOnlyDictionary<string, string> data)
    {
        CheckRemote(owner);
        if (name != null) SetName(owner, name);
        int limit = 8;
        if (data != null && data.TryGetValue("max_members", out var max)
            && int.TryParse(max, out var parsed) && parsed >= 1 && parsed <= MaxMembers)
            limit = parsed;

        // A user is in one lobby at a time: asked again, the owner sets the data of the open lobby
        // it already holds.
        var held = Lobbies.Values.FirstOrDefault(l => l.IsOpen && l.Owner == owner);
        var lobby = held ?? Open(owner, ELobbyType.k_ELobbyTypePublic, limit);
        if (data != null)
        {
            foreach (var (key, value) in data)
            {
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)) lobby.Data[key] = value;
            }
        }
        Print(held != null ? $"lobby {lobby.Id} data set by {Name(owner)}"
            : $"lobby {lobby.Id} opened by {Name(owner)} ({TypeName(lobby.Type)}, member limit {limit})");
        return new CSteamID(lobby.Id);
    }

    // ---- Shared steps ----

    private static Lobby Open(ulong owner, ELobbyType type, int limit)
    {
        var lobby = new Lobby { Id = _nextLobbyId++, Type = type, MemberLimit = limit, Owner = owner };
        lobby.Members.Add(owner);
        Lobbies.Add(lobby.Id, lobby);
        return lobby;
    }

    private static void LeaveCurrent()
    {
        if (LocalLobby != 0) LeaveLobby(new CSteamID(LocalLobby));
    }

    private static void AddMember(Lobby lobby, ulong user)
    {
        lobby.Members.Add(user);
        if (user != LocalId) NotifyLocal(lobby, user, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
    }

    /// <summary>
    /// The owner leaving, or the last member, closes the lobby: every member is removed and it is
    /// neither listed nor joinable again. The one leaving gets no update about itself.
    /// </summary>
    private static void Leave(Lobby lobby, ulong user)
    {
        lobby.Members.Remove(user);
        // The owner leaving closes the whole lobby here, unlike Steam, which hands ownership to
        // another member and keeps the lobby open.
        bool closes = user == lobby.Owner || lobby.Members.Count == 0;
        if (user != LocalId) NotifyLocal(lobby, user, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
        if (closes)
        {
            lobby.Members.Clear();
            lobby.Closed = true;
            lobby.Joinable = false;
        }
        if (user == LocalId || closes)
        {
            if (LocalLobby == lobby.Id) LocalLobby = 0;
        }
        Print($"{Name(user)} left lobby {lobby.Id}" + (closes ? " (lobby closed)" : ""));
    }

    private static void NotifyLocal(Lobby lobby, ulong user, EChatMemberStateChange change)
    {
        if (!lobby.Members.Contains(LocalId)) return;
        CallbackQueue.PostCallback(new LobbyChatUpdate_t
        {
            m_ulSteamIDLobby = lobby.Id,
            m_ulSteamIDUserChanged = user,
            m_rgfChatMemberStateChange = (uint)change,
        });
    }

    private static void AddChat(Lobby lobby, ulong sender, byte[] body)
    {
        int chatId = lobby.Chat.Count;
        lobby.Chat.Add((sender, body));
        Print($"chat {lobby.Id} {Name(sender)}: {Encoding.UTF8.GetString(body).TrimEnd('\0')}");
        // Every member gets the entry, the sender included.
        if (!lobby.Members.Contains(LocalId)) return;
        CallbackQueue.PostCallback(new LobbyChatMsg_t
        {
            m_ulSteamIDLobby = lobby.Id,
            m_iChatID = (uint)chatId,
        });
    }

    private static bool Matches(Lobby lobby, string key, string value, ELobbyComparison comparison)
    {
        string actual = lobby.Data.TryGetValue(key, out var found) ? found : "";
        int order = string.CompareOrdinal(actual, value);
        return comparison switch
        {
            ELobbyComparison.k_ELobbyComparisonEqual => order == 0,
            ELobbyComparison.k_ELobbyComparisonNotEqual => order != 0,
            ELobbyComparison.k_ELobbyComparisonLessThan => order < 0,
            ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan => order <= 0,
            ELobbyComparison.k_ELobbyComparisonGreaterThan => order > 0,
            ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan => order >= 0,
            _ => false,
        };
    }

    private static LobbyEnter_t Entered(ulong lobby, EChatRoomEnterResponse response) => new()
    {
        m_ulSteamIDLobby = lobby,
        m_EChatRoomEnterResponse = (uint)response,
    };

    private static void CheckRemote(ulong user)
    {
        if (user == 0 || user == LocalId) throw new ArgumentException($"{user} is not a remote user id", nameof(user));
    }

    private static string TypeName(ELobbyType type) => type.ToString().Replace("k_ELobbyType", "");

    private static string ResponseName(EChatRoomEnterResponse response) =>
        response.ToString().Replace("k_EChatRoomEnterResponse", "");

    private static void Print(string text) => Console.WriteLine("[Steam] " + text);
}
