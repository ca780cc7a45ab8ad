/*
 * Displays a full-screen loading overlay with a status text and a bar whose fill width follows a
 * progress value from 0 to 1. An instance is created on first access if none exists. Awake
 * attaches a UIDocument, using an inspector-assigned PanelSettings or a factory-made one that it
 * then owns, builds the element tree and starts hidden. Show resets the bar to empty, SetProgress
 * moves it and can replace the text, and Hide only switches display off.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Utilities;

namespace UIOverhaul.UI
{
    /// <summary>
    /// UI Toolkit scene-load progress overlay. Call <see cref="Show"/> to
    /// display, <see cref="SetProgress"/> to update (0..1), <see cref="Hide"/> to dismiss.
    /// Stores no PlayerPrefs; default "Loading..." messages are overridden by caller strings.
    /// </summary>
    public class GlobalLoadingBar : MonoBehaviour
    {
        public static GlobalLoadingBar Instance
        {
            get
            {
                if (_instance == null)
                {
                    // CreateDefault's AddComponent runs Awake at once, and Awake sets _instance,
                    // so the getter can return it straight away.
                    CreateDefault();
                }

                return _instance;
            }
        }

        private static GlobalLoadingBar _instance;

        [Header("UI Toolkit")]
        [SerializeField] private PanelSettings panelSettings;

        private UIDocument _uiDocument;
        /// <summary>
        /// True only when Awake created the PanelSettings, so OnDestroy never destroys an asset
        /// assigned in the inspector.
        /// </summary>
        private bool _ownsPanelSettings;

        // UI Elements
        private VisualElement _overlay;
        private VisualElement _progressFill;
        private Label _statusLabel;

        /// <summary>
        /// Every call resets the fill to 0%, so calling Show in the middle of a load sends the bar
        /// back to empty. The null checks cover calls made before BuildUI has run.
        /// </summary>
        public void Show(string message = "Loading...")
        {
            if (_statusLabel != null)
            {
                _statusLabel.text = message;
            }

            if (_progressFill != null)
            {
                _progressFill.style.width = new StyleLength(new Length(0, LengthUnit.Percent));
            }

            if (_overlay != null)
            {
                _overlay.style.display = DisplayStyle.Flex;
            }
        }

        public void SetProgress(float progress, string message = null)
        {
            if (_progressFill != null)
            {
                // Clamp01 keeps the width between 0 and 100%: 0.42 gives 42%, 1.3 gives 100% and
                // -0.1 gives 0%.
                _progressFill.style.width = new StyleLength(new Length(Mathf.Clamp01(progress) * 100, LengthUnit.Percent));
            }

            // A null message keeps the current text, while an empty string clears it.
            if (message != null && _statusLabel != null)
            {
                _statusLabel.text = message;
            }
        }

        public void Hide()
        {
            if (_overlay != null)
            {
                _overlay.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Reads the inline style that Show and Hide set, so the result holds in the same frame
        /// before the panel's layout pass.
        /// </summary>
        public bool IsVisible => _overlay != null && _overlay.style.display.value == DisplayStyle.Flex;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            // Owned overlays share the app shell sizing but keep their own
            // sortingOrder so both sit above / below other overlays consistently.
            if (panelSettings == null)
            {
                // Sorting order 200 places this panel among other panels by
                // PanelSettings.sortingOrder.
                panelSettings = PanelSettingsFactory.CreateOwned(200);
                _ownsPanelSettings = true;
            }

            // Reuses a UIDocument already on the object, or adds one; either way it gets the panel
            // settings chosen above.
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                _uiDocument = gameObject.AddComponent<UIDocument>();
            }
            _uiDocument.panelSettings = panelSettings;

            BuildUI();
            // Starts hidden until a caller invokes Show.
            Hide();
        }

        private void OnDestroy()
        {
            if (_ownsPanelSettings && panelSettings != null)
            {
                // Only the factory-made settings are destroyed here; a shared inspector asset is
                // left alone.
                Destroy(panelSettings);
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;

            // Load and apply USS
            var styleSheet = Resources.Load<StyleSheet>("GlobalLoadingBar");
            if (styleSheet != null)
            {
                root.styleSheets.Add(styleSheet);
            }

            // Root setup
            root.pickingMode = PickingMode.Ignore;
            // Pins the root to all four edges so the overlay can cover the whole panel.
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            // Overlay container (centered)
            _overlay = new VisualElement();
            _overlay.name = "loading-overlay";
            _overlay.pickingMode = PickingMode.Position;

            // Status label
            _statusLabel = new Label("Loading...");
            _statusLabel.name = "loading-text";
            _overlay.Add(_statusLabel);

            // Progress bar background
            var barBg = new VisualElement();
            barBg.name = "loading-bar-bg";

            // Progress bar fill (width updated via SetProgress)
            _progressFill = new VisualElement();
            _progressFill.name = "loading-bar-fill";
            barBg.Add(_progressFill);

            _overlay.Add(barBg);
            root.Add(_overlay);
        }

        /// <summary>
        /// No DontDestroyOnLoad is applied, so the default instance belongs to the current scene.
        /// </summary>
        private static void CreateDefault()
        {
            var go = new GameObject("[GlobalLoadingBar]");
            go.AddComponent<GlobalLoadingBar>();
        }
    }
}
