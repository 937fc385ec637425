/*
 * Checks the text wire formats of duel and arena messages: exact encodings, round trips through
 * TryDecode, and the error text for each malformed input. Fields are split on '|', and the
 * malformed-input tests replace one positional field of a valid message, so each index in their
 * data is a position in StateText or Text.
 */
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;

namespace BelteTra.CombatModes.Tests.Core;

public class DuelCodecTests
{
    /// <summary>
    /// Encodes as in StateText: RoundEnd as 4, Side.Guest as 1, false as 0, true as 1 and the null
    /// side as -1.
    /// </summary>
    private static readonly WireState State = new(DuelPhase.RoundEnd, 3, 2, 1, 1500, "pistol+knife",
        Side.Guest, false, null, false, true);
    private const string StateText = "HTFCM|1|STATE|4|3|2|1|1500|pistol+knife|1|0|-1|0|1";

    [Theory]
    [InlineData(MessageKind.Hello, "HTFCM|1|HELLO")]
    [InlineData(MessageKind.Rematch, "HTFCM|1|REQ|REMATCH")]
    public void StatelessMessages_RoundTrip(MessageKind kind, string text)
    {
        // Messages without a state carry only prefix, version and type, plus a request name for
        // Rematch; decoding must give back an equal message.
        var message = kind == MessageKind.Hello ? DuelMessage.Hello() : DuelMessage.Rematch();
        Assert.Equal(text, DuelCodec.Encode(message));

        Assert.True(DuelCodec.TryDecode(text, out var decoded, out _));
        Assert.Equal(message, decoded);
    }

    [Fact]
    public void State_RoundTripsInTheContractFieldOrder_WhateverTheSendersCulture()
    {
        Assert.Equal(StateText, DuelCodec.Encode(DuelMessage.Of(State)));

        Assert.True(DuelCodec.TryDecode(StateText, out var decoded, out var error));
        Assert.Equal("", error);
        Assert.Equal(MessageKind.State, decoded.Kind);
        Assert.Equal(State, decoded.State);

        // A sender whose culture writes another minus sign still sends "-1" for no side.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The clone is a writable copy; installing it and restoring the original in finally keeps
        // the changed minus sign out of other tests.
        var minus = (System.Globalization.CultureInfo)culture.Clone();
        minus.NumberFormat.NegativeSign = "\u2212";
        System.Globalization.CultureInfo.CurrentCulture = minus;
        try { Assert.Equal(StateText, DuelCodec.Encode(DuelMessage.Of(State))); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>
    /// Positions in StateText: 0 prefix, 1 version, 2 type, 3 phase, 4 a count, 7 the 1500 value, 9
    /// the first side, 12 a boolean, 13 the last field. '1|0' in field 13 adds a field, 15 against
    /// 14; a side takes 0, 1 or -1 and a boolean 0 or 1, so '2' fails both.
    /// </summary>
    [Theory]
    [InlineData(0, "HTFCX", "missing prefix")]
    [InlineData(1, "2", "unknown version '2'")]
    [InlineData(2, "BYE", "unknown message type 'BYE'")]
    [InlineData(13, "1|0", "field count 15 instead of 14")]
    [InlineData(4, "x", "invalid number 'x'")]
    [InlineData(3, "9", "unknown phase 9")]
    [InlineData(7, "-1", "negative value")]
    [InlineData(9, "2", "invalid side")]
    [InlineData(12, "2", "invalid boolean")]
    public void TryDecode_RejectsMalformedMessages(int field, string value, string expected)
    {
        var parts = StateText.Split('|');
        parts[field] = value;

        Assert.False(DuelCodec.TryDecode(string.Join("|", parts), out _, out var error));
        Assert.Equal(expected, error);
    }
}

public class ArenaCodecTests
{
    /// <summary>
    /// Gun game (2) in Playing (3) with an empty kit name; the first player has a 17-digit id and
    /// -1 kills, both accepted.
    /// </summary>
    private static ArenaWire Wire(ulong? winner) => new(GameMode.GunGame, ArenaPhase.Playing, 1500, "", winner,
        new[] { new ArenaWirePlayer(76561198000000001, -1, 2, 1, true), new ArenaWirePlayer(2, 3, 0, 2, false) },
        new[] { "pistol", "smg", "knife" });

    /// <summary>
    /// Players go out as id:kills:deaths:level:alive, alive as 1 or 0, joined by ','; the ladder is
    /// joined by ';' and a null winner is written 0 at field 7.
    /// </summary>
    private const string Text = "HTFCM|2|ARENA|2|3|1500||0|76561198000000001:-1:2:1:1,2:3:0:2:0|pistol;smg;knife";

    [Theory]
    [InlineData(null)]
    [InlineData(76561198000000001UL)]
    public void Wire_RoundTrips(ulong? winner)
    {
        var wire = Wire(winner);
        var text = ArenaCodec.Encode(wire);
        // The exact text is fixed only for a null winner; a real winner is checked by the round
        // trip returning the same id.
        if (winner is null) Assert.Equal(Text, text); // the contract field order

        Assert.True(ArenaCodec.TryDecode(text, out var decoded, out _));
        Assert.Equal((wire.Mode, wire.Phase, wire.RemainingMs, wire.KitName, winner),
            (decoded.Mode, decoded.Phase, decoded.RemainingMs, decoded.KitName, decoded.Winner));
        Assert.Equal(wire.Players, decoded.Players);
        Assert.Equal(wire.Ladder, decoded.Ladder);
    }

    /// <summary>
    /// A '1' version still gives 10 fields yet is rejected as malformed with the count; 'a|b' makes
    /// 11. Kills may be negative, deaths and level may not; a player needs exactly five parts with
    /// alive 0 or 1, and more than 8 players fail.
    /// </summary>
    [Theory]
    [InlineData(1, "1", "malformed arena message (10 fields)")]
    [InlineData(9, "a|b", "malformed arena message (11 fields)")]
    [InlineData(3, "3", "invalid mode '3'")]      // GameMode.None
    [InlineData(3, "7", "invalid mode '7'")]
    [InlineData(4, "5", "invalid phase '5'")]
    [InlineData(5, "-1", "invalid time '-1'")]
    [InlineData(7, "-5", "invalid winner '-5'")]
    [InlineData(8, "1:0:0:0", "invalid player '1:0:0:0'")]
    [InlineData(8, "1:0:-1:0:1", "invalid player '1:0:-1:0:1'")]
    [InlineData(8, "1:0:0:-1:1", "invalid player '1:0:0:-1:1'")]
    [InlineData(8, "1:0:0:0:2", "invalid player '1:0:0:0:2'")]
    [InlineData(8, "1:0:0:0:1,2:0:0:0:1,3:0:0:0:1,4:0:0:0:1,5:0:0:0:1,6:0:0:0:1,7:0:0:0:1,8:0:0:0:1,9:0:0:0:1",
        "9 players, maximum 8")]
    public void TryDecode_RejectsMalformedMessages(int field, string value, string expected)
    {
        var parts = Text.Split('|');
        parts[field] = value;

        Assert.False(ArenaCodec.TryDecode(string.Join("|", parts), out _, out var error));
        Assert.Equal(expected, error);
    }
}
