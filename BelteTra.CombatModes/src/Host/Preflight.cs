using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using static BelteTra.CombatModes.Ui.Lang;

namespace BelteTra.CombatModes.Host;

/// <summary>Validation côté hôte avant la partie : les kits qui nomment un objet inconnu sont retirés avec
/// un WARN, et un index d'île qui n'est pas une île principale est ramené à l'île 0.</summary>
internal static class Preflight
{
    public static bool TryValidate(DuelSettings settings, out DuelSettings validated, out string error)
    {
        // The input settings are handed back even on failure, so out parameters are always set.
        validated = settings;

        if (!TryKits(settings, out var kits, out error))
        {
            return false;
        }

        var (island, islands) = ValidIslands(settings);

        // Kits, chosen island and rotation list are all replaced by their checked versions in one
        // new settings record.
        validated = settings.WithKits(kits) with { IslandIndex = island, Islands = islands };
        return true;
    }

    /// <summary>Arène : l'échelle ou l'unique duel du menu doivent tenir. Le gun game ne lit
    /// pas les kits, un kit caduc n'y bloque donc rien.</summary>
    public static bool TryValidateArena(ArenaSettings arena, DuelSettings duel, GameMode mode,
        out ArenaSettings validated, out string error)
    {
        validated = arena;

        // Gun game still goes on when no kit is valid; it then receives the empty filtered kit
        // list.
        if (!TryKits(duel, out var kits, out error) && mode != GameMode.GunGame)
        {
            return false;
        }

        var ladder = arena.Ladder.KeepAvailable(GameActions.ItemExists, out var unknown);
        foreach (var weapon in unknown)
        {
            CombatModesPlugin.Log.LogWarning($"Unknown ladder weapon, removed : {weapon}");
        }

        // A null ladder means nothing usable is left after dropping unknown weapons, which blocks
        // the arena start.
        if (ladder is null)
        {
            error = Text.InvalidLadder;
            CombatModesPlugin.Log.LogError(error);
            return false;
        }

        var (_, validIslands) = ValidIslands(duel);
        // RandomUpgrades comes from the duel settings, so that menu choice overrides the arena
        // value.
        validated = arena with { Ladder = ladder, Kits = kits, Islands = validIslands, RandomUpgrades = duel.RandomUpgrades };
        error = "";
        return true;
    }

    private static bool TryKits(DuelSettings settings, out IReadOnlyList<Kit> kits,
        out string error)
    {
        kits = KitFilter.KeepAvailable(settings.Kits, GameActions.ItemExists, out var unknown);
        foreach (var item in unknown)
        {
            CombatModesPlugin.Log.LogWarning($"Unknown kit item, kit ignored : {item}");
        }

        if (kits.Count == 0)
        {
            error = Text.NoValidKits;
            CombatModesPlugin.Log.LogError(error);
            return false;
        }

        error = "";
        return true;
    }

    /// <summary>L'île choisie doit être une île principale ; la rotation prend toutes les îles
    /// principales.</summary>
    private static (int Island, IReadOnlyList<int> Islands) ValidIslands(
        DuelSettings settings)
    {
        var island = settings.IslandIndex;
        if (!GameActions.IsMainIsland(island))
        {
            CombatModesPlugin.Log.LogWarning(
                $"IslandIndex={island} is not a main island, using island 0");
            // Island 0 is used as the fallback without asking whether it is itself a main island.
            island = 0;
        }

        // With rotation on, the list holds every main island, whatever island was chosen; with it
        // off, only the checked island.
        return (island, settings.IslandRotation ? GameActions.MainIslands() : new[] { island });
    }
}
