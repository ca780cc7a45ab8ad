/*
 * Holds the persisted display settings in memory, mirrors every change to PlayerPrefs, and pushes
 * values into Unity's UI panels, screen mode, quality settings and URP asset. Each public setter
 * clamps or checks its input and returns early on no change. Otherwise it stores the value, saves
 * it, applies it, then raises its event, so listeners only hear about real changes. The
 * constructor loads from PlayerPrefs but applies nothing; ApplyAll must be called for stored
 * values to take effect.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

namespace UIOverhaul.Settings
{
    /// <summary>
    /// Owns the user's persistent display settings — UI scale, resolution,
    /// shadows and the origin marker. Values are stored in PlayerPrefs and
    /// read back through this singleton.
    /// </summary>
    public class SettingsService
    {
        private const string KeyUiScale     = "settings.uiScale";
        private const string KeyResWidth    = "settings.resolutionWidth";
        private const string KeyResHeight   = "settings.resolutionHeight";
        private const string KeyResRefresh  = "settings.refreshRate";
        private const string KeyShadows     = "settings.shadows";
        private const string KeyOriginMarker = "settings.originMarker";

        private const float DefaultUiScale = 1.0f;
        public  const float MinUiScale     = 0.4f;
        public  const float MaxUiScale     = 1.5f;

        private static SettingsService _instance;

        /// <summary>
        /// Created on first access, and the constructor's Load runs then; not guarded for use from
        /// several threads.
        /// </summary>
        public static SettingsService Instance => _instance ?? (_instance = new SettingsService());

        public event System.Action<float>        OnUiScaleChanged;
        public event System.Action<int,int,int>  OnResolutionChanged; // width, height, refreshRate
        public event System.Action<bool>         OnShadowsChanged;
        public event System.Action<bool>         OnShowOriginMarkerChanged;

        public float UiScale          => _uiScale;
        public int   ResolutionWidth  => _resWidth;
        public int   ResolutionHeight => _resHeight;
        public int   RefreshRate      => _refreshRate;
        public bool  ShadowsEnabled   => _shadowsEnabled;
        public bool  ShowOriginMarker => _showOriginMarker;

        private float _uiScale          = DefaultUiScale;
        private int   _resWidth;
        private int   _resHeight;
        private int   _refreshRate;
        private bool  _shadowsEnabled   = true;
        private bool  _showOriginMarker = true;

        // Captured on first ApplyShadows call and never overwritten, so the
        // pipeline asset's authored shadow distance is always recoverable no
        // matter how many times the user toggles shadows off and back on.
        private float _originalShadowDistance = -1f;

        private SettingsService()
        {
            Load();
        }

        private void Load()
        {
            // A stored value outside 0.4 to 1.5, for example 3.0, is clamped to 1.5 on load,
            // though PlayerPrefs keeps the raw 3.0 until the next save.
            _uiScale = Mathf.Clamp(PlayerPrefs.GetFloat(KeyUiScale, DefaultUiScale), MinUiScale, MaxUiScale);
            // With nothing saved, the resolution defaults to the display's current mode, rounded
            // to whole hertz (59.94 becomes 60).
            _resWidth    = PlayerPrefs.GetInt(KeyResWidth,  Screen.currentResolution.width);
            _resHeight   = PlayerPrefs.GetInt(KeyResHeight, Screen.currentResolution.height);
            _refreshRate = PlayerPrefs.GetInt(KeyResRefresh, Mathf.RoundToInt((float)Screen.currentResolution.refreshRateRatio.value));
            // Booleans are stored as ints: any non-zero value reads as true, and a missing key
            // defaults to on.
            _shadowsEnabled = PlayerPrefs.GetInt(KeyShadows, 1) != 0;
            _showOriginMarker = PlayerPrefs.GetInt(KeyOriginMarker, 1) != 0;
        }

        // Applies the persisted UI scale, resolution and shadow settings.
        public void ApplyAll()
        {
            // The origin marker is left out because it has nothing to apply.
            ApplyUiScale();
            ApplyResolution();
            ApplyShadows();
        }

        // ------------------------------------------------------------------
        // Show origin marker — pure UI state (no rendering change), so there
        // is nothing to re-apply on startup beyond Load().
        // ------------------------------------------------------------------

        public void SetShowOriginMarker(bool value)
        {
            if (_showOriginMarker == value) return;
            _showOriginMarker = value;
            PlayerPrefs.SetInt(KeyOriginMarker, value ? 1 : 0);
            OnShowOriginMarkerChanged?.Invoke(value);
        }

        // ------------------------------------------------------------------
        // UI scale — sets PanelSettings.scale on every UIDocument in the app,
        // which scales the entire rendered UI uniformly regardless of each
        // element's own font size or spacing values.
        // ------------------------------------------------------------------

        public void SetUiScale(float value)
        {
            value = Mathf.Clamp(value, MinUiScale, MaxUiScale);
            // Approximate compare, so tiny float differences, such as from the slider, don't
            // re-save or re-broadcast.
            if (Mathf.Approximately(_uiScale, value)) { ApplyUiScale(); return; }
            _uiScale = value;
            PlayerPrefs.SetFloat(KeyUiScale, value);
            ApplyUiScale();
            OnUiScaleChanged?.Invoke(value);
        }

        /// <summary>
        /// Live-applies a UI scale without persisting or broadcasting
        /// OnUiScaleChanged. Documents using <paramref name="excludePanel"/>
        /// keep their current scale, so the panel showing the preview doesn't
        /// shift while it is being adjusted.
        /// </summary>
        public void PreviewUiScale(float value, PanelSettings excludePanel = null)
        {
            value = Mathf.Clamp(value, MinUiScale, MaxUiScale);
            // Does not touch _uiScale, so UiScale keeps reporting the persisted value during a
            // preview.
            ApplyUiScaleToAll(value, excludePanel);
        }

        private void ApplyUiScale()
        {
            ApplyUiScaleToAll(_uiScale, null);
        }

        private static void ApplyUiScaleToAll(float value, PanelSettings excludePanel)
        {
            // Includes inactive objects, so hidden documents already carry the scale when they are
            // shown. Documents sharing one PanelSettings asset are set once per document, all to
            // the same value.
            foreach (var doc in Object.FindObjectsByType<UIDocument>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (doc == null || doc.panelSettings == null) continue;
                // Skips every document that references the excluded PanelSettings, not just one
                // document.
                if (excludePanel != null && doc.panelSettings == excludePanel) continue;
                doc.panelSettings.scale = value;
            }
        }

        // ------------------------------------------------------------------
        // Resolution — keeps the current fullscreen mode and switches the
        // display size. No-op when the screen already has the requested size.
        // ------------------------------------------------------------------

        public void SetResolution(int width, int height, int refreshRate)
        {
            // Non-positive sizes are rejected before anything is stored.
            if (width <= 0 || height <= 0) return;
            if (_resWidth == width && _resHeight == height && _refreshRate == refreshRate) return;

            _resWidth    = width;
            _resHeight   = height;
            _refreshRate = refreshRate;
            PlayerPrefs.SetInt(KeyResWidth,  width);
            PlayerPrefs.SetInt(KeyResHeight, height);
            PlayerPrefs.SetInt(KeyResRefresh, refreshRate);
            ApplyResolution();
            OnResolutionChanged?.Invoke(width, height, refreshRate);
        }

        private void ApplyResolution()
        {
            // The size comparison ignores refresh rate, so a change that differs only in hertz is
            // stored but not applied while the screen size already matches.
            if (_resWidth <= 0 || _resHeight <= 0) return;
            if (Screen.width == _resWidth && Screen.height == _resHeight) return;

            // Max(1, ...) keeps the numerator valid if a zero or negative rate was stored.
            Screen.SetResolution(_resWidth, _resHeight, Screen.fullScreenMode,
                new RefreshRate { numerator = (uint)Mathf.Max(1, _refreshRate), denominator = 1u });
        }

        // ------------------------------------------------------------------
        // Shadows — sets the quality-level shadow mode and, if the project's
        // URP asset is active, the pipeline-level shadow distance.
        // ------------------------------------------------------------------

        public void SetShadows(bool enabled)
        {
            if (_shadowsEnabled == enabled) return;
            _shadowsEnabled = enabled;
            PlayerPrefs.SetInt(KeyShadows, enabled ? 1 : 0);
            ApplyShadows();
            OnShadowsChanged?.Invoke(enabled);
        }

        private void ApplyShadows()
        {
            // The quality-level shadow switch is always set, even when URP is not the active
            // pipeline.
            QualitySettings.shadows = _shadowsEnabled ? UnityEngine.ShadowQuality.All : UnityEngine.ShadowQuality.Disable;

            // Captured once and reused across every toggle so re-enabling
            // shadows restores the authored distance rather than ratcheting.
            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                if (_originalShadowDistance < 0f)
                    _originalShadowDistance = urp.shadowDistance;
                // Zero distance turns URP shadows off. Re-enabling restores the captured distance:
                // for example, an authored distance of 50 is captured, set to 0, then back to 50.
                urp.shadowDistance = _shadowsEnabled ? _originalShadowDistance : 0f;
            }
        }
    }
}
