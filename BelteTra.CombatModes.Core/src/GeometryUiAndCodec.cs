using System;
using System.Globalization;
using System.Numerics;

namespace BelteTra.CombatModes.Core;

/// <summary>
/// Spawnpunkt einer Seite: Position und Blickrichtung in Grad.
/// </summary>
public sealed record SpawnPoint(Vector3 Position, float Yaw);

/// <summary>
/// Geometrie der Arena: Spawnpunkte und Sturzerkennung.
/// </summary>
public static class ArenaGeometry
{
    /// <summary>Tiefe unter dem Mittelpunkt, ab der ein Spieler gestuerzt ist.</summary>
    public const float FallDepth = 10f;

    /// <summary>
    /// Blickrichtung (Grad) vom einen zum anderen Punkt.
    /// 0 = Blick nach +Z, 90 = Blick nach +X.
    /// </summary>
    public static float YawTowards(Vector3 from, Vector3 to)
    {
        // Atan2 takes X before Z so that 0 degrees faces +Z and 90 faces +X; e.g. from (0,0,0) to
        // (1,0,0) gives 90.
        var degrees = Math.Atan2(to.X - from.X, to.Z - from.Z) * 180.0 / Math.PI;
        // Atan2 returns -180..180; adding 360 and taking the remainder maps it to 0..360, e.g. -90
        // becomes 270.
        return ((float)degrees + 360f) % 360f;
    }

    /// <summary>
    /// Zwei Punkte je um den halben Radius links und rechts des Zentrums
    /// auf der X-Achse, einander zugekehrt.
    /// </summary>
    public static (SpawnPoint A, SpawnPoint B) AutoSpawns(Vector3 center, float radius)
    {
        // The offset is only on X, so both spawns share the centre's Y and Z; radius 20 puts them
        // at centre.X - 10 and centre.X + 10, facing 90 and 270.
        var half = new Vector3(radius / 2f, 0f, 0f);
        return Facing(center - half, center + half);
    }

    /// <summary>
    /// Aufstellung zweier gegebener Punkte, jede Seite dem Gegenueber
    /// zugekehrt. <see cref="AutoSpawns"/> ist der Zentrum-plus-Radius-Sonderfall.
    /// </summary>
    public static (SpawnPoint A, SpawnPoint B) Facing(Vector3 a, Vector3 b) =>
        (new SpawnPoint(a, YawTowards(a, b)), new SpawnPoint(b, YawTowards(b, a)));

    /// <summary>
    /// HostAtSpawnA swaps the sides, so the guest always gets the spawn the host does not.
    /// </summary>
    public static SpawnPoint For(Side side, bool hostAtSpawnA, (SpawnPoint A, SpawnPoint B) spawns) =>
        side == Side.Host
            ? (hostAtSpawnA ? spawns.A : spawns.B)
            : (hostAtSpawnA ? spawns.B : spawns.A);

    /// <summary>
    /// Ist eine Spielerposition gestuerzt: ausserhalb des Kreises oder tiefer
    /// als <see cref="FallDepth"/> unter dem Mittelpunkt.
    /// </summary>
    public static bool IsOutside(Vector3 position, Vector3 center, float radius)
    {
        // Only the horizontal distance is compared with the radius; height is checked separately
        // against FallDepth.
        var dx = position.X - center.X;
        var dz = position.Z - center.Z;
        // Squared distances avoid a square root; a point exactly on the circle or exactly
        // FallDepth below the centre still counts as inside.
        return dx * dx + dz * dz > radius * radius || position.Y < center.Y - FallDepth;
    }
}

/// <summary>
/// Welche Bildschirmfassung gerade aktiv ist und was im Lobby-Raum
/// gesperrt wird.
/// </summary>
public static class CombatUiRules
{
    /// <summary>Die Fassung passend zur Phase.</summary>
    public static CombatScreen ScreenFor(DuelPhase? phase) => phase switch
    {
        DuelPhase.Waiting or null => CombatScreen.Lobby,
        DuelPhase.Preparing or DuelPhase.Countdown => CombatScreen.Countdown,
        DuelPhase.MatchEnd => CombatScreen.End,
        _ => CombatScreen.Fight
    };

    /// <summary>
    /// The arena phases map onto the same screens as the duel phases, and null also falls back to
    /// the lobby.
    /// </summary>
    public static CombatScreen ScreenFor(Arena.ArenaPhase? phase) => phase switch
    {
        Arena.ArenaPhase.Lobby or null => CombatScreen.Lobby,
        Arena.ArenaPhase.Preparing or Arena.ArenaPhase.Countdown => CombatScreen.Countdown,
        Arena.ArenaPhase.Ended => CombatScreen.End,
        _ => CombatScreen.Fight
    };

    /// <summary>Das Tagebuch ist im Lobby-Raum gesperrt.</summary>
    public static bool BlocksJournal(bool inCombatLobby) => inCombatLobby;

    /// <summary>Die Maus ist im Aufbau und in der Schlussfassung frei.</summary>
    public static bool FreesCursor(CombatScreen screen) =>
        screen == CombatScreen.Lobby || screen == CombatScreen.End;

    /// <summary>
    /// Die Eingaben sind gesperrt, solange die Maus frei ist.
    /// </summary>
    public static bool BlocksInputs(CombatScreen screen) => FreesCursor(screen);

    /// <summary>
    /// Im Lobby-Raum wird die Wiederbelebung des Spiels unterdrueckt.
    /// </summary>
    public static bool BlocksGameRespawn(bool inCombatLobby) => inCombatLobby;

    /// <summary>
    /// Der Server-Schaltflaechenbalken bleibt im Lobby-Raum verborgen.
    /// </summary>
    public static bool HidesServerButtons(bool inCombatLobby) => inCombatLobby;
}

