using BelteTra.CombatModes.Core;
using UnityEngine;

namespace BelteTra.CombatModes.Ui.Native
{
    /// <summary>
    /// Base for everything we draw ourselves. Each screen owns a layer under the mod canvas,
    /// shows it only when it should, and rebuilds its content when the state changes.
    /// </summary>
    internal abstract class NativeScreen : MonoBehaviour
    {
        private RectTransform _layer;
        private string _key = "";

        /// <summary>Is this screen on display for the combat screen reached ?</summary>
        protected abstract bool ShouldShow(CombatScreen screen);

        /// <summary>Anything that changes must change this, to trigger a rebuild.</summary>
        protected abstract string Key();

        /// <summary>Draw into the layer — called once per distinct Key.</summary>
        protected abstract void Build(RectTransform layer);

        /// <summary>Per-frame updates that do not need a rebuild (timers, for instance).</summary>
        protected virtual void Tick() { }

        /// <summary>True for a screen that must stay visible while the game is paused.</summary>
        protected virtual bool ShowsDuringPause => false;

        private void Update()
        {
            // Any failing condition hides the layer and clears the key, so the next time it shows
            // the content is built afresh.
            if (!GameUiKit.HudReady || !CombatUiState.InCombat || !ShouldShow(CombatUiState.Screen)
                || (!ShowsDuringPause && PauseManager.IsPaused))
            {
                if (_layer != null && _layer.gameObject.activeSelf) _layer.gameObject.SetActive(false);
                _key = "";
                return;
            }

            // The layer is named after the concrete screen type, giving one layer per screen.
            if (_layer == null) _layer = ModCanvas.Layer(GetType().Name);
            if (!_layer.gameObject.activeSelf) _layer.gameObject.SetActive(true);

            try
            {
                string key = Key();
                // A rebuild only happens when the key changes; Tick still runs every frame.
                if (key != _key)
                {
                    Clear(_layer);
                    Build(_layer);
                    _key = key;
                }
                Tick();
            }
            catch (System.Exception error)
            {
                // A UI bug must never take the game with it.
                CombatModesPlugin.Log.LogError($"Screen {GetType().Name} : {error}");
                // Clearing the key makes the next frame retry the build instead of keeping a
                // half-built layer.
                _key = "";
            }
        }

        private static void Clear(RectTransform layer)
        {
            foreach (Transform child in layer)
            {
                // Destroy only takes effect at the end of the frame, so children are deactivated
                // first to keep them from being drawn beside the new content.
                child.gameObject.SetActive(false);
                Object.Destroy(child.gameObject);
            }
        }
    }
}
