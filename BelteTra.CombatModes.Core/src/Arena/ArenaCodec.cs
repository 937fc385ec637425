/*
 * Converts arena state to a single pipe-separated text message and back. Encode writes a fixed
 * header of prefix, protocol version and kind, followed by mode, phase, remaining milliseconds,
 * kit name, winner id, a comma-separated player list and a semicolon-separated ladder. TryDecode
 * splits on pipes, requires the header and exactly ten fields, and checks each number with
 * invariant culture. It then passes the player field to TryPlayers, which checks each entry
 * through TryPlayer. A rejected message returns false with a readable reason in error.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena;

/// <summary>String codec for arena state, invariant-culture and pipe-delimited: trivially
/// testable, straightforward to decode on either side.</summary>
public static class ArenaCodec
{
    /// <summary>Messages use the <c>HTFCM|&lt;version&gt;|&lt;KIND&gt;</c> header convention.</summary>
    public const int ProtocolVersion = 2;

    private const string MessageKind = "ARENA";
    private const int FieldCount = 10;
    private const int PlayerFieldCount = 5;

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// The trailing pipe stops IsArena from matching a longer kind that starts with the same
    /// letters, such as "ARENAX".
    /// </summary>
    private static readonly string Header = $"{DuelCodec.Prefix}|{ProtocolVersion}|{MessageKind}|";

    public static bool IsArena(string text) => text.StartsWith(Header, System.StringComparison.Ordinal);

    /// <summary>
    /// A null winner is written as 0, and decoding turns 0 back into null. A pipe inside the kit
    /// name or a ladder entry adds a field, so TryDecode rejects that message.
    /// </summary>
    public static string Encode(ArenaWire w) => string.Join("|",
        DuelCodec.Prefix,
        ProtocolVersion.ToString(Inv),
        MessageKind,
        ((int)w.Mode).ToString(Inv),
        ((int)w.Phase).ToString(Inv),
        w.RemainingMs.ToString(Inv),
        w.KitName,
        (w.Winner ?? 0UL).ToString(Inv),
        string.Join(",", w.Players.Select(EncodePlayer)),
        string.Join(";", w.Ladder));

    private static string EncodePlayer(ArenaWirePlayer p) => string.Join(":",
        p.SteamId.ToString(Inv),
        p.Kills.ToString(Inv),
        p.Deaths.ToString(Inv),
        p.Level.ToString(Inv),
        p.Alive ? "1" : "0");

    public static bool TryDecode(string text, out ArenaWire wire, out string error)
    {
        wire = null!;
        var parts = text.Split('|');
        // Ten fields: three header parts, then mode, phase, time, kit, winner, players and ladder.
        if (!IsArena(text) || parts.Length != FieldCount)
            return Fail($"malformed arena message ({parts.Length} fields)", out error);

        // GameMode.None is a defined value but is still refused, so a message must name a real
        // mode.
        if (!TryInt(parts[3], out var mode) || !System.Enum.IsDefined(typeof(GameMode), mode)
            || (GameMode)mode == GameMode.None)
            return Fail($"invalid mode '{parts[3]}'", out error);
        if (!TryInt(parts[4], out var phase) || !System.Enum.IsDefined(typeof(ArenaPhase), phase))
            return Fail($"invalid phase '{parts[4]}'", out error);
        if (!TryInt(parts[5], out var remainingMs) || remainingMs < 0)
            return Fail($"invalid time '{parts[5]}'", out error);
        // NumberStyles.None accepts digits only, with no sign, whitespace or separators.
        if (!ulong.TryParse(parts[7], NumberStyles.None, Inv, out var winner))
            return Fail($"invalid winner '{parts[7]}'", out error);

        if (!TryPlayers(parts[8], out var players, out error))
            return false;

        // Splitting an empty string would give one empty name, so an empty field becomes an empty
        // array instead.
        var ladder = parts[9].Length == 0 ? System.Array.Empty<string>() : parts[9].Split(';');
        wire = new ArenaWire((GameMode)mode, (ArenaPhase)phase, remainingMs, parts[6],
            winner == 0UL ? null : winner, players, ladder);
        return true;
    }

    private static bool TryPlayers(string field, out IReadOnlyList<ArenaWirePlayer> players, out string error)
    {
        var list = new List<ArenaWirePlayer>();
        players = list;
        // An empty field means zero players. Splitting it would yield one empty entry, which
        // TryPlayer would reject.
        if (field.Length == 0) { error = ""; return true; }

        var entries = field.Split(',');
        // The count is checked before any entry is parsed.
        if (entries.Length > ArenaSettings.MaxPlayers)
            return Fail($"{entries.Length} players, maximum {ArenaSettings.MaxPlayers}", out error);

        foreach (var entry in entries)
        {
            if (!TryPlayer(entry, out var player))
                return Fail($"invalid player '{entry}'", out error);
            list.Add(player);
        }
        error = "";
        return true;
    }

    private static bool TryPlayer(string entry, out ArenaWirePlayer player)
    {
        player = null!;
        var f = entry.Split(':');
        if (f.Length != PlayerFieldCount || !ulong.TryParse(f[0], NumberStyles.None, Inv, out var id)
            || !TryInt(f[1], out var kills) || !TryInt(f[2], out var deaths) || !TryInt(f[3], out var level))
            return false;
        // Kills may be negative because TryInt accepts a sign, but deaths and level may not. Alive
        // must be exactly "0" or "1".
        if (deaths < 0 || level < 0 || (f[4] != "0" && f[4] != "1"))
            return false;
        player = new ArenaWirePlayer(id, kills, deaths, level, f[4] == "1");
        return true;
    }

    /// <summary>
    /// "-3" parses, but " 3" and "3,000" do not.
    /// </summary>
    private static bool TryInt(string text, out int value) =>
        int.TryParse(text, NumberStyles.AllowLeadingSign, Inv, out value);

    private static bool Fail(string reason, out string error) { error = reason; return false; }
}