/// <summary>
/// Pakete des Duells. Felder getrennt durch <c>|</c>; das vorderste ist
/// <c>HTFCM</c>, das zweite die Formatversion. Danach HELLO, REQ|REMATCH
/// oder STATE (insgesamt 14 Felder).
/// </summary>
public static class DuelCodec
{
    /// <summary>
    /// Changing Prefix or ProtocolVersion makes TryDecode reject every message from a peer still
    /// using the old values.
    /// </summary>
    public const string Prefix = "HTFCM";
    public const int ProtocolVersion = 1;
    /// <summary>
    /// Three header fields plus eleven STATE values; TryDecodeState rejects any other count.
    /// </summary>
    private const int StateFieldCount = 14;

    // =================================================================
    // Kodierung
    // =================================================================

    public static string Encode(DuelMessage m) => m.Kind switch
    {
        MessageKind.Hello => $"{Prefix}|{ProtocolVersion}|HELLO",
        MessageKind.Rematch => $"{Prefix}|{ProtocolVersion}|REQ|REMATCH",
        _ => EncodeState(m.State ?? throw new ArgumentException("STATE without state", nameof(m)))
    };

    // Die Feldreihenfolge ist der Formatkontrakt.
    private static string EncodeState(WireState s) => string.Join("|",
        Prefix, ProtocolVersion, "STATE",
        (int)s.Phase, s.Round, s.HostScore, s.GuestScore, s.RemainingMs,
        s.KitName, SideCode(s.LastRoundWinner), Bit(s.LastRoundDraw),
        SideCode(s.MatchWinner), Bit(s.Forfeit), Bit(s.HostAtSpawnA));

    // =================================================================
    // Dekodierung
    // =================================================================

    public static bool TryDecode(string text, out DuelMessage message, out string error)
    {
        message = null!;
        // A kit name containing a pipe splits into an extra field and makes the packet fail the
        // field-count check.
        var parts = text.Split('|');
        if (parts.Length < 3 || parts[0] != Prefix)
            return Fail("missing prefix", out error);
        // NumberStyles.None rejects signs and spaces, so "+1" or " 1" is an unknown version.
        if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var version) ||
            version != ProtocolVersion)
            return Fail($"unknown version '{parts[1]}'", out error);

        // HELLO and REMATCH must have an exact field count; trailing fields make them fail as
        // unknown types.
        if (parts.Length == 3 && parts[2] == "HELLO") { message = DuelMessage.Hello(); error = ""; return true; }
        if (parts.Length == 4 && parts[2] == "REQ" && parts[3] == "REMATCH")
        { message = DuelMessage.Rematch(); error = ""; return true; }
        if (parts[2] == "STATE") return TryDecodeState(parts, out message, out error);
        return Fail($"unknown message type '{parts[2]}'", out error);
    }

    // Indizes der Zahlenfelder eines STATE-Pakets; Feld 8 ist der Kit-Name.
    private static readonly int[] NumericFields = { 3, 4, 5, 6, 7, 9, 10, 11, 12, 13 };

    /// <summary>
    /// Expects the array already split and with the prefix and version checked by TryDecode.
    /// </summary>
    private static bool TryDecodeState(string[] p, out DuelMessage message, out string error)
    {
        message = null!;
        if (p.Length != StateFieldCount)
            return Fail($"field count {p.Length} instead of {StateFieldCount}", out error);

        // values[i] matches NumericFields[i], so values[5] is field 9, the last-round winner, and
        // values[9] is field 13, the spawn flag.
        var values = new int[NumericFields.Length];
        for (var i = 0; i < NumericFields.Length; i++)
        {
            var field = p[NumericFields[i]];
            if (!int.TryParse(field, NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture, out values[i]))
                return Fail($"invalid number '{field}'", out error);
        }
        // Enum.IsDefined rejects numbers outside the declared DuelPhase members.
        if (!Enum.IsDefined(typeof(DuelPhase), values[0]))
            return Fail($"unknown phase {values[0]}", out error);
        // Round, both scores and the remaining milliseconds must not be negative; there is no
        // upper limit.
        if (values[1] < 0 || values[2] < 0 || values[3] < 0 || values[4] < 0)
            return Fail("negative value", out error);
        // The side fields may be -1 for no side, or 0 or 1.
        if (!IsSide(values[5]) || !IsSide(values[7]))
            return Fail("invalid side", out error);
        if (!IsBit(values[6]) || !IsBit(values[8]) || !IsBit(values[9]))
            return Fail("invalid boolean", out error);

        var state = new WireState(
            Phase: (DuelPhase)values[0],
            Round: values[1],
            HostScore: values[2],
            GuestScore: values[3],
            RemainingMs: values[4],
            KitName: p[8],
            LastRoundWinner: ToSide(values[5]),
            LastRoundDraw: values[6] == 1,
            MatchWinner: ToSide(values[7]),
            Forfeit: values[8] == 1,
            HostAtSpawnA: values[9] == 1);

        message = DuelMessage.Of(state);
        error = "";
        return true;
    }

    private static bool Fail(string reason, out string error)
    {
        error = reason;
        return false;
    }

    // -1 = keine Seite, sonst der Zahlenwert der Seite.
    private static string SideCode(Side? side) => (side is { } s ? (int)s : -1).ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Every negative code becomes null, but only -1 gets this far after IsSide.
    /// </summary>
    private static Side? ToSide(int code) => code >= 0 ? (Side)code : null;
    private static bool IsSide(int code) => code is -1 or 0 or 1;
    private static bool IsBit(int value) => value is 0 or 1;
    private static int Bit(bool value) => value ? 1 : 0;
}
