/*
 * Holds the pure decision rules of the combat modes core: picking which open quick-match lobby to
 * merge into, clamping configuration numbers to a range with a warning, flipping a match side, and
 * producing every localized UI string. None of these types keeps mutable state; UiText exposes two
 * singleton implementations, built once by the static initializer and chosen per client through
 * For or LanguageFromLocale. The two MergeTarget overloads chain: the arena overload may return a
 * populated lobby first and otherwise delegates to the id-based rule. SettingRange appends to a
 * caller-owned warnings list, so callers can collect messages across several settings before
 * reporting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core;

public static class QuickMatchPolicy
{
    /// <summary>
    /// Returns the smallest lobby id strictly below ownLobby, or null when there is none. Example:
    /// own 50 with open {70, 30, 40} keeps {30, 40} and returns 30; own 20 with open {30, 40}
    /// returns null, so among those lobbies the lowest id is the one that stays put. Duplicate ids
    /// and ownLobby itself in the input do not change the result, since equal ids fail the strict
    /// comparison.
    /// </summary>
    public static ulong? MergeTarget(ulong ownLobby, IEnumerable<ulong> openLobbies)
    {
        // ToList takes one snapshot so Count and Min see the same items; Min on an empty sequence
        // of ulong throws, which is why the Count check comes first.
        var lower = openLobbies.Where(id => id < ownLobby).ToList();
        return lower.Count == 0 ? null : lower.Min();
    }

    /// <summary>
    /// When arena is true, a lobby with more than one member wins over the id rule, preferring the
    /// most members and breaking ties by the smaller id. Example: own 10 with open {5: 1 member,
    /// 20: 3, 30: 3} returns 20; with arena false, or if every other lobby has at most one member,
    /// it falls back to the lowest id below 10, here 5.
    /// </summary>
    public static ulong? MergeTarget(ulong ownLobby, IEnumerable<OpenLobby> openLobbies, bool arena)
    {
        // This list keeps every other lobby, higher ids included, so the populated pick can move
        // us to a higher id; only our own id is removed.
        var others = openLobbies.Where(l => l.Id != ownLobby).ToList();
        if (arena)
        {
            // Members > 1 drops empty and single-player lobbies, so a lone waiting player is never
            // picked by this branch.
            var populated = others.Where(l => l.Members > 1)
                .OrderByDescending(l => l.Members)
                .ThenBy(l => l.Id)
                .FirstOrDefault();
            // A null from FirstOrDefault means no lobby passed the filter, and control drops to
            // the id rule below.
            if (populated != null) return populated.Id;
        }

        // Only ids are passed on, so member counts no longer matter here; the called overload
        // keeps just ids below ownLobby.
        return MergeTarget(ownLobby, others.Select(l => l.Id));
    }
}

internal static class SettingRange
{
    /// <summary>
    /// Returns value unchanged when min &lt;= value &lt;= max, both ends inclusive; otherwise adds
    /// one warning and returns fallback, which is not itself checked against the range. Example:
    /// Int("rounds", 0, 1, 9, 3, w) returns 3 and adds "rounds=0 out of range [1-9], using default
    /// 3". warnings must be non-null whenever value is out of range, since Add is called on it.
    /// </summary>
    public static int Int(string name, int value, int min, int max, int fallback, List<string> warnings)
    {
        if (value >= min && value <= max) return value;
        warnings.Add($"{name}={value} out of range [{min}-{max}], using default {fallback}");
        return fallback;
    }

    public static float Float(string name, float value, float min, float max, float fallback, List<string> warnings)
    {
        // A NaN value fails both comparisons and so always takes the fallback path with a warning;
        // infinities are rejected unless a bound is itself infinite.
        if (value >= min && value <= max) return value;
        // Floats in the interpolated message are formatted with the current culture, so the
        // decimal separator in the warning can differ between machines.
        warnings.Add($"{name}={value} out of range [{min}-{max}], using default {fallback}");
        return fallback;
    }
}

public static class SideExtensions
{
    /// <summary>
    /// Host becomes Guest and any other value, Guest included, becomes Host, so Other undoes itself
    /// only on those two values.
    /// </summary>
    public static Side Other(this Side side) => side == Side.Host ? Side.Guest : Side.Host;
}

// Every user-visible string of the mod: English is the canonical version, French replaces it
// when the client language is French. Formatting methods cover every line whose shape depends on
// sentence structure rather than on untranslatable values: line order, plural agreement, adverb
// placement.
public abstract class UiText
{
    /// <summary>
    /// Both instances are created once by the static initializer and shared by every caller; the
    /// nested implementations have no fields, only constant or computed text.
    /// </summary>
    public static UiText English { get; } = new EnglishText();
    public static UiText French { get; } = new FrenchText();

    /// <summary>
    /// Every Language value other than French, including any unnamed enum value, resolves to
    /// English.
    /// </summary>
    public static UiText For(Language language) => language == Language.French ? French : English;

    /// <summary>
    /// Matches by case-insensitive ordinal prefix, so "fr", "FR" and "fr-CA" all give French, while
    /// null or any other code gives English.
    /// </summary>
    public static Language LanguageFromLocale(string? localeCode) =>
        localeCode != null && localeCode.StartsWith("fr", StringComparison.OrdinalIgnoreCase)
            ? Language.French
            : Language.English;

    // ---- Menu ----
    public abstract string CombatModes { get; }
    public abstract string InviteFriends { get; }
    public abstract string QuickMatch { get; }
    public abstract string Back { get; }
    public abstract string Cancel { get; }
    public abstract string Incompatible { get; }
    public abstract string ModeLabel(GameMode mode);
    public abstract string SearchingLobby(string modeLabel);

    // ---- Lobby ----
    public abstract string DuelTitle { get; }
    /// <summary>
    /// modeLabel is inserted verbatim and not translated here, so callers pass an already localized
    /// label such as one from ModeLabel; the counts are printed as given without comparing them.
    /// </summary>
    public abstract string LobbyTitle(string modeLabel, int players, int maxPlayers);
    /// <summary>
    /// Begins with a space so it can be appended right after a player name without extra spacing.
    /// </summary>
    public abstract string HostSuffix { get; }
    public abstract string WaitingForHost { get; }
    public abstract string WaitingForOpponent { get; }
    public abstract string ForfeitWin { get; }
    public abstract string ConnectingToHost { get; }
    public abstract string Start { get; }
    public abstract string Quit { get; }
    public abstract string Rematch { get; }
    public abstract string PlayAgain { get; }

    // ---- HUD ----
    public abstract string Scoreboard { get; }
    public abstract string Opponent { get; }
    public abstract string Bot { get; }
    public abstract string PreparingIsland { get; }
    public abstract string Go { get; }
    public abstract string RoundWon { get; }
    public abstract string RoundLost { get; }
    public abstract string RoundDraw { get; }
    public abstract string Victory { get; }
    public abstract string Defeat { get; }
    public abstract string GameOver { get; }
    public abstract string Kill { get; }
    public abstract string Eliminated { get; }

    /// <summary>
    /// Both implementations upper-case the name with the invariant culture, so the result does not
    /// depend on the client locale.
    /// </summary>
    public abstract string PlayerWins(string name);

    // ---- Ladder ----
    public abstract string FinalLevel { get; }
    public abstract string LevelUp(int level, string weapon);

    // ---- Titles ----
    public abstract string Rounds(int count);
    public abstract string RoundKit(int round, string kit);
    public abstract string RoundClockKit(int round, string clock, string kit);
    public abstract string ClockKit(string clock, string kit);
    public abstract string LevelScore(int level);
    /// <summary>
    /// Scores arrive already formatted as strings, for example the text from LevelScore, so one
    /// method serves kill counts and ladder levels alike.
    /// </summary>
    public abstract string LocalAndLeader(string localScore, string leaderName, string leaderScore);
    /// <summary>
    /// A null next selects the final-level line, which names the knife and ignores the weapon
    /// argument; otherwise both weapon and next appear. Example: LevelLine(3, 5, "rifle", "pistol")
    /// gives "Level 3/5: rifle, next pistol", and LevelLine(5, 5, "x", null) gives "Level 5/5:
    /// knife, one kill to win".
    /// </summary>
    public abstract string LevelLine(int level, int levels, string weapon, string? next);
    public abstract string DeathmatchRow(int rank, string name, int kills, int deaths);
    public abstract string GunGameRow(int rank, string name, int level, int kills);

    // ---- Weapon options ----
    public abstract string Bare { get; }
    public abstract string Laser { get; }
    public abstract string ExtendedMag { get; }
    public abstract string Sharpness(int level);
    public abstract string AmmoLevel(int level);
    public abstract string QuiverLevel(int level);

    // ---- Flow errors ----
    public abstract string MatchImpossible(string error);
    public abstract string OpponentWithoutMod { get; }
    public abstract string PlayerWithoutMod(string name);
    public abstract string LobbyUnavailable { get; }
    public abstract string LobbyOtherGameVersion { get; }
    public abstract string SteamRefusedLobby { get; }
    public abstract string NoValidKits { get; }
    public abstract string InvalidLadder { get; }
    public abstract string Position(string coordinates);

    private sealed class EnglishText : UiText
    {
        // ---- Menu ----
        public override string CombatModes => "Combat Modes";
        public override string InviteFriends => "Invite friends";
        public override string QuickMatch => "Quick match";
        public override string Back => "Back";
        public override string Cancel => "Cancel";
        public override string Incompatible => "This mod is not compatible with this version of the game.";
        /// <summary>
        /// The discard arm catches every value not listed, so any GameMode other than Duel and
        /// Deathmatch shows the gun game label.
        /// </summary>
        public override string ModeLabel(GameMode mode) => mode switch
        {
            GameMode.Duel => "1v1 Duel",
            GameMode.Deathmatch => "Free-for-all",
            _ => "Gun Game",
        };
        public override string SearchingLobby(string modeLabel) => "Searching for a " + modeLabel + " lobby…";

        // ---- Lobby ----
        public override string DuelTitle => "1V1 DUEL";
        public override string LobbyTitle(string modeLabel, int players, int maxPlayers) =>
            $"LOBBY — {modeLabel} ({players}/{maxPlayers})";
        public override string HostSuffix => " (host)";
        public override string WaitingForHost => "Waiting for the host…";
        public override string WaitingForOpponent => "Waiting for an opponent…";
        public override string ForfeitWin => "Your opponent left — you win by forfeit.";
        public override string ConnectingToHost => "Connecting to the host…";
        public override string Start => "Start";
        public override string Quit => "Quit";
        public override string Rematch => "Rematch";
        public override string PlayAgain => "Play again";

        // ---- HUD ----
        public override string Scoreboard => "SCOREBOARD";
        public override string Opponent => "Opponent";
        public override string Bot => "Bot";
        public override string PreparingIsland => "Preparing the island…";
        public override string Go => "GO!";
        public override string RoundWon => "YOU WIN THE ROUND";
        public override string RoundLost => "YOUR OPPONENT WINS THE ROUND";
        public override string RoundDraw => "DRAW";
        public override string Victory => "VICTORY";
        public override string Defeat => "DEFEAT";
        public override string GameOver => "GAME OVER";
        public override string Kill => "KILL";
        public override string Eliminated => "ELIMINATED";

        public override string PlayerWins(string name) => $"{name.ToUpperInvariant()} WINS";

        // ---- Ladder ----
        public override string FinalLevel => "FINAL LEVEL: knife";
        public override string LevelUp(int level, string weapon) => $"LEVEL {level}: {weapon}";

        // ---- Titles ----
        public override string Rounds(int count) => count == 1 ? "1 round" : $"{count} rounds";
        public override string RoundKit(int round, string kit) => $"Round {round}  ·  Kit: {kit}";
        public override string RoundClockKit(int round, string clock, string kit) => $"Round {round}  ·  {clock}  ·  Kit: {kit}";
        public override string ClockKit(string clock, string kit) => $"{clock}  ·  Kit: {kit}";
        public override string LevelScore(int level) => $"level {level}";
        public override string LocalAndLeader(string localScore, string leaderName, string leaderScore) =>
            $"You: {localScore}  ·  Leader: {leaderName} {leaderScore}";
        public override string LevelLine(int level, int levels, string weapon, string? next) => next is null
            ? $"Level {level}/{levels}: knife, one kill to win"
            : $"Level {level}/{levels}: {weapon}, next {next}";
        public override string DeathmatchRow(int rank, string name, int kills, int deaths) =>
            $"{rank}. {name} — {kills} kills / {deaths} deaths";
        public override string GunGameRow(int rank, string name, int level, int kills) =>
            $"{rank}. {name} — level {level} — {kills} kills";

        // ---- Weapon options ----
        public override string Bare => "bare";
        public override string Laser => "laser";
        public override string ExtendedMag => "extended mag";
        public override string Sharpness(int level) => $"sharpness {level}";
        public override string AmmoLevel(int level) => $"ammo lvl {level}";
        public override string QuiverLevel(int level) => $"quiver lvl {level}";

        // ---- Flow errors ----
        public override string MatchImpossible(string error) => $"{error} — the match cannot start, go back to the menu";
        public override string OpponentWithoutMod => "Your opponent does not have the Combat Modes mod";
        public override string PlayerWithoutMod(string name) => name + " does not have the Combat Modes mod";
        public override string LobbyUnavailable => "This lobby is no longer available, start a new quick match";
        public override string LobbyOtherGameVersion => "This lobby uses a different version of the game";
        public override string SteamRefusedLobby => "Steam refused to create the lobby";
        public override string NoValidKits => "No valid weapon kit in htf.combatmodes.cfg (see the log)";
        public override string InvalidLadder =>
            "Invalid gun game ladder in htf.combatmodes.cfg (at least 2 levels, the last one must be knife)";
        public override string Position(string coordinates) => "Position: " + coordinates;
    }

    /// <summary>
    /// Mirrors EnglishText member for member; each abstract member must be overridden in both
    /// classes or the build fails.
    /// </summary>
    private sealed class FrenchText : UiText
    {
        // ---- Menu ----
        public override string CombatModes => "Mods de combat";
        public override string InviteFriends => "Inviter des amis";
        public override string QuickMatch => "Partie rapide";
        public override string Back => "Retour";
        public override string Cancel => "Annuler";
        public override string Incompatible => "Mod incompatible avec cette version du jeu.";
        public override string ModeLabel(GameMode mode) => mode switch
        {
            GameMode.Duel => "Duel 1v1",
            GameMode.Deathmatch => "Mêlée générale",
            _ => "Course à l'armement",
        };
        public override string SearchingLobby(string modeLabel) => "Recherche d'un salon " + modeLabel + "…";

        // ---- Lobby ----
        public override string DuelTitle => "DUEL 1V1";
        public override string LobbyTitle(string modeLabel, int players, int maxPlayers) =>
            $"SALON — {modeLabel} ({players}/{maxPlayers})";
        public override string HostSuffix => " (hôte)";
        public override string WaitingForHost => "En attente de l'hôte…";
        public override string WaitingForOpponent => "En attente d'un adversaire…";
        public override string ForfeitWin => "L'adversaire a quitté — victoire par forfait.";
        public override string ConnectingToHost => "Connexion à l'hôte…";
        public override string Start => "Lancer";
        public override string Quit => "Quitter";
        public override string Rematch => "Revanche";
        public override string PlayAgain => "Rejouer";

        // ---- HUD ----
        public override string Scoreboard => "CLASSEMENT";
        public override string Opponent => "Adversaire";
        public override string Bot => "Bot";
        public override string PreparingIsland => "Préparation de l'île…";
        public override string Go => "GO !";
        public override string RoundWon => "TU GAGNES LA MANCHE";
        public override string RoundLost => "L'ADVERSAIRE GAGNE LA MANCHE";
        public override string RoundDraw => "MANCHE NULLE";
        public override string Victory => "VICTOIRE";
        public override string Defeat => "DÉFAITE";
        public override string GameOver => "PARTIE TERMINÉE";
        public override string Kill => "KILL";
        public override string Eliminated => "ÉLIMINÉ";

        public override string PlayerWins(string name) => $"{name.ToUpperInvariant()} GAGNE";

        // ---- Ladder ----
        public override string FinalLevel => "NIVEAU FINAL : couteau";
        public override string LevelUp(int level, string weapon) => $"NIVEAU {level} : {weapon}";

        // ---- Titles ----
        public override string Rounds(int count) => count > 1 ? $"{count} manches" : $"{count} manche";
        public override string RoundKit(int round, string kit) => $"Manche {round}  ·  Kit : {kit}";
        public override string RoundClockKit(int round, string clock, string kit) => $"Manche {round}  ·  {clock}  ·  Kit : {kit}";
        public override string ClockKit(string clock, string kit) => $"{clock}  ·  Kit : {kit}";
        public override string LevelScore(int level) => $"niveau {level}";
        public override string LocalAndLeader(string localScore, string leaderName, string leaderScore) =>
            $"Toi : {localScore}  ·  Leader : {leaderName} {leaderScore}";
        public override string LevelLine(int level, int levels, string weapon, string? next) => next is null
            ? $"Niveau {level}/{levels} : couteau, un kill pour gagner"
            : $"Niveau {level}/{levels} : {weapon}, ensuite {next}";
        public override string DeathmatchRow(int rank, string name, int kills, int deaths) =>
            $"{rank}. {name} — {kills} kills / {deaths} morts";
        public override string GunGameRow(int rank, string name, int level, int kills) =>
            $"{rank}. {name} — niveau {level} — {kills} kills";

        // ---- Weapon options ----
        public override string Bare => "nu";
        public override string Laser => "laser";
        public override string ExtendedMag => "chargeur étendu";
        public override string Sharpness(int level) => $"affûtage {level}";
        public override string AmmoLevel(int level) => $"munitions niv. {level}";
        public override string QuiverLevel(int level) => $"carquois niv. {level}";

        // ---- Flow errors ----
        public override string MatchImpossible(string error) => $"{error} — partie impossible, retourne au menu";
        public override string OpponentWithoutMod => "Ton adversaire n'a pas le mod Combat Modes";
        public override string PlayerWithoutMod(string name) => name + " n'a pas le mod Combat Modes";
        public override string LobbyUnavailable => "Ce salon n'est plus disponible, relance une partie rapide";
        public override string LobbyOtherGameVersion => "Ce salon utilise une autre version du jeu";
        public override string SteamRefusedLobby => "Steam a refusé la création du salon";
        public override string NoValidKits => "Aucun kit d'armes valide dans htf.combatmodes.cfg (voir le log)";
        public override string InvalidLadder =>
            "Échelle d'armes invalide dans htf.combatmodes.cfg (2 niveaux minimum, le dernier doit être knife)";
        public override string Position(string coordinates) => "Position : " + coordinates;
    }
}
