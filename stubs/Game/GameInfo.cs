// Stand-in for the host game's GameInfo (item catalogue, UI colours, player input), written for the
// Combat Modes plugin's host here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameInfo : MonoBehaviour
{
    public static Color RedColor = new(0.86f, 0.24f, 0.2f, 1f);
    public static Color GreenColor = new(0.3f, 0.78f, 0.35f, 1f);
    public static Color OrangeColor = new(0.95f, 0.6f, 0.15f, 1f);

    private static readonly Dictionary<string, Item> Spawnables = new();
    private static Transform _templates;

    public static PlayerInput Input { get; private set; }

    /// <summary>The catalogue's item for a key ("Assault Rifle", "assaultrifle"), or null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Item GetSpawnable(string key)
    {
        if (key == null) return null;
        return Spawnables.TryGetValue(KeyOf(key), out var item) && item != null ? item : null;
    }

    internal static bool Built => _templates != null;

    internal static bool IsTemplate(Item item) => _templates != null && item.transform.parent == _templates;

    /// <summary>The catalogue key of an item or object name: "Assault Rifle(Clone)" is "assaultrifle".</summary>
    internal static string KeyOf(string name) => name.Replace("(Clone)", "").Replace(" ", "").Trim().ToLowerInvariant();

    /// <summary>Builds the catalogue: inactive templates under a hidden holder, and the input actions.</summary>
    internal static void Build()
    {
        var go = new GameObject("GameInfo");
        DontDestroyOnLoad(go);
        go.AddComponent<GameInfo>();
        Input = go.AddComponent<PlayerInput>();
        Input.actions = new InputActionAsset(new InputAction("PlayerTab", Key.Tab), new InputAction("Journal", Key.J));

        var holder = new GameObject("Item Catalogue");
        holder.SetActive(false);
        holder.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(holder);
        _templates = holder.transform;
        Spawnables.Clear();
        AddWeapon("Pistol", new[] { "Red Dot" }, new[] { "Suppressor" }, 2, 0, 12, 18, true);
        AddWeapon("Shotgun", new string[0], new[] { "Choke" }, 3, 0, 6, 6, false);
        AddWeapon("SMG", new[] { "Red Dot", "Holographic" }, new[] { "Suppressor" }, 2, 0, 30, 45, true);
        AddWeapon("Assault Rifle", new[] { "Red Dot", "Holographic", "2x Scope" }, new[] { "Suppressor", "Compensator" }, 3, 0, 30, 40, true);
        AddWeapon("Sniper Rifle", new[] { "4x Scope", "8x Scope" }, new[] { "Suppressor" }, 2, 0, 5, 8, false);
        AddWeapon("Bow", new string[0], new string[0], 0, 3, 1, 1, false);
        var knife = Template<Melee>("Knife");
        knife.Setup(new[] { new SharpnessUpgrade(), new SharpnessUpgrade(), new SharpnessUpgrade() });
        Template<Item>("Rope");
        Template<Item>("Bandage");
    }

    private static void AddWeapon(string name, string[] sights, string[] barrels, int bulletLevels, int quiverLevels,
        int magSize, int extendedMagSize, bool laser)
    {
        var weapon = Template<Weapon>(name);
        weapon.Attachments = weapon.gameObject.AddComponent<Attachments>();
        weapon.Attachments.Setup(sights, barrels, bulletLevels, quiverLevels, magSize, extendedMagSize, laser);
        weapon.Reload();
    }

    private static T Template<T>(string name) where T : Item
    {
        var go = new GameObject(name);
        go.transform.SetParent(_templates, false);
        var item = go.AddComponent<T>();
        Spawnables[KeyOf(name)] = item;
        return item;
    }
}
