/*
 * Shows CombatSession.Notice in one orange label near the top of the screen while the current time
 * has not passed NoticeUntil and the text is not empty, including while the game is paused. The
 * constant key means the label is built once each time the screen appears, and Tick copies the
 * current text into it every frame instead of triggering a rebuild.
 */
using BelteTra.CombatModes.Core;
using TMPro;
using UnityEngine;

namespace BelteTra.CombatModes.Ui.Native
{
    /// <summary>The transient notices at the top of the screen, shown even while the game is paused.</summary>
    internal sealed class NoticeScreen : NativeScreen
    {
        private TextMeshProUGUI _label;

        protected override bool ShouldShow(CombatScreen screen) =>
            Time.time <= CombatSession.NoticeUntil && CombatSession.Notice.Length > 0;

        protected override bool ShowsDuringPause => true;

        protected override string Key() => "notice";

        protected override void Build(RectTransform layer)
        {
            _label = GameUiKit.Label(layer, "", 28f, GameInfo.OrangeColor);

            RectTransform rect = _label.rectTransform;
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(1400f, 50f);
            // Anchored at the top centre and moved 180 units down from the top edge.
            rect.anchoredPosition = new Vector2(0f, -180f);
        }

        protected override void Tick()
        {
            if (_label != null) _label.text = CombatSession.Notice;
        }
    }
}
