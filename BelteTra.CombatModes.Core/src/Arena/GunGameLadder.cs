/*
 * Holds the ordered weapon list for gun game. Parse and KeepAvailable both pass through Validate,
 * which returns null unless there are at least two levels and the last is "knife". KitAt turns a
 * player level into the kit to equip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteTra.CombatModes.Core.Arena;

/// <summary>Escada do gun game. O último nível é sempre a faca.</summary>
public sealed record GunGameLadder(IReadOnlyList<string> Weapons)
{
    public const string FinalWeapon = "knife";
    private const int MinLevels = 2;

    public int LastLevel => Weapons.Count - 1;

    /// <summary>Entrada do usuário: nomes entre ';'; espaços e maiúsculas são ignorados.</summary>
    public static GunGameLadder? Parse(string text, out string error)
    {
        // Spaces are removed everywhere, not only trimmed, and empty entries are dropped. For
        // example, " Sniper Rifle;;KNIFE" becomes ["sniperrifle", "knife"].
        var weapons = (text ?? "").Split(';')
            .Select(w => w.Replace(" ", "").Trim().ToLowerInvariant())
            .Where(w => w.Length > 0).ToList();
        return Validate(weapons, out error);
    }

    /// <summary>Mantém só os nomes que o servidor confirma; o resto vira aviso.</summary>
    public GunGameLadder? KeepAvailable(Func<string, bool> exists, out IReadOnlyList<string> missing)
    {
        // Each missing name is reported once, though the ladder may repeat it. If "knife" itself
        // is missing, or fewer than two names survive, the result is null.
        missing = Weapons.Where(w => !exists(w)).Distinct().ToList();
        return Validate(Weapons.Where(exists).ToList(), out _);
    }

    public Kit KitAt(int level)
    {
        // Out-of-range levels are clamped, so -1 gives level 0 and 99 gives LastLevel.
        int l = Math.Max(0, Math.Min(level, LastLevel));
        string w = Weapons[l];
        // Every level except the last also carries the knife. For example, level 0 of
        // sniperrifle;knife yields Kit "sniperrifle+knife".
        string[] items = l == LastLevel ? new[] { w } : new[] { w, FinalWeapon };
        return new Kit(string.Join("+", items), items);
    }

    private static GunGameLadder? Validate(List<string> weapons, out string error)
    {
        if (weapons.Count < MinLevels)
        {
            error = $"at least {MinLevels} levels required";
            return null;
        }
        if (weapons[^1] != FinalWeapon)
        {
            error = $"the last level must be {FinalWeapon}";
            return null;
        }
        error = "";
        return new GunGameLadder(weapons);
    }
}
