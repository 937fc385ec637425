// Stand-in for the host game's players (Player, PlayerManager, vitals, dying, inventory, holding,
// journal), written for the Combat Modes plugin's host here.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public static class PlayerManager
{
    /// <summary>Every live player of the world.</summary>
    public static List<Player> Players { get; } = new();

    public static List<Player> AlivePlayers => Players.Where(p => p != null && !p.Dying.IsDead).ToList();
}

public class Player : MonoBehaviour
{
    public const float EyeHeight = 1.7f;

    public static Player LocalPlayer { get; internal set; }

    public ulong SteamID;
    public string SteamName;
    public PlayerVitals Vitals;
    public PlayerDying Dying;
    public PlayerInventory Inventory;
    public PlayerHolding Holding;
    public PlayerThinking Thinking;

    /// <summary>The camera, at head height; its forward is where the player faces.</summary>
    public Transform CamObject;

    /// <summary>Despawned this frame: his object goes at the end of it.</summary>
    internal bool Despawned;

    public Transform Transform => transform;

    /// <summary>True while a game screen (journal, pause) takes the local player's inputs.</summary>
    public bool BlockInputs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => PauseManager.IsPaused || (Thinking != null && Thinking.IsOpen);
    }

    internal void Setup(ulong steamId, string steamName, bool local)
    {
        SteamID = steamId;
        SteamName = steamName;
        var cam = new GameObject("CamObject");
        cam.transform.SetParent(transform, false);
        cam.transform.localPosition = Vector3.up * EyeHeight;
        CamObject = cam.transform;
        Vitals = gameObject.AddComponent<PlayerVitals>();
        Dying = gameObject.AddComponent<PlayerDying>();
        Inventory = gameObject.AddComponent<PlayerInventory>();
        Holding = gameObject.AddComponent<PlayerHolding>();
        Vitals.Init(this);
        Dying.Init(this);
        Holding.Init(this);
        if (local)
        {
            cam.AddComponent<PlayerCamera>();
            Thinking = gameObject.AddComponent<PlayerThinking>();
        }
    }

    /// <summary>Puts the player (and his camera) at a position, facing yaw degrees.</summary>
    internal void Place(Vector3 position, float yaw)
    {
        transform.position = position;
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
    }

    private void OnDestroy()
    {
        PlayerManager.Players.Remove(this);
        if (LocalPlayer == this) LocalPlayer = null;
    }
}

public class PlayerVitals : MonoBehaviour
{
    public const int MaxHealth = 100;

    private Player _player;

    public int Health { get; private set; } = MaxHealth;

    internal void Init(Player player) => _player = player;

    internal void SetHealth(int health) => Health = health;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(int damage)
    {
        if (_player.Dying.IsDead || damage <= 0) return;
        Health = Mathf.Max(0, Health - damage);
        GameLog.Print($"{_player.SteamName} took {damage} damage, {Health} health left");
        if (Health == 0) _player.Dying.ServerDie();
    }

    /// <summary>Back to the starting state: full health and alive. Destroys nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerResetVitals()
    {
        bool wasDead = _player.Dying.IsDead;
        Health = MaxHealth;
        _player.Dying.SetAlive();
        GameLog.Print($"{_player.SteamName} vitals reset{(wasDead ? ", revived" : "")} ({Health} health)");
        if (_player == Player.LocalPlayer && DeathUI.Instance != null) DeathUI.Instance.ToggleDeathUI(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(int amount)
    {
        if (_player.Dying.IsDead || amount <= 0) return;
        Health = Mathf.Min(MaxHealth, Health + amount);
        GameLog.Print($"{_player.SteamName} healed to {Health}");
    }
}

public class PlayerDying : MonoBehaviour
{
    private Player _player;

    public bool IsDead { get; private set; }

    /// <summary>The corpse left by the last death, or null.</summary>
    public Item DeadPlayer { get; private set; }

    internal void Init(Player player) => _player = player;

    internal void SetAlive() => IsDead = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerDie()
    {
        if (IsDead) return;
        IsDead = true;
        _player.Vitals.SetHealth(0);
        var corpse = new GameObject($"Corpse of {_player.SteamName}");
        if (GameWorld.Root != null) corpse.transform.SetParent(GameWorld.Root.transform, true);
        corpse.transform.position = _player.transform.position;
        DeadPlayer = corpse.AddComponent<Item>();
        GameLog.Print($"{_player.SteamName} died");
        if (_player == Player.LocalPlayer && DeathUI.Instance != null) DeathUI.Instance.ToggleDeathUI(true);
    }

    /// <summary>The local player's give-up click on the death screen: asks the server for a respawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MouseClick()
    {
        if (!IsDead || Server.Instance == null) return;
        GameLog.Print($"{_player.SteamName} gave up");
        Server.Instance.RespawnPlayer(_player);
    }
}

public class PlayerInventory : MonoBehaviour
{
    /// <summary>Items by bag slot; a slot may hold null.</summary>
    public Dictionary<byte, Item> _items = new();
}

public class PlayerHolding : MonoBehaviour
{
    private Player _player;
    private Item _selected;

    internal void Init(Player player) => _player = player;

    /// <summary>The selected item while it is still in the bag, else the first item by slot.</summary>
    public Item HeldItem
    {
        get
        {
            var items = _player.Inventory._items;
            if (Usable(_selected) && items.ContainsValue(_selected)) return _selected;
            return items.OrderBy(e => e.Key).Select(e => e.Value).FirstOrDefault(Usable);
        }
    }

    internal void Hold(Item item) => _selected = item;

    private static bool Usable(Item item) => item != null && !item.IsDestroying;
}

/// <summary>The local player's journal, opened with J.</summary>
public class PlayerThinking : MonoBehaviour
{
    public bool IsOpen { get; private set; }

    private void Update()
    {
        if (Keyboard.current[Key.J].wasPressedThisFrame) ThinkingInput();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ThinkingInput()
    {
        if (IsOpen)
        {
            IsOpen = false;
            GameLog.Print("journal closed");
        }
        else if (Player.LocalPlayer != null && !Player.LocalPlayer.BlockInputs)
        {
            IsOpen = true;
            GameLog.Print("journal opened");
        }
    }
}
