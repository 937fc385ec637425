using System;
using BelteTra.CombatModes.Core;
using BelteTra.CombatModes.Core.Arena;
using TMPro;
using UnityEngine;

namespace BelteTra.CombatModes.Ui.Native;

/// <summary>
/// Native combat HUD for duel and arena: the scoreboard, the round clock, the
/// kit name, the live controller loadout, a per-second pulsing countdown and a
/// big banner at every phase change.
/// </summary>
internal sealed class CombatHud : NativeScreen
{
    const float BannerSeconds = 2f;
    const float BannerFade = 0.5f;
    const float CountdownPulse = 0.35f;

    TextMeshProUGUI? _top, _sub, _loadout, _countdown, _banner;
    DuelPhase? _lastDuelPhase;
    ArenaWire? _lastArena;
    float _bannerUntil;

    /// <summary>
    /// Hidden in every other screen, including None outside combat.
    /// </summary>
    protected override bool ShouldShow(CombatScreen screen)
        => screen is CombatScreen.Countdown or CombatScreen.Fight;

    /// <summary>
    /// Different keys for duel and arena, presumably so each builds its own layout.
    /// </summary>
    protected override string Key() => CombatUiState.IsDuel ? "duel" : "arena";

    protected override void Build(RectTransform layer)
    {
        // HUD panel anchored top-center (uncontrolled: fixed position).
        var panel = GameUiKit.Panel(layer, new Vector2(820, 150)).rectTransform;
        panel.anchorMin = new Vector2(0.5f, 1);
        panel.anchorMax = new Vector2(0.5f, 1);
        panel.pivot = new Vector2(0.5f, 1);
        panel.anchoredPosition = new Vector2(0, -16);

        _top = GameUiKit.Label(panel, "", 32, GameUiKit.TextColor);
        GameUiKit.Fit(_top, 44);
        _sub = GameUiKit.Label(panel, "", 24, GameUiKit.TextColor);
        GameUiKit.Fit(_sub, 32);
        _loadout = GameUiKit.Label(panel, "", 18, GameUiKit.TextColor);
        GameUiKit.Fit(_loadout, 26);

        // Centered countdown and phase banner over the whole layer.
        _countdown = Centered(layer, 160, 0);
        // Banner sits 160 units above the countdown so the two never overlap.
        _banner = Centered(layer, 64, 160);
    }

    static TextMeshProUGUI Centered(RectTransform layer, float size, float y)
    {
        var label = GameUiKit.Label(layer, "", size, GameUiKit.TextColor);
        label.rectTransform.sizeDelta = new Vector2(1400, size * 1.5f);
        label.rectTransform.anchoredPosition = new Vector2(0, y);
        return label;
    }

    protected override void Tick()
    {
        // null only between Build and the first frame; never throw in a MonoBehaviour.
        if (_top == null || _sub == null || _loadout == null || _countdown == null || _banner == null) return;

        if (CombatUiState.IsDuel) TickDuel();
        else TickArena();

        // The loadout can change without a new wire; read it every frame.
        _loadout.text = CombatControllers.LoadoutText;

        TickCountdown();
        TickBanner();
    }

    void TickDuel()
    {
        var wire = CombatSession.Display;
        if (wire == null) return;
        var side = CombatSession.LocalSide;
        _top.text = HudFormatter.ScoreLine(wire, side, CombatUiState.NameOf(CombatUiState.LocalId), CombatUiState.OpponentName);
        _sub.text = Lang.Text.RoundClockKit(wire.Round, HudFormatter.Clock(CombatUiState.Remaining()), wire.KitName);

        // Banners fire only on a phase change, so one RoundEnd phase shows the banner once however
        // many wires arrive.
        if (wire.Phase == _lastDuelPhase) return;
        if (wire.Phase == DuelPhase.RoundEnd)
            ShowBanner(HudFormatter.RoundBanner(Lang.Text, wire, side), HudFormatter.RoundTone(wire, side));
        // GO only after a countdown, not when Fighting follows some other phase.
        if (wire.Phase == DuelPhase.Fighting && _lastDuelPhase == DuelPhase.Countdown)
            ShowBanner(Lang.Text.Go, BannerTone.Neutral);
        _lastDuelPhase = wire.Phase;
    }

    void TickArena()
    {
        var wire = CombatSession.ArenaDisplay;
        if (wire == null) return;
        _top.text = ArenaHudFormatter.TopLine(Lang.Text, wire, CombatUiState.LocalId, CombatUiState.NameOf);
        _sub.text = ArenaHudFormatter.SubLine(Lang.Text, wire, CombatUiState.LocalId, CombatUiState.Remaining());

        // Arena wires are compared by reference: each new wire object is one update, so the banner
        // logic runs once per received wire.
        if (ReferenceEquals(wire, _lastArena)) return;
        if (wire.Phase == ArenaPhase.Playing && _lastArena?.Phase == ArenaPhase.Countdown)
            ShowBanner(Lang.Text.Go, BannerTone.Neutral);
        else if (ArenaHudFormatter.BannerFor(Lang.Text, _lastArena, wire, CombatUiState.LocalId) is var (text, tone))
            ShowBanner(text, tone);
        _lastArena = wire;
    }

    /// <summary>Pulse and alpha driven by the fractional second of Remaining().</summary>
    void TickCountdown()
    {
        if (CombatUiState.Screen != CombatScreen.Countdown)
        {
            _countdown.text = "";
            return;
        }
        // Waiting for the island to load shows a steady text instead of a number.
        var settling = CombatUiState.IsDuel
            ? CombatSession.Display?.Phase == DuelPhase.Preparing
            : CombatSession.ArenaDisplay?.Phase == ArenaPhase.Preparing;
        if (settling)
        {
            _countdown.text = $"<size=50%>{Lang.Text.PreparingIsland}</size>";
            _countdown.transform.localScale = Vector3.one;
            _countdown.alpha = 1f;
            return;
        }
        var remaining = CombatUiState.Remaining();
        // Fractional second, 0 to 1. Example: 2.7 s left gives 0.7, so scale 1.245 and alpha 0.82;
        // both shrink toward the next whole second.
        var frac = (float)(remaining - Math.Floor(remaining));
        _countdown.text = HudFormatter.CountdownNumber(remaining).ToString();
        _countdown.transform.localScale = Vector3.one * (1f + CountdownPulse * frac);
        _countdown.alpha = 0.4f + 0.6f * frac;
    }

    void ShowBanner(string text, BannerTone tone)
    {
        _banner.text = text;
        _banner.color = ToneColors.Of(tone);
        // A new banner replaces the old one and restarts its two seconds.
        _bannerUntil = Time.time + BannerSeconds;
    }

    /// <summary>Hold then fade out the phase banner opened by <see cref="ShowBanner"/>.</summary>
    void TickBanner()
    {
        var left = _bannerUntil - Time.time;
        // Full alpha until the last 0.5 s, then a linear fade. Example: 0.25 s left gives alpha
        // 0.5.
        _banner.alpha = left <= 0f ? 0f : Mathf.Clamp01(left / BannerFade);
    }
}
