/*
 * Drives a modal settings panel that sits on its own UIDocument and edits values held by
 * SettingsService. UI scale is previewed live on every other panel while the user drags, and only
 * Apply persists it; Cancel, Escape, the close button and backdrop clicks all revert just that
 * preview. Resolution, shadows and origin-marker changes go straight to the service's setters, so
 * they are saved at once and Cancel does not undo them. Show must run before Cancel or Apply,
 * because it captures the scale at open time that both depend on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;

namespace UIOverhaul.Settings
{
    public class SettingsOverlay : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Also assigned in Awake, which Unity runs during AddComponent, so the getter's own
        /// assignment stores the same component again.
        /// </summary>
        private static SettingsOverlay _instance;
        private UIDocument              _doc;
        private VisualElement           _root;
        private bool                    _isVisible;

        private Slider             _scaleSlider;
        private IntegerField       _scaleField;
        private DropdownField      _resolutionDropdown;
        private Toggle             _shadowsToggle;
        private Toggle             _originMarkerToggle;

        private List<ResolutionOption> _resolutions;

        /// <summary>
        /// Scale in effect when Show ran; Cancel restores it.
        /// </summary>
        private float _openScale;
        /// <summary>
        /// Latest previewed scale, already clamped by ApplyScale; Apply persists it.
        /// </summary>
        private float _pendingScale;

        private struct ResolutionOption
        {
            public int    Width;
            public int    Height;
            public int    RefreshRate;
            public string Label;
        }

        /// <summary>
        /// Lazily creates a persistent GameObject carrying this component the first time it is
        /// read, so callers never need a scene-placed instance.
        /// </summary>
        public static SettingsOverlay Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SettingsOverlay]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SettingsOverlay>();
                }
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        private void Awake()
        {
            // A second copy destroys its whole GameObject and returns before building any UI, so
            // only the first instance ever owns a document.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            SetupUIDocument();
            BuildUI();

            // Theme sync is wired only if AppShell exists when Awake runs; a shell created later
            // is never subscribed to.
            if (AppShell.Instance != null)
            {
                SyncTheme(AppShell.Instance.CurrentTheme);
                AppShell.Instance.OnThemeChanged += SyncTheme;
            }

            // The panel starts hidden; only Show makes it visible.
            _root.style.display = DisplayStyle.None;
        }

        private void OnDestroy()
        {
            if (AppShell.Instance != null)
            {
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void Update()
        {
            // Escape is handled only while the panel is visible.
            if (_isVisible && Input.GetKeyDown(KeyCode.Escape))
            {
                Cancel();
            }
        }

        private void SyncTheme(ShellTheme theme)
        {
            // Any theme other than Light or Dark clears both classes, leaving the base stylesheet
            // rules in force.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark",  theme == ShellTheme.Dark);
        }

        // ------------------------------------------------------------------
        // Show / Hide / Cancel / Apply
        // ------------------------------------------------------------------

        public void Show()
        {
            // The overlay is registered before it is shown and unregistered after it is hidden.
            OverlayManager.Instance.Register(this);

            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;

            _openScale    = SettingsService.Instance.UiScale;
            _pendingScale = _openScale;

            // Controls are refreshed silently on every open, because values may have changed while
            // the panel was closed.
            ReadStateIntoUI();
        }

        public void Hide()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
            OverlayManager.Instance.Unregister(this);
        }

        public void Cancel()
        {
            // A live preview rescaled the whole app — snap it back if it changed.
            if (!Mathf.Approximately(_pendingScale, _openScale))
            {
                // The overlay's own panel is excluded here just as during the preview, so it is
                // never rescaled by the revert.
                SettingsService.Instance.PreviewUiScale(_openScale, _doc.panelSettings);
            }
            Hide();
        }

        public void Apply()
        {
            // Passes no panel to exclude, so the persisted scale also reaches this overlay's own
            // panel. If the value matches the stored scale, SetUiScale returns early and nothing
            // is reapplied.
            SettingsService.Instance.SetUiScale(_pendingScale);
            Hide();
        }

        void IDismissable.Dismiss() => Cancel();

        // ------------------------------------------------------------------
        // UI Build
        // ------------------------------------------------------------------

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            // The overlay owns its PanelSettings, which lets scale previews skip this one panel
            // without touching documents that share another asset.
            _doc.panelSettings = PanelSettingsFactory.CreateOwned(160);
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;
            // Either stylesheet may be missing from Resources; it is then skipped silently and the
            // elements fall back to default styling.
            var sheet = Resources.Load<StyleSheet>("AIRenderOverlay");
            if (sheet != null) _root.styleSheets.Add(sheet);
            var settingsSheet = Resources.Load<StyleSheet>("SettingsOverlay");
            if (settingsSheet != null) _root.styleSheets.Add(settingsSheet);

            var backdrop = new VisualElement();
            backdrop.AddToClassList("air-backdrop");
            backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                // Clicks on the panel bubble up to the backdrop, so only a click whose target is
                // the backdrop itself closes it.
                if (evt.target == backdrop) Cancel();
            });
            _root.Add(backdrop);

            var panel = new VisualElement();
            panel.AddToClassList("air-panel");
            panel.AddToClassList("settings-panel");
            backdrop.Add(panel);

            var header = new VisualElement();
            header.AddToClassList("air-header");
            var title = new Label("Settings");
            title.AddToClassList("air-title");
            header.Add(title);
            var spacer = new VisualElement();
            spacer.style.flexGrow = 1;
            header.Add(spacer);
            var closeBtn = new Button(Cancel) { text = "✕" };
            closeBtn.AddToClassList("air-close-btn");
            header.Add(closeBtn);
            panel.Add(header);

            var body = new VisualElement();
            body.AddToClassList("settings-body");
            panel.Add(body);

            BuildUiScaleRow(body);
            BuildResolutionRow(body);
            BuildShadowsRow(body);
            BuildOriginMarkerRow(body);

            BuildFooter(panel);
        }

        private void BuildFooter(VisualElement panel)
        {
            var footer = new VisualElement();
            footer.AddToClassList("air-footer");

            var cancelBtn = new Button(Cancel) { text = "Cancel" };
            cancelBtn.AddToClassList("air-action-btn");
            footer.Add(cancelBtn);

            var applyBtn = new Button(Apply) { text = "Apply" };
            applyBtn.AddToClassList("air-action-btn");
            applyBtn.AddToClassList("air-action-save");
            footer.Add(applyBtn);

            panel.Add(footer);
        }

        // ------------------------------------------------------------------
        // UI Scale row
        // ------------------------------------------------------------------

        private void BuildUiScaleRow(VisualElement parent)
        {
            var row = NewRow(parent, "UI Scale");

            // The initial value comes from the persisted scale; ReadStateIntoUI overwrites it on
            // every Show.
            _scaleSlider = new Slider(SettingsService.MinUiScale, SettingsService.MaxUiScale) { value = SettingsService.Instance.UiScale };
            _scaleSlider.AddToClassList("settings-slider");
            _scaleSlider.RegisterValueChangedCallback(evt =>
            {
                // Snaps to 0.05 steps. For example, a drag to 0.873 gives round(17.46) = 17, which
                // is 0.85. The slider keeps its raw position, and only the field shows the snapped
                // value.
                float snapped = Mathf.Round(evt.newValue * 20f) / 20f;
                ApplyScale(snapped, syncSlider: false, syncField: true);
            });
            row.Add(_scaleSlider);

            _scaleField = new IntegerField { value = Mathf.RoundToInt(SettingsService.Instance.UiScale * 100f) };
            // Delayed, so the callback runs only when editing is committed, not on each keystroke.
            _scaleField.isDelayed = true;
            _scaleField.AddToClassList("settings-readout-field");
            _scaleField.RegisterValueChangedCallback(evt =>
            {
                // Clamps in whole percent, 40 to 150 with the service's limits. Typing 200 becomes
                // 150, and the scale becomes 1.5.
                float v = Mathf.Clamp(evt.newValue, Mathf.RoundToInt( SettingsService.MinUiScale*100f), Mathf.RoundToInt(SettingsService.MaxUiScale*100f));
                ApplyScale(v / 100f, syncSlider: true, syncField: true);
            });
            row.Add(_scaleField);

            var suffix = new Label("%");
            suffix.AddToClassList("settings-readout-suffix");
            row.Add(suffix);

            // Reset is only a preview like any other change, so it still needs Apply to persist
            // and Cancel reverts it.
            var reset = new Button(() => ApplyScale(1f, syncSlider: true, syncField: true)) { text = "Reset" };
            reset.AddToClassList("settings-mini-btn");
            row.Add(reset);
        }

        /// <summary>
        /// Single path for all three scale controls: it clamps, records the pending value and
        /// previews it on every other panel. It then updates the other controls without raising
        /// events, so the callbacks don't trigger each other.
        /// </summary>
        private void ApplyScale(float value, bool syncSlider, bool syncField)
        {
            value = Mathf.Clamp(value, SettingsService.MinUiScale, SettingsService.MaxUiScale);
            _pendingScale = value;
            SettingsService.Instance.PreviewUiScale(value, _doc.panelSettings);

            if (syncSlider) _scaleSlider.SetValueWithoutNotify(value);
            if (syncField)
            {
                _scaleField.SetValueWithoutNotify(Mathf.RoundToInt(value * 100f));
            }
        }

        // ------------------------------------------------------------------
        // Resolution row
        // ------------------------------------------------------------------

        private void BuildResolutionRow(VisualElement parent)
        {
            var row = NewRow(parent, "Resolution");

            _resolutions = BuildResolutionList();
            var labels = new List<string>(_resolutions.Count);
            foreach (var r in _resolutions) labels.Add(r.Label);

            // The dropdown is built once, in Awake, so displays that become available later are
            // not listed.
            _resolutionDropdown = new DropdownField(labels, defaultIndex: 0);
            _resolutionDropdown.AddToClassList("settings-dropdown");
            _resolutionDropdown.RegisterValueChangedCallback(_ =>
            {
                int idx = _resolutionDropdown.index;
                // Ignores events where no valid entry is selected.
                if (idx < 0 || idx >= _resolutions.Count) return;
                var r = _resolutions[idx];
                // Takes effect and persists immediately, independent of Apply and Cancel.
                SettingsService.Instance.SetResolution(r.Width, r.Height, r.RefreshRate);
            });
            row.Add(_resolutionDropdown);
        }

        private void BuildShadowsRow(VisualElement parent)
        {
            var row = NewRow(parent, "Shadows");

            _shadowsToggle = new Toggle { value = SettingsService.Instance.ShadowsEnabled };
            _shadowsToggle.AddToClassList("settings-toggle");
            _shadowsToggle.RegisterValueChangedCallback(evt =>
            {
                // Applied and saved at once, like the resolution.
                SettingsService.Instance.SetShadows(evt.newValue);
            });
            row.Add(_shadowsToggle);
        }

        private void BuildOriginMarkerRow(VisualElement parent)
        {
            var row = NewRow(parent, "Show origin marker");

            _originMarkerToggle = new Toggle { value = SettingsService.Instance.ShowOriginMarker };
            _originMarkerToggle.AddToClassList("settings-toggle");
            _originMarkerToggle.RegisterValueChangedCallback(evt =>
            {
                SettingsService.Instance.SetShowOriginMarker(evt.newValue);
            });
            row.Add(_originMarkerToggle);
        }

        private static VisualElement NewRow(VisualElement parent, string labelText)
        {
            var row = new VisualElement();
            row.AddToClassList("settings-row");
            var label = new Label(labelText);
            label.AddToClassList("settings-label");
            row.Add(label);
            parent.Add(row);
            return row;
        }

        /// <summary>
        /// Collapses modes that share width, height and rounded refresh rate into one entry. For
        /// example, 59.94 Hz and 60 Hz at 1920×1080 both give one "@ 60 Hz" entry. The order
        /// follows Screen.resolutions.
        /// </summary>
        private static List<ResolutionOption> BuildResolutionList()
        {
            var list = new List<ResolutionOption>();
            var seen = new HashSet<(int, int, int)>();
            foreach (var res in Screen.resolutions)
            {
                // Rounding keeps this key in step with the rounded rate that SettingsService
                // stores, so ReadStateIntoUI can find the saved entry.
                int hz = Mathf.RoundToInt((float)res.refreshRateRatio.value);
                var key = (res.width, res.height, hz);
                if (seen.Add(key))
                {
                    list.Add(new ResolutionOption
                    {
                        Width       = res.width,
                        Height      = res.height,
                        RefreshRate = hz,
                        Label       = $"{res.width} × {res.height} @ {hz} Hz"
                    });
                }
            }
            return list;
        }

        // ------------------------------------------------------------------
        // Open-time sync — pull current persisted values into the controls
        // ------------------------------------------------------------------

        private void ReadStateIntoUI()
        {
            var svc = SettingsService.Instance;

            _scaleSlider.SetValueWithoutNotify(svc.UiScale);
            _scaleField.SetValueWithoutNotify(Mathf.RoundToInt(svc.UiScale * 100f));

            int idx = _resolutions.FindIndex(r =>
                r.Width == svc.ResolutionWidth &&
                r.Height == svc.ResolutionHeight &&
                r.RefreshRate == svc.RefreshRate);
            // When no entry matches the stored mode, the dropdown shows the first entry. That
            // display change alone changes no setting.
            if (idx < 0) idx = 0;
            _resolutionDropdown.SetValueWithoutNotify(_resolutions[idx].Label);

            _shadowsToggle.SetValueWithoutNotify(svc.ShadowsEnabled);
            _originMarkerToggle.SetValueWithoutNotify(svc.ShowOriginMarker);
        }
    }
}
