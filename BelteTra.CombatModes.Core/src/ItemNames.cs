/*
 * Turns an object name into an item key: "Knife (Clone)" becomes "knife".
 */
namespace BelteTra.CombatModes.Core;

public static class ItemNames
{
    public static string KeyOf(string objectName) =>
        objectName.Replace("(Clone)", "").Replace(" ", "").Trim().ToLowerInvariant();
}
