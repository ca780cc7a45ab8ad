/*
 * A single scene-wide MonoBehaviour builds the UI Toolkit editor shell and keeps it hidden behind
 * the login screen until a session starts. Awake applies saved settings, ensures a PanelSettings
 * and UIDocument exist, then BuildUI creates four docked regions (top, left, right, bottom) on a
 * click-through root and hands each to its sub-panel's Build. After login, OnAuthenticated shows
 * the regions and starts product and thumbnail loading. The theme lives in two root USS classes
 * plus the main camera's background, and hover enter/leave counts across the regions drive
 * IsPointerOverPanel.
 */
using UIOverhaul.Auth;
using UIOverhaul.Decoratives;
using UIOverhaul.Products;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Top-level container for the Revit/AutoCAD-style shell.
    /// Owns the UIDocument and creates the root docked layout.
    /// Add this to a GameObject in the scene — it self-initializes.
    ///
    /// All sub-panels (<see cref="TopBar"/>, <see cref="ToolPanel"/>,
    /// <see cref="LayerPanel"/>, <see cref="AreaInfoPanel"/>,
    /// <see cref="StatusBar"/>, <see cref="MaterialSummaryPanel"/>,
    /// <see cref="ProductListPanel"/>, <see cref="HelpPanel"/>,
    /// <see cref="ShortcutOverlay"/>) live in the same namespace and
    /// are constructed in <see cref="BuildUI"/>.
    /// </summary>
    public class AppShell : MonoBehaviour
    {
        /// <summary>
        /// The one live shell; Awake sets it and OnDestroy clears it, but only when the destroyed
        /// object is that same shell.
        /// </summary>
        private static AppShell _instance;

        /// <summary>
        /// Optional asset assigned in the inspector; when left empty, Awake creates one and marks
        /// it as owned.
        /// </summary>
        [Header("UI Toolkit")]
        [SerializeField]
        private PanelSettings panelSettings;

        private UIDocument _uiDocument;
        /// <summary>
        /// True only when Awake created panelSettings itself, so OnDestroy never destroys an asset
        /// that was assigned in the inspector.
        /// </summary>
        private bool _ownsPanelSettings;
        private bool _isPointerOverPanel;
        // Refcount of panels currently hovered, so the flag stays true
        // while the cursor moves between overlapping panels and only
        // drops once it has left all of them.
        private int _pointerOverCount;

        /// <summary>
        /// Reading Instance before any shell exists builds one through CreateDefault, so callers
        /// always get a shell back.
        /// </summary>
        public static AppShell Instance
        {
            get
            {
                if (_instance == null)
                    CreateDefault();
                return _instance;
            }
        }

        // ── Sub-panel accessors ──
        public TopBar TopBar { get; private set; }
        public ToolPanel ToolPanel { get; private set; }
        public LayerPanel LayerPanel { get; private set; }
        public ProductListPanel ProductListPanel { get; private set; }
        public StatusBar StatusBar { get; private set; }
        public HelpPanel HelpPanel { get; private set; }
        public ShortcutOverlay ShortcutOverlay { get; private set; }

        public bool IsPointerOverPanel { get { return _isPointerOverPanel; } }

        /// <summary>
        /// Starts as Light to match the "theme-light" class BuildUI puts on the root; SetTheme's
        /// early return relies on the two agreeing.
        /// </summary>
        private ShellTheme _currentTheme = ShellTheme.Light;
        public ShellTheme CurrentTheme { get { return _currentTheme; } }

        /// <summary>
        /// Fires when <see cref="SetTheme"/> flips the active theme.
        /// Subscribers (e.g. top-bar theme toggle) refresh their labels
        /// and icons in response.
        /// </summary>
        public event System.Action<ShellTheme> OnThemeChanged;

        /// <summary>
        /// Changes the theme in three places, the root classes, the camera background and then the
        /// event, so subscribers see the finished state.
        /// </summary>
        public void SetTheme(ShellTheme theme)
        {
            // Setting the theme that is already active does nothing, so OnThemeChanged fires only
            // on a real change.
            if (_currentTheme == theme)
                return;

            _currentTheme = theme;
            var root = _uiDocument.rootVisualElement;
            // Both classes are written on every change, so exactly one theme class stays enabled.
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);

            // Camera.main can be null (no camera tagged MainCamera), hence the guard; the colours
            // are light grey 0.85 and dark grey 0.15.
            var cam = UnityEngine.Camera.main;
            if (cam != null)
                cam.backgroundColor = theme == ShellTheme.Light
                    ? new Color(0.85f, 0.85f, 0.85f, 1f)
                    : new Color(0.15f, 0.15f, 0.15f, 1f);

            OnThemeChanged?.Invoke(theme);
        }

        /// <summary>
        /// Any value other than Dark flips to Dark, and Dark flips back to Light.
        /// </summary>
        public void ToggleTheme()
        {
            SetTheme(_currentTheme == ShellTheme.Dark ? ShellTheme.Light : ShellTheme.Dark);
        }

        /// <summary>
        /// The order matters: settings are applied first, then the document is set up, the UI is
        /// built and the shell is hidden, and only then does login start.
        /// </summary>
        private void Awake()
        {
            // A second shell destroys its own GameObject and stops here; its OnDestroy leaves
            // _instance alone because it is not the registered shell.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            // Apply persisted user preferences before UI reads them.
            Settings.SettingsService.Instance.ApplyAll();
            Settings.OriginMarkerController.Init();

            // With no assigned asset, a PanelSettings is created here and recorded as owned for
            // cleanup in OnDestroy.
            if (panelSettings == null)
            {
                panelSettings = PanelSettingsFactory.CreateOwned(10);
                _ownsPanelSettings = true;
            }

            // Reuses a UIDocument already on the object and adds one only if it is missing.
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
                _uiDocument = gameObject.AddComponent<UIDocument>();

            // The document gets its panel settings before BuildUI reads rootVisualElement.
            _uiDocument.panelSettings = panelSettings;

            // The shell must be built before SetShellVisible, which finds the regions by name.
            BuildUI();

            // Sets the starting camera colour directly, because SetTheme(Light) would return early
            // on the default Light theme.
            var cam = UnityEngine.Camera.main;
            if (cam != null)
                cam.backgroundColor = _currentTheme == ShellTheme.Light
                    ? new Color(0.85f, 0.85f, 0.85f, 1f)
                    : new Color(0.15f, 0.15f, 0.15f, 1f);

            // Hide the editor shell until login succeeds.
            SetShellVisible(false);
            // The shell stays hidden until SessionManager raises OnLoginSuccess.
            LoginScreen.Instance.Show();
            SessionManager.Instance.OnLoginSuccess += OnAuthenticated;
        }

        /// <summary>
        /// Unsubscribes first so that any later login success does not run this again, then shows
        /// the shell and starts product and thumbnail loading.
        /// </summary>
        private void OnAuthenticated()
        {
            SessionManager.Instance.OnLoginSuccess -= OnAuthenticated;
            SetShellVisible(true);
            ProductCache.Instance.EnsureLoaded();
            DecorativeThumbnailRenderer.Instance.WarmAll();
        }

        /// <summary>
        /// True once <see cref="SetShellVisible"/> has been called with true.
        /// </summary>
        public bool IsShellVisible { get; private set; }

        /// <summary>
        /// Only the four named regions are toggled, and any that are missing are skipped; other
        /// elements under the root keep their own display.
        /// </summary>
        public void SetShellVisible(bool visible)
        {
            // Follows the latest argument, so it goes back to false after a call with false.
            IsShellVisible = visible;
            var root = _uiDocument.rootVisualElement;
            var display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            var topBar = root.Q("top-bar");
            var leftPanel = root.Q("left-panel");
            var rightPanel = root.Q("right-panel");
            var bottomBar = root.Q("bottom-bar");
            if (topBar != null) topBar.style.display = display;
            if (leftPanel != null) leftPanel.style.display = display;
            if (rightPanel != null) rightPanel.style.display = display;
            if (bottomBar != null) bottomBar.style.display = display;
        }

        private void OnDestroy()
        {
            // Only a PanelSettings created in Awake is destroyed.
            if (_ownsPanelSettings && panelSettings != null)
                Destroy(panelSettings);

            // Only the registered shell clears the singleton; SessionManager.Exists is checked
            // first so teardown does not go through SessionManager.Instance when none exists.
            if (_instance == this)
            {
                if (SessionManager.Exists)
                    SessionManager.Instance.OnLoginSuccess -= OnAuthenticated;
                _instance = null;
            }
        }

        // ── Build the shell layout ──

        private void BuildUI()
        {
            // Builds the root, four regions and all sub-panels; runs once from Awake.
            var root = _uiDocument.rootVisualElement;

            // Load USS
            var uss = Resources.Load<StyleSheet>("AppShell");
            // If the stylesheet is missing, only a warning is logged and the layout is still
            // built, unstyled.
            if (uss != null)
                root.styleSheets.Add(uss);
            else
                Debug.LogWarning("[AppShell] USS not found in Resources/AppShell.uss");

            // The root ignores picking so clicks on empty space reach the scene, and it is
            // stretched to fill the whole panel.
            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;
            root.AddToClassList("theme-light");

            // Top bar — sibling of the side panels, not nested inside a shared grid
            var topBar = new VisualElement { name = "top-bar" };
            // Each region accepts picking and joins hover tracking, so the pointer is counted only
            // over real panels.
            topBar.pickingMode = PickingMode.Position;
            RegisterPointerTracking(topBar);
            root.Add(topBar);

            // Left tool palette
            var leftPanel = new VisualElement { name = "left-panel" };
            leftPanel.pickingMode = PickingMode.Position;
            RegisterPointerTracking(leftPanel);
            root.Add(leftPanel);

            // Right layer panel
            var rightPanel = new VisualElement { name = "right-panel" };
            rightPanel.pickingMode = PickingMode.Position;
            RegisterPointerTracking(rightPanel);
            root.Add(rightPanel);

            // Bottom status bar
            var bottomBar = new VisualElement { name = "bottom-bar" };
            bottomBar.pickingMode = PickingMode.Position;
            RegisterPointerTracking(bottomBar);
            root.Add(bottomBar);

            // Build panels, handing them the element they should populate.
            TopBar = new TopBar();
            // Each panel fills the element it is handed.
            TopBar.Build(topBar);

            ToolPanel = new ToolPanel();
            ToolPanel.Build(leftPanel);

            LayerPanel = new LayerPanel();
            LayerPanel.Build(rightPanel);

            // The area-info, DWG and material-summary panels are kept only as locals;
            // AreaInfoPanel and DwgShapeInfoPanel append their containers to rightPanel in call
            // order and stay reachable through their manager event subscriptions.
            var areaInfo = new AreaInfoPanel();
            areaInfo.Build(rightPanel);

            var dwgShapeInfo = new DwgShapeInfoPanel();
            dwgShapeInfo.Build(rightPanel);

            var materialSummary = new MaterialSummaryPanel();
            materialSummary.Build(rightPanel);

            ProductListPanel = new ProductListPanel();
            ProductListPanel.Build(rightPanel);

            StatusBar = new StatusBar();
            StatusBar.Build(bottomBar);

            HelpPanel = new HelpPanel();
            // These two get both the root and the left panel, unlike the single-parent panels
            // above.
            HelpPanel.Build(root, leftPanel);

            ShortcutOverlay = new ShortcutOverlay();
            ShortcutOverlay.Build(root, leftPanel);
        }

        /// <summary>
        /// Lets elements created outside BuildUI count towards IsPointerOverPanel.
        /// </summary>
        public void RegisterPanelPointerTracking(VisualElement element)
        {
            RegisterPointerTracking(element);
        }

        /// <summary>
        /// Keeps a count of hovered elements: enter A gives 1 and enter B gives 2; leaving A gives
        /// 1, so the flag stays true, and leaving B gives 0, so the flag turns false.
        /// </summary>
        private void RegisterPointerTracking(VisualElement panel)
        {
            panel.RegisterCallback<PointerEnterEvent>(_ =>
            {
                _pointerOverCount++;
                _isPointerOverPanel = true;
            });
            panel.RegisterCallback<PointerLeaveEvent>(_ =>
            {
                // Clamped at zero, so a leave without a matching enter, for example after
                // ResetPointerTracking, cannot push the count negative.
                _pointerOverCount = Mathf.Max(0, _pointerOverCount - 1);
                _isPointerOverPanel = _pointerOverCount > 0;
            });
        }

        /// <summary>
        /// Clears the count and the flag wherever the pointer is; a later stray leave is absorbed
        /// by the clamp.
        /// </summary>
        public void ResetPointerTracking()
        {
            _pointerOverCount = 0;
            _isPointerOverPanel = false;
        }

        // ── Auto-create if needed ──

        private static void CreateDefault()
        {
            // AddComponent on the new active GameObject runs Awake at once, so _instance is set,
            // and the login flow started, before Instance returns.
            var go = new GameObject("[AppShell]");
            go.AddComponent<AppShell>();
        }
    }
}
