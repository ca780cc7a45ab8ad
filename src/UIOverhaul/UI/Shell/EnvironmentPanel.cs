/*
 * Provides one modal overlay for browsing decorative items and placing one in the scene. The
 * lazily created instance builds its UI Toolkit tree once in Awake and then starts hidden. Show
 * registers the panel with OverlayManager and rebuilds the card grid; the close button, a backdrop
 * click, a card click and the IDismissable path all go through Hide instead. The category dropdown
 * stores the chosen name and re-renders the grid from DecorativeManifest. Clicking a card hides
 * the modal, projects the camera's view center onto the y = 0 plane and passes the item and that
 * point to DecorativePlacer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Decoratives;
using UIOverhaul.Utilities;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Decorative-browsing modal — opens as a centered full-screen overlay.
    /// Category dropdown at the top filters a grid of thumbnailed decorative items;
    /// clicking a card closes the modal and drops the item in the scene at the
    /// ground point under the camera's center.
    /// </summary>
    public class EnvironmentPanel : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Backing field for the singleton. AddComponent in the getter runs Awake, and Awake sets
        /// this same field, so both paths agree on one component.
        /// </summary>
        private static EnvironmentPanel _instance;
        public static EnvironmentPanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The host object is kept across scene loads, so once the panel is first
                    // accessed, it and its UIDocument persist for the session.
                    var go = new GameObject("[EnvironmentPanel]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<EnvironmentPanel>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second component destroys its own GameObject and skips UI setup, which leaves the
            // existing instance in charge.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
            // Order matters: BuildUI reads the root of the UIDocument created here, and Hide needs
            // the _backdrop that BuildUI creates.
            SetupUIDocument();
            BuildUI();
            Hide();
        }

        private const string AllCategoriesLabel = "All";

        private UIDocument         _uiDocument;
        private VisualElement      _backdrop;
        private VisualElement      _panel;
        private VisualElement      _grid;
        private DropdownField      _categoryDropdown;
        private bool               _isVisible;
        /// <summary>
        /// Holds either AllCategoriesLabel or a name from DecorativeCategories.All. RenderGrid
        /// compares it against AllCategoriesLabel to choose between the full catalog and one
        /// category.
        /// </summary>
        private string             _activeCategory = AllCategoriesLabel;

        public bool IsVisible => _isVisible;

        public void Toggle()
        {
            if (_isVisible) Hide();
            else            Show();
        }

        public void Show()
        {
            // Repeated calls return here, so the panel never registers twice with OverlayManager
            // and never rebuilds the grid while it is already open.
            if (_isVisible) return;
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _backdrop.style.display = DisplayStyle.Flex;
            // The grid is rebuilt on every open, so it shows the manifest and the active category
            // as they are at that moment.
            RenderGrid();
        }

        public void Hide()
        {
            // Hide has no visibility guard. The close button, a backdrop click, a card click and
            // IDismissable.Dismiss all end up here.
            _isVisible = false;
            _backdrop.style.display = DisplayStyle.None;
            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => Hide();

        private void SetupUIDocument()
        {
            // The panel gets its own PanelSettings with sorting order 180. That value sets where
            // this panel draws relative to other UI panels; higher orders draw on top.
            var panelSettings = PanelSettingsFactory.CreateOwned(sortingOrder: 180);
            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = panelSettings;
        }

        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;

            var styleSheet = Resources.Load<StyleSheet>("AppShell");
            if (styleSheet != null)
                root.styleSheets.Add(styleSheet);

            ApplyThemeClass(root, AppShell.Instance.CurrentTheme);
            // The current theme is applied now, and later changes are followed. The handler
            // captures this root, so only this panel's tree is updated.
            AppShell.Instance.OnThemeChanged += (theme) => ApplyThemeClass(root, theme);

            // The root stretches over the whole screen but is not pickable itself, so clicks land
            // only on the backdrop and its children.
            root.pickingMode    = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0; root.style.top = 0;
            root.style.right = 0; root.style.bottom = 0;

            _backdrop = new VisualElement { name = "env-backdrop" };
            _backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                // Only dismiss when the backdrop itself is the direct target
                // (not when a child element bubbled up).
                if (evt.target == _backdrop) Hide();
            });
            root.Add(_backdrop);

            _panel = new VisualElement { name = "env-panel" };
            _backdrop.Add(_panel);

            // ---- header ----
            var header = new VisualElement { name = "env-header" };
            _panel.Add(header);
            var title = new Label("Environment");
            title.AddToClassList("env-title");
            header.Add(title);
            var closeBtn = new Button(Hide) { text = "X" };
            closeBtn.AddToClassList("env-close-btn");
            header.Add(closeBtn);

            // ---- dropdown row ----
            var dropdownRow = new VisualElement { name = "env-dropdown-row" };
            _panel.Add(dropdownRow);
            var dropdownLabel = new Label("Category");
            dropdownLabel.AddToClassList("env-dropdown-label");
            dropdownRow.Add(dropdownLabel);

            var dropdownChoices = new List<string> { AllCategoriesLabel };
            dropdownChoices.AddRange(DecorativeCategories.All);
            // Index 0 selects AllCategoriesLabel, which matches the initial value of
            // _activeCategory.
            _categoryDropdown = new DropdownField(dropdownChoices, 0);
            _categoryDropdown.AddToClassList("env-dropdown");
            _categoryDropdown.RegisterValueChangedCallback(e =>
            {
                _activeCategory = e.newValue;
                RenderGrid();
            });
            dropdownRow.Add(_categoryDropdown);

            // ---- grid scroll area ----
            var scrollView = new ScrollView(ScrollViewMode.Vertical) { name = "env-scroll" };
            // Cards are added to the ScrollView's content container, so the whole grid scrolls
            // vertically.
            _grid = scrollView.contentContainer;
            _grid.AddToClassList("env-grid");
            _panel.Add(scrollView);
        }

        /// <summary>Rebuild the grid for either the selected category or the
        /// catalog-wide flat view (<see cref="AllCategoriesLabel"/>).</summary>
        private void RenderGrid()
        {
            // Returns early while the UI is not built yet, since _grid is only assigned in
            // BuildUI.
            if (_grid == null) return;
            // Old cards are cleared first, so switching category never leaves items from the
            // previous selection behind.
            _grid.Clear();

            IEnumerable<DecorativeItem> items = _activeCategory == AllCategoriesLabel
                ? DecorativeManifest.Items
                : DecorativeManifest.ByCategory(_activeCategory);

            foreach (var item in items)
                _grid.Add(BuildCard(item));
        }

        private VisualElement BuildCard(DecorativeItem item)
        {
            var card = new VisualElement();
            card.AddToClassList("env-card");

            var thumb = new VisualElement();
            thumb.AddToClassList("env-card-thumb");
            card.Add(thumb);

            // The thumbnail arrives through a callback. It is applied only if a texture came back
            // and the thumb element still has a parent; otherwise the tile stays blank.
            DecorativeThumbnailRenderer.Instance.Request(item, tex =>
            {
                if (tex != null && thumb.parent != null)
                    thumb.style.backgroundImage = new StyleBackground(tex);
            });
            var label = new Label(item.displayName);
            label.AddToClassList("env-card-label");
            card.Add(label);

            card.RegisterCallback<ClickEvent>(_ =>
            {
                // The modal hides before placement, and the position is read from the camera as it
                // is at click time.
                Hide();
                Vector3 position = ComputeCameraCenterPosition();
                DecorativePlacer.Place(item, position);
            });
            return card;
        }

        /// <summary>Intersect the camera's center ray with the y = 0 plane. Falls
        /// back to the world point at the near plane (with y = 0) if the camera is
        /// parallel to the plane — keeps placement defined in any view direction.</summary>
        private static Vector3 ComputeCameraCenterPosition()
        {
            var cam = Camera.main;
            // With no main camera, the item is placed at the world origin.
            if (cam == null) return Vector3.zero;

            // Viewport point (0.5, 0.5) is the screen center, so the ray goes straight through the
            // middle of the view.
            Ray centerRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            var groundPlane = new Plane(Vector3.up, Vector3.zero);
            // Plane.Raycast also returns false when the intersection lies behind the ray origin,
            // so a camera looking upward takes the fallback as well. Example: a camera at (0, 10,
            // 0) looking straight down gives enter = 10 and the point (0, 0, 0).
            if (groundPlane.Raycast(centerRay, out float enter))
                return centerRay.GetPoint(enter);

            // The fallback is the center point on the near clip plane in front of the camera,
            // flattened to y = 0.
            Vector3 fallback = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cam.nearClipPlane));
            fallback.y = 0f;
            return fallback;
        }

        private static void ApplyThemeClass(VisualElement root, ShellTheme theme)
        {
            // Exactly one class is on for Light or Dark. For any other ShellTheme value, both
            // classes are turned off.
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark",  theme == ShellTheme.Dark);
        }
    }
}
