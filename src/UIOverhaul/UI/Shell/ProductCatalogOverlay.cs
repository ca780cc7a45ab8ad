/*
 * Runs a full-screen product browser: it fetches product pages from a web endpoint, shows them as
 * cards in a grid, and narrows the list through a category sidebar, age pills, range sliders, a
 * sort menu and a search box. Every filter change writes into one shared FilterState, and BuildUrl
 * turns that state into query parameters for the next fetch. Filter controls are built only after
 * FiltersCache has loaded. A card click either places the product as a new model or, in switch
 * mode, replaces the chosen scene object. In both cases the model download and the safezone step
 * must both finish before the model is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UIOverhaul.Auth;
using UIOverhaul.Cache;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.Tools;
using UIOverhaul.Units;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Overlay listing every available product with a sidebar category tree
    /// and filter chips.
    /// </summary>
    public class ProductCatalogOverlay : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Single live overlay. Awake sets it, and OnDestroy clears it only when the object being
        /// destroyed is this one.
        /// </summary>
        private static ProductCatalogOverlay _instance;

        /// <summary>
        /// Base URL for the paged product list. BuildUrl appends every query parameter to it.
        /// </summary>
        private const string ProductsEndpoint = "https://alvobex.example/api/v2/products";
        /// <summary>
        /// Page size sent as per_page. Each Load more click adds up to this many cards.
        /// </summary>
        private const int PerPage = 24;
        /// <summary>
        /// Prefix for featured_image values that are relative paths rather than full http URLs.
        /// </summary>
        private const string ImageBaseUrl = "https://alvobex.example";

        /// <summary>
        /// Creates the overlay on first access, on a new GameObject kept alive across scene loads.
        /// Awake then runs during AddComponent and builds the whole UI before the property returns.
        /// </summary>
        public static ProductCatalogOverlay Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The object name only labels the GameObject in the hierarchy; nothing in this
                    // class looks it up.
                    var go = new GameObject("[ProductCatalogOverlay]");
                    // Keeps the overlay, its filter state and its loaded products when a new scene
                    // loads.
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ProductCatalogOverlay>();
                }

                return _instance;
            }
        }
        /// <summary>
        /// UIDocument added in SetupUIDocument. Its rootVisualElement becomes _root.
        /// </summary>
        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _header;
        private VisualElement _sidebarWrapper;
        /// <summary>
        /// Content container of the sidebar ScrollView, not the wrapper. BuildCategorySidebar
        /// clears it and refills it with foldouts.
        /// </summary>
        private VisualElement _sidebar;
        private VisualElement _filterBar;
        /// <summary>
        /// Wrapping row that holds one card per loaded product, followed by the Load more button
        /// when more pages exist.
        /// </summary>
        private VisualElement _grid;
        /// <summary>
        /// Shows loading, error and result-count text. Its element name makes ApplyTextColor give
        /// it the secondary color.
        /// </summary>
        private Label _countLabel;
        private Label _titleLabel;
        private TextField _searchField;
        private DropdownField _sortDropdown;


        private bool _isVisible;
        /// <summary>
        /// Set once the category sidebar and filter row have been built, so repeated Show calls do
        /// not rebuild them.
        /// </summary>
        private bool _builtFilters;
        private ShellTheme _theme;

        // Persistent filter state.
        private readonly FilterState _state = new FilterState();

        // Loaded products + pagination
        private readonly List<Product> _products = new List<Product>();
        /// <summary>
        /// 1-based page that the next FetchPage requests. Refetch resets it to 1, and each
        /// successful fetch increments it.
        /// </summary>
        private int _nextPage = 1;
        /// <summary>
        /// Non-null while a page fetch is running. LoadMore refuses to start while it is set, and
        /// every exit path of FetchPage sets it back to null.
        /// </summary>
        private Coroutine _fetchCo;
        /// <summary>
        /// Kept so Refetch can dispose the request that is in flight when it stops the coroutine.
        /// </summary>
        private UnityWebRequest _fetchReq;
        /// <summary>
        /// Taken from the last response's pagination.has_more. It decides whether RenderGrid adds a
        /// Load more button.
        /// </summary>
        private bool _hasMorePages;
        /// <summary>
        /// Sent as the lang query parameter and passed to FiltersCache.EnsureLoaded. Nothing in
        /// this class changes it from "en".
        /// </summary>
        private string _lang = "en";
        private Button _loadMoreBtn;
        private Button _clearBtn;

        // Sidebar category row elements (so we can update the selected state in place).
        private readonly Dictionary<int, VisualElement> _categoryChips = new Dictionary<int, VisualElement>();

        // Filter pill elements keyed by filter ID.
        private readonly Dictionary<int, VisualElement> _ageChips = new Dictionary<int, VisualElement>();

        // Range controls (labels kept so we can update min–max text on slider change).
        private Label _capacityValueLabel;
        /// <summary>
        /// Area and drop labels are kept as fields so OnUnitsChanged can reformat them when the
        /// unit system changes.
        /// </summary>
        private Label _areaValueLabel;
        private Label _dropValueLabel;
        /// <summary>
        /// Kept so OnUnitsChanged can read the current raw slider values; AddRange returns null
        /// when the range is missing.
        /// </summary>
        private MinMaxSlider _areaSlider;
        private MinMaxSlider _dropSlider;
        /// <summary>
        /// Shows how many filters are active. It shares its element name with _countLabel, so it
        /// also gets the secondary text color.
        /// </summary>
        private Label _activeCountLabel;

        // Switch-mode banner.
        private VisualElement _switchBanner;
        /// <summary>
        /// The banner itself has a fixed orange tint; ApplyTextColor still recolors this label with
        /// the theme's primary text color.
        /// </summary>
        private Label _switchBannerLabel;
        /// <summary>
        /// Pending debounced refetch. RequestRefetchDebounced stops it before starting a new one,
        /// so only the last change in a burst triggers a fetch.
        /// </summary>
        private Coroutine _filterDebounceCo;
        /// <summary>
        /// Quiet period after the last sidebar, pill or slider change before a fetch starts. For
        /// example, clicks at 0.00 s and 0.15 s produce one fetch at about 0.35 s.
        /// </summary>
        private const float FilterDebounceSeconds = 0.2f;

        public bool IsVisible => _isVisible;

        /// <summary>
        /// The order matters: the UIDocument must exist before BuildUI reads its root, and the UI
        /// must exist before ApplyTheme styles it. The overlay starts hidden until Show.
        /// </summary>
        private void Awake()
        {
            // A second instance, for example one placed in a scene while another already exists,
            // destroys its own GameObject and skips all setup and subscriptions.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            SetupUIDocument();
            BuildUI();

            // AppShell may be absent. In that case _theme keeps its default value and theme
            // changes are not followed.
            if (AppShell.Instance != null)
            {
                _theme = AppShell.Instance.CurrentTheme;
                AppShell.Instance.OnThemeChanged += OnThemeChanged;
            }
            UnitsManager.Instance.OnUnitsChanged += OnUnitsChanged;

            ApplyTheme();
            _root.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Unsubscribes from both managers so they hold no handlers on a destroyed component. Each
        /// manager is null-checked because it may already be gone.
        /// </summary>
        private void OnDestroy()
        {
            if (AppShell.Instance != null)
            {
                AppShell.Instance.OnThemeChanged -= OnThemeChanged;
            }

            if (UnitsManager.Instance != null)
            {
                UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Esc only closes the overlay while it is visible and in switch mode. Dismiss then also
        /// cancels switch mode.
        /// </summary>
        private void Update()
        {
            if (_isVisible && ProductCardController.IsInSwitchMode && Input.GetKeyDown(KeyCode.Escape))
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Relabels unit-dependent text without refetching. Area and drop labels are rebuilt from
        /// the sliders' raw min and max values through UnitsManager formatting, and age pill
        /// captions are localized again. The capacity label has no units and is left as it is.
        /// </summary>
        private void OnUnitsChanged(UnitSystem _)
        {
            if (_areaSlider != null && _areaValueLabel != null)
            {
                _areaValueLabel.text = UnitsManager.FormatRawArea(_areaSlider.minValue) + " – " + UnitsManager.FormatRawArea(_areaSlider.maxValue);
            }

            if (_dropSlider != null && _dropValueLabel != null)
            {
                _dropValueLabel.text = UnitsManager.FormatRawLength(_dropSlider.minValue) + " – " + UnitsManager.FormatRawLength(_dropSlider.maxValue);
            }

            // Pill labels are found through _ageChips by filter id. Ages that have no pill, such
            // as ones added to the cache after the row was built, are skipped.
            FiltersResponse filters = FiltersCache.Current;
            if (filters?.ages != null)
            {
                foreach (FilterAge age in filters.ages)
                {
                    if (_ageChips.TryGetValue(age.id, out VisualElement pill))
                    {
                        var lbl = pill.Q<Label>();
                        if (lbl != null) lbl.text = ProductFormat.LocalizeAgeLabel(age.name);
                    }
                }
            }
        }

        // =====================================================================
        // Theme
        // =====================================================================

        private void OnThemeChanged(ShellTheme theme)
        {
            // Stores the new theme first so that HoverColor and ApplyPillSelection, which read
            // _theme, match the restyle.
            _theme = theme;
            ApplyTheme();
        }

        /// <summary>
        /// Restyles the root, header, sidebar and filter bar backgrounds and borders, then recolors
        /// text through the whole tree. It returns early if called before BuildUI has set _root.
        /// </summary>
        private void ApplyTheme()
        {
            if (_root == null) return;

            // Any theme value other than Dark gets the light palette.
            bool isDark = _theme == ShellTheme.Dark;

            Color panelBg = isDark ? new Color(0.14f, 0.14f, 0.14f) : new Color(0.97f, 0.97f, 0.97f);
            Color panelBgAlt = isDark ? new Color(0.11f, 0.11f, 0.11f) : new Color(0.93f, 0.93f, 0.93f);
            Color panelBgHeader = isDark ? new Color(0.10f, 0.10f, 0.10f) : Color.white;
            Color panelBgFilter = isDark ? new Color(0.12f, 0.12f, 0.12f) : new Color(0.95f, 0.95f, 0.95f);
            Color border = isDark ? new Color(0.22f, 0.22f, 0.22f) : new Color(0.82f, 0.82f, 0.82f);
            Color textPrimary = isDark ? new Color(0.92f, 0.92f, 0.92f) : new Color(0.15f, 0.15f, 0.15f);
            Color textSecondary = isDark ? new Color(0.70f, 0.70f, 0.70f) : new Color(0.45f, 0.45f, 0.45f);

            _root.style.backgroundColor = panelBg;
            _root.style.borderLeftColor = border;
            _root.style.borderRightColor = border;
            _root.style.borderTopColor = border;
            _root.style.borderBottomColor = border;

            if (_header != null)
            {
                _header.style.backgroundColor = panelBgHeader;
                _header.style.borderBottomColor = border;
            }

            if (_sidebarWrapper != null)
            {
                _sidebarWrapper.style.backgroundColor = panelBgAlt;
                _sidebarWrapper.style.borderRightColor = border;
            }

            if (_filterBar != null)
            {
                _filterBar.style.backgroundColor = panelBgFilter;
                _filterBar.style.borderBottomColor = border;
            }

            // Runs last so that labels created after the panel colors were set also pick up the
            // theme text colors.
            ApplyTextColor(_root, textPrimary, textSecondary);
        }

        /// <summary>
        /// Walks the whole element tree with an explicit stack instead of recursion. A Label is
        /// recolored unless its inline color is explicitly white, which leaves badges and selected
        /// pills white. Labels named product-catalog-count get the subtle color and all other
        /// labels get the main text color. Toggles and Foldouts get the main text color on the
        /// element itself.
        /// </summary>
        private static void ApplyTextColor(VisualElement root, Color text, Color subtle)
        {
            var stack = new Stack<VisualElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                VisualElement el = stack.Pop();
                // A keyword other than Undefined means no inline color is set, so the label is
                // recolored. An inline color is overwritten only when it is not pure white.
                if (el is Label lbl && (lbl.style.color.keyword != StyleKeyword.Undefined || lbl.style.color.value != Color.white))
                {
                    lbl.style.color = lbl.name == "product-catalog-count" ? subtle : text;
                }
                else if (el is Toggle t)
                {
                    t.style.color = text;
                }
                else if (el is Foldout f)
                {
                    f.style.color = text;
                }

                // Children are pushed after their parent is styled, so every descendant is visited
                // once.
                foreach (VisualElement child in el.Children())
                {
                    stack.Push(child);
                }
            }
        }

        // =====================================================================
        // UI Document setup
        // =====================================================================

        private void SetupUIDocument()
        {
            // Each overlay creates its own PanelSettings through PanelSettingsFactory rather than
            // sharing one.
            _doc = gameObject.AddComponent<UIDocument>();
            _doc.panelSettings = PanelSettingsFactory.CreateOwned(250);
        }

        // =====================================================================
        // Show / dismiss
        // =====================================================================

        public void Show()
        {
            UpdateSwitchBanner();

            if (_isVisible) return;

            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;

            // Filters may still be loading. TryBuildFilterControls then retries on its own until
            // FiltersCache reports it is loaded.
            FiltersCache.EnsureLoaded(this, _lang);
            TryBuildFilterControls();
            // Every opening discards earlier results and fetches page 1 again with the current
            // filters and search text.
            Refetch();
        }

        /// <summary>
        /// Hiding also cancels any pending switch mode, so closing the picker by any route (close
        /// button, Esc, Toggle) ends the switch request.
        /// </summary>
        public void Dismiss()
        {
            if (!_isVisible) return;

            _isVisible = false;
            _root.style.display = DisplayStyle.None;
            if (ProductCardController.IsInSwitchMode)
            {
                ProductCardController.CancelSwitchMode();
            }

            UpdateSwitchBanner();
        }

        public void Toggle()
        {
            if (_isVisible)
            {
                Dismiss();
            }
            else
            {
                Show();
            }
        }

        // =====================================================================
        // UI construction
        // =====================================================================

        private void BuildUI()
        {
            // Lays the root out as a bordered, rounded, absolutely positioned panel with fixed
            // offsets from each screen edge. The header and switch banner go on top, and a row
            // body below holds the sidebar and the main column.
            _root = _doc.rootVisualElement;

            _root.style.position = Position.Absolute;
            _root.style.left = 88f;
            _root.style.right = 344f;
            _root.style.top = 80f;
            _root.style.bottom = 56f;
            _root.style.flexDirection = FlexDirection.Column;
            _root.style.borderLeftWidth = _root.style.borderRightWidth = _root.style.borderTopWidth = _root.style.borderBottomWidth = 1f;
            _root.style.borderTopLeftRadius = _root.style.borderTopRightRadius = _root.style.borderBottomLeftRadius = _root.style.borderBottomRightRadius = 10f;
            // Hidden overflow clips children to the rounded corners.
            _root.style.overflow = Overflow.Hidden;

            BuildHeader();

            var body = new VisualElement();
            body.style.flexDirection = FlexDirection.Row;
            body.style.flexGrow = 1f;
            // A minimum height of zero lets the flex body shrink below its content, so the scroll
            // views scroll instead of the panel growing past its bottom offset.
            body.style.minHeight = 0f;
            _root.Add(body);

            BuildSidebar(body);
            BuildMainColumn(body);
        }

        /// <summary>
        /// Builds the title, a spacer that pushes the controls right, the search field, Search,
        /// Delete cache and close buttons, and then the switch banner directly under the header.
        /// </summary>
        private void BuildHeader()
        {
            _header = new VisualElement();
            _header.style.flexDirection = FlexDirection.Row;
            _header.style.height = 56f;
            _header.style.paddingLeft = _header.style.paddingRight = 24f;
            _header.style.alignItems = Align.Center;
            _header.style.borderBottomWidth = 1f;

            _titleLabel = new Label("All Products");
            _titleLabel.style.fontSize = 20f;
            _titleLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _header.Add(_titleLabel);

            var spacer = new VisualElement();
            spacer.style.flexGrow = 1f;
            _header.Add(spacer);

            // Search input + Search button (text field with a KeyDownEvent
            // callback for Enter, plus an explicit Search button that triggers
            // the same refetch).
            _searchField = new TextField { value = string.Empty };
            _searchField.style.width = 280f;
            _searchField.style.marginRight = 6f;
            // Registered in the trickle-down phase so Enter is handled before the text field
            // processes the key. StopPropagation keeps the key from reaching other handlers. Both
            // key codes and newline characters are checked, since either form can arrive.
            _searchField.RegisterCallback<KeyDownEvent>(e =>
            {
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter
                    || e.character == '\n' || e.character == '\r')
                {
                    Refetch();
                    e.StopPropagation();
                }
            }, TrickleDown.TrickleDown);

            // Raises ToolManager's text-focus flag while the search field has focus and lowers it
            // on focus out. Both handlers tolerate a missing ToolManager.
            _searchField.RegisterCallback<FocusInEvent>(_ =>
            {
                if (ToolManager.Instance != null)
                {
                    ToolManager.Instance.UITextFieldHasFocus = true;
                }
            });

            _searchField.RegisterCallback<FocusOutEvent>(_ =>
            {
                if (ToolManager.Instance != null)
                {
                    ToolManager.Instance.UITextFieldHasFocus = false;
                }
            });

            _header.Add(_searchField);

            // The button and the Enter key both call Refetch, which reads the trimmed field text
            // in BuildUrl.
            var searchBtn = new Button(Refetch) { text = "Search" };
            searchBtn.style.height = 30f;
            searchBtn.style.paddingLeft = searchBtn.style.paddingRight = 14f;
            searchBtn.style.marginRight = 16f;
            searchBtn.style.backgroundColor = AccentColor();
            searchBtn.style.color = Color.white;
            searchBtn.style.borderTopWidth = searchBtn.style.borderBottomWidth =
                searchBtn.style.borderLeftWidth = searchBtn.style.borderRightWidth = 0f;
            searchBtn.style.borderTopLeftRadius = searchBtn.style.borderTopRightRadius =
                searchBtn.style.borderBottomLeftRadius = searchBtn.style.borderBottomRightRadius = 6f;
            searchBtn.style.unityFontStyleAndWeight = FontStyle.Bold;
            _header.Add(searchBtn);

            var deleteCacheBtn = new Button(DeleteLocalCache) { text = "Delete cache" };
            deleteCacheBtn.style.height = 30f;
            deleteCacheBtn.style.paddingLeft = 12f;
            deleteCacheBtn.style.paddingRight = 12f;
            deleteCacheBtn.style.marginRight = 8f;
            deleteCacheBtn.style.fontSize = 11f;
            deleteCacheBtn.style.opacity = 0.75f;
            deleteCacheBtn.style.borderTopWidth = deleteCacheBtn.style.borderBottomWidth =
                deleteCacheBtn.style.borderLeftWidth = deleteCacheBtn.style.borderRightWidth = 0f;
            deleteCacheBtn.tooltip = "Delete locally cached product models, safezones, and thumbnails. They will be re-downloaded as needed.";
            _header.Add(deleteCacheBtn);

            // A transparent background leaves only the glyph visible.
            var closeBtn = new Button(Dismiss) { text = "✕" };
            closeBtn.style.width = 32f;
            closeBtn.style.height = 32f;
            closeBtn.style.fontSize = 16f;
            closeBtn.style.paddingLeft = 0f;
            closeBtn.style.paddingRight = 0f;
            closeBtn.style.borderTopWidth = closeBtn.style.borderBottomWidth = closeBtn.style.borderLeftWidth = closeBtn.style.borderRightWidth = 0f;
            closeBtn.style.backgroundColor = StyleKeyword.Null;
            _header.Add(closeBtn);

            _root.Add(_header);
            BuildSwitchBanner();
        }

        /// <summary>
        /// Builds the switch-mode notice, hidden by default. UpdateSwitchBanner shows it only while
        /// ProductCardController reports switch mode.
        /// </summary>
        private void BuildSwitchBanner()
        {
            _switchBanner = new VisualElement();
            _switchBanner.style.flexDirection = FlexDirection.Row;
            _switchBanner.style.alignItems = Align.Center;
            _switchBanner.style.paddingLeft = _switchBanner.style.paddingRight = 24f;
            _switchBanner.style.paddingTop = _switchBanner.style.paddingBottom = 10f;
            _switchBanner.style.backgroundColor = new Color(0.95f, 0.65f, 0.2f, 0.2f);
            _switchBanner.style.borderBottomWidth = 1f;
            _switchBanner.style.borderBottomColor = new Color(0.95f, 0.65f, 0.2f, 0.4f);
            _switchBanner.style.display = DisplayStyle.None;

            _switchBannerLabel = new Label("Select a replacement product — Esc to cancel.");
            _switchBannerLabel.style.flexGrow = 1f;
            _switchBannerLabel.style.fontSize = 13f;
            _switchBannerLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _switchBanner.Add(_switchBannerLabel);

            // Cancels switch mode and hides the banner right away while leaving the overlay open.
            var cancelBtn = new Button(() => { ProductCardController.CancelSwitchMode(); UpdateSwitchBanner(); }) { text = "Cancel" };
            cancelBtn.style.height = 26f;
            cancelBtn.style.paddingLeft = cancelBtn.style.paddingRight = 12f;
            cancelBtn.style.fontSize = 12f;
            _switchBanner.Add(cancelBtn);

            _root.Add(_switchBanner);
        }

        private void UpdateSwitchBanner()
        {
            if (_switchBanner == null) return;
            _switchBanner.style.display = ProductCardController.IsInSwitchMode ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Builds a fixed-width column with a heading and a vertical scroll view. Only the scroll's
        /// content container is kept, as _sidebar, so later rebuilds replace the category foldouts
        /// and leave the heading.
        /// </summary>
        private void BuildSidebar(VisualElement body)
        {
            _sidebarWrapper = new VisualElement();
            _sidebarWrapper.style.width = 300f;
            _sidebarWrapper.style.borderRightWidth = 1f;
            _sidebarWrapper.style.paddingTop = 18f;
            _sidebarWrapper.style.paddingLeft = 18f;
            _sidebarWrapper.style.paddingRight = 12f;
            _sidebarWrapper.style.paddingBottom = 18f;

            var heading = new Label("Categories");
            heading.style.fontSize = 12f;
            heading.style.unityFontStyleAndWeight = FontStyle.Bold;
            heading.style.marginBottom = 12f;
            heading.style.opacity = 0.75f;
            heading.style.letterSpacing = 1f;
            _sidebarWrapper.Add(heading);

            var scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.style.flexGrow = 1f;
            _sidebar = scroll.contentContainer;
            _sidebarWrapper.Add(scroll);

            body.Add(_sidebarWrapper);
        }

        /// <summary>
        /// Builds the main column: the filter bar on top, then a scrolling area with the count
        /// label and the wrapping card grid. A minimum width of zero lets the column shrink beside
        /// the fixed-width sidebar.
        /// </summary>
        private void BuildMainColumn(VisualElement body)
        {
            var column = new VisualElement();
            column.style.flexGrow = 1f;
            column.style.flexDirection = FlexDirection.Column;
            column.style.minWidth = 0f;

            BuildFilterBar(column);

            var scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.style.flexGrow = 1f;
            scroll.style.paddingLeft = scroll.style.paddingRight = 24f;
            scroll.style.paddingTop = scroll.style.paddingBottom = 16f;

            var gridHeader = new VisualElement();
            gridHeader.style.flexDirection = FlexDirection.Row;
            gridHeader.style.marginBottom = 12f;

            _countLabel = new Label("—")
            {
                name = "product-catalog-count",
            };
            _countLabel.style.fontSize = 13f;
            gridHeader.Add(_countLabel);

            scroll.Add(gridHeader);

            _grid = new VisualElement();
            _grid.style.flexDirection = FlexDirection.Row;
            _grid.style.flexWrap = Wrap.Wrap;
            scroll.Add(_grid);

            column.Add(scroll);

            body.Add(column);
        }

        /// <summary>
        /// Creates only the empty filter bar container. BuildFilterRow fills it after the filters
        /// have loaded.
        /// </summary>
        private void BuildFilterBar(VisualElement parent)
        {
            _filterBar = new VisualElement();
            _filterBar.style.paddingTop = _filterBar.style.paddingBottom = 12f;
            _filterBar.style.paddingLeft = _filterBar.style.paddingRight = 24f;
            _filterBar.style.borderBottomWidth = 1f;
            _filterBar.style.flexDirection = FlexDirection.Column;

            parent.Add(_filterBar);
        }

        /// <summary>
        /// Polls every 0.25 s through Invoke until FiltersCache is loaded, then builds the sidebar
        /// and filter row once. Polling stops if the component is inactive when a check fails.
        /// </summary>
        private void TryBuildFilterControls()
        {
            if (_builtFilters) return;
            if (!FiltersCache.IsLoaded)
            {
                if (isActiveAndEnabled) Invoke(nameof(TryBuildFilterControls), 0.25f);
                return;
            }
            // The flag is set before building, so any retry still scheduled returns immediately.
            _builtFilters = true;

            BuildCategorySidebar();
            BuildFilterRow();
        }

        // -------------------------------------------------------------------
        // Sidebar category tree
        // -------------------------------------------------------------------

        private void BuildCategorySidebar()
        {
            _sidebar.Clear();
            _categoryChips.Clear();

            FiltersResponse filters = FiltersCache.Current;
            if (filters?.categories == null) return;

            foreach (FilterCategory cat in filters.categories)
            {
                var foldout = new Foldout { text = cat.name, value = true };
                foldout.style.marginBottom = 10f;
                // Foldout headers use an inner Toggle, whose Label is styled here. Each lookup is
                // null-checked in case that structure is not found.
                var foldoutToggle = foldout.Q<Toggle>();
                if (foldoutToggle != null)
                {
                    var foldoutLabel = foldoutToggle.Q<Label>();
                    if (foldoutLabel != null)
                    {
                        foldoutLabel.style.fontSize = 13f;
                        foldoutLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
                    }
                }

                if (cat.sub != null)
                {
                    foreach (FilterSubItem sub in cat.sub)
                    {
                        VisualElement row = BuildSidebarRow(sub.name, sub.id, _state.CategorySubs);
                        foldout.Add(row);
                        // Indexed by sub id; if two categories share a sub id, the later row
                        // overwrites the earlier one here.
                        _categoryChips[sub.id] = row;
                    }
                }

                _sidebar.Add(foldout);
            }

            // New labels need the theme's text colors, so the theme is applied again after the
            // rebuild.
            ApplyTheme();
        }

        /// <summary>
        /// Builds a sidebar row that toggles id in stateSet, the caller's live filter set, so no
        /// separate copy needs to be kept in sync. A click flips membership, restyles the row,
        /// updates the count label and schedules a debounced refetch. Hover tinting applies only to
        /// unselected rows, so pointer enter and leave never erase the selected accent tint.
        /// </summary>
        private VisualElement BuildSidebarRow(string text, int id, HashSet<int> stateSet)
        {
            var row = new VisualElement();
            row.AddToClassList("catalog-sidebar-row");
            row.style.paddingLeft = 10f;
            row.style.paddingRight = 10f;
            row.style.paddingTop = 6f;
            row.style.paddingBottom = 6f;
            row.style.marginTop = 1f;
            row.style.borderTopLeftRadius = row.style.borderTopRightRadius =
                row.style.borderBottomLeftRadius = row.style.borderBottomRightRadius = 6f;
            row.style.flexDirection = FlexDirection.Row;
            row.style.alignItems = Align.Center;

            var label = new Label(text);
            label.style.fontSize = 12f;
            label.style.whiteSpace = WhiteSpace.Normal;
            label.style.flexGrow = 1f;
            row.Add(label);

            row.RegisterCallback<ClickEvent>(_ =>
            {
                if (stateSet.Contains(id))
                {
                    stateSet.Remove(id);
                }
                else
                {
                    stateSet.Add(id);
                }

                ApplyRowSelection(row, stateSet.Contains(id));
                UpdateActiveCount();
                RequestRefetchDebounced();
            });

            row.RegisterCallback<PointerEnterEvent>(_ =>
            {
                if (!stateSet.Contains(id))
                {
                    row.style.backgroundColor = HoverColor();
                }
            });
            row.RegisterCallback<PointerLeaveEvent>(_ =>
            {
                if (!stateSet.Contains(id))
                {
                    row.style.backgroundColor = StyleKeyword.Null;
                }
            });

            // Initial style follows the current state, so a rebuilt sidebar keeps its selections.
            ApplyRowSelection(row, stateSet.Contains(id));
            return row;
        }

        /// <summary>
        /// Hover tint for unselected sidebar rows, chosen from the current theme each time the
        /// pointer enters a row.
        /// </summary>
        private Color HoverColor()
        {
            return _theme == ShellTheme.Dark
                ? new Color(0.2f, 0.2f, 0.2f)
                : new Color(0.92f, 0.92f, 0.92f);
        }

        private Color AccentColor()
        {
            return new Color(0.0f, 0.7f, 0.78f);
        }

        /// <summary>
        /// An unselected row clears its background, but the border color is left as it is because a
        /// zero width hides it.
        /// </summary>
        private void ApplyRowSelection(VisualElement row, bool selected)
        {
            // Selected = accent tint + 3px accent left border.
            if (selected)
            {
                // Accent RGB with 0.18 alpha gives a light tint that keeps the row text readable.
                row.style.backgroundColor = new Color(AccentColor().r, AccentColor().g, AccentColor().b, 0.18f);
                row.style.borderLeftWidth = 3f;
                row.style.borderLeftColor = AccentColor();
            }
            else
            {
                row.style.backgroundColor = StyleKeyword.Null;
                row.style.borderLeftWidth = 0f;
            }
        }

        // -------------------------------------------------------------------
        // Filter pill rows
        // -------------------------------------------------------------------

        private void BuildFilterRow()
        {
            _filterBar.Clear();
            _ageChips.Clear();

            FiltersResponse filters = FiltersCache.Current;
            if (filters == null) return;

            // Filter chips: only Age.
            if (filters.ages != null && filters.ages.Count > 0)
            {
                var row = MakeRow("Age");
                foreach (FilterAge age in filters.ages)
                {
                    int ageId = age.id;
                    // The pill starts in the state's current selection. The click closure looks up
                    // _ageChips by the captured ageId at click time, so it restyles the pill that
                    // belongs to the current build.
                    VisualElement pill = BuildPill(ProductFormat.LocalizeAgeLabel(age.name), _state.Ages.Contains(ageId), () =>
                    {
                        if (_state.Ages.Contains(ageId)) _state.Ages.Remove(ageId);
                        else _state.Ages.Add(ageId);
                        ApplyPillSelection(_ageChips[ageId], _state.Ages.Contains(ageId));
                        UpdateActiveCount();
                        RequestRefetchDebounced();
                    });
                    _ageChips[ageId] = pill;
                    row.Add(pill);
                }
                _filterBar.Add(row);
            }

            if (filters.ranges != null)
            {
                var rangesRow = new VisualElement();
                rangesRow.style.flexDirection = FlexDirection.Row;
                rangesRow.style.flexWrap = Wrap.Wrap;
                rangesRow.style.marginTop = 12f;

                // New label instances on every rebuild. The fields then point at the labels that
                // are actually displayed, which OnUnitsChanged updates.
                _capacityValueLabel = new Label();
                _areaValueLabel = new Label();
                _dropValueLabel = new Label();

                AddRange(
                    rangesRow,
                    "Capacity",
                    filters.ranges.capacity,
                    _capacityValueLabel,
                    (min, max) =>
                    {
                        // Values are truncated toward zero, so a handle at 12.7 stores 12. The
                        // state changes only when a handle moves, so an untouched slider sends no
                        // capacity bound.
                        _state.MinCapacity = (int)min;
                        _state.MaxCapacity = (int)max;
                        UpdateActiveCount();
                    },
                    v => $"{(int)v}");

                _areaSlider = AddRange(
                    rangesRow,
                    "Area",
                    filters.ranges.security_area,
                    _areaValueLabel,
                    (min, max) =>
                    {
                        _state.MinArea = (int)min;
                        _state.MaxArea = (int)max;
                        UpdateActiveCount();
                    },
                    v => UnitsManager.FormatRawArea(v));

                _dropSlider = AddRange(
                    rangesRow,
                    "Free fall height",
                    filters.ranges.drop_height,
                    _dropValueLabel,
                    (min, max) =>
                    {
                        // Drop height stays a float. A handle at exactly 0 clears that bound, so a
                        // range of 0 to 3.5 sends only max_d_h=3.5.
                        _state.MinDrop = (min == 0) ? null : (float?)min;
                        _state.MaxDrop = (max == 0) ? null : (float?)max;
                        UpdateActiveCount();
                    },
                    v => UnitsManager.FormatRawLength(v));

                _filterBar.Add(rangesRow);
            }

            var bottomRow = new VisualElement();
            bottomRow.style.flexDirection = FlexDirection.Row;
            bottomRow.style.alignItems = Align.Center;
            bottomRow.style.marginTop = 14f;

            var sortLabel = new Label("Sort");
            sortLabel.style.marginRight = 8f;
            sortLabel.style.alignSelf = Align.Center;
            sortLabel.style.fontSize = 12f;
            bottomRow.Add(sortLabel);

            // Index order must match SortValue, which maps each position to the sort code sent to
            // the server.
            _sortDropdown = new DropdownField(
                new List<string> { "Newest", "Popular", "Capacity ↓", "Capacity ↑", "Area ↓", "Area ↑" },
                0);
            _sortDropdown.style.width = 160f;
            // Sort changes fetch at once instead of through the debounce. Any pick, including
            // Newest, sets a non-empty Sort, which counts as an active filter.
            _sortDropdown.RegisterValueChangedCallback(_ =>
            {
                _state.Sort = SortValue(_sortDropdown.index);
                UpdateActiveCount();
                Refetch();
            });
            bottomRow.Add(_sortDropdown);

            var spacer = new VisualElement();
            spacer.style.flexGrow = 1f;
            bottomRow.Add(spacer);

            _activeCountLabel = new Label("No filters")
            {
                name = "product-catalog-count",
            };
            _activeCountLabel.style.fontSize = 11f;
            _activeCountLabel.style.marginRight = 12f;
            _activeCountLabel.style.alignSelf = Align.Center;
            bottomRow.Add(_activeCountLabel);

            _clearBtn = new Button(ClearFilters) { text = "Clear filters" };
            _clearBtn.AddToClassList("top-menu-btn");
            _clearBtn.style.height = 30f;
            _clearBtn.style.paddingLeft = _clearBtn.style.paddingRight = 14f;
            bottomRow.Add(_clearBtn);

            _filterBar.Add(bottomRow);
            // Refreshes the count immediately, so a rebuilt bar shows the current totals instead
            // of the label's starting text.
            UpdateActiveCount();
            ApplyTheme();
        }

        /// <summary>
        /// Resets every part of the filter state. The sidebar and filter bar are then rebuilt so
        /// every row, pill and slider shows its default look and the sort menu returns to its first
        /// entry. One fetch then runs with no filters.
        /// </summary>
        private void ClearFilters()
        {
            _state.CategorySubs.Clear();
            _state.Collections.Clear();
            _state.Ages.Clear();
            _state.Activities.Clear();
            _state.GroupSubs.Clear();
            _state.MinCapacity = _state.MaxCapacity = null;
            _state.MinArea = _state.MaxArea = null;
            _state.MinDrop = _state.MaxDrop = null;
            _state.Sort = null;
            // Reset search field too so the next Refetch picks up the cleared
            // state, otherwise the old keyword would persist silently.
            if (_searchField != null)
            {
                _searchField.SetValueWithoutNotify(string.Empty);
            }
            // Rebuilding creates fresh sliders at their full ranges and a sort menu at index 0,
            // matching the cleared state without firing change callbacks.
            BuildCategorySidebar();
            BuildFilterRow();
            Refetch();
        }

        /// <summary>
        /// Counts each selected id as one filter and each range with either bound set as one, plus
        /// one for a sort choice. For example, two categories, one age, a moved area slider and
        /// Popular sort give "5 filters". It does nothing until the filter row exists.
        /// </summary>
        private void UpdateActiveCount()
        {
            if (_activeCountLabel == null) return;
            int active = _state.CategorySubs.Count + _state.Ages.Count
                       + _state.Activities.Count + _state.GroupSubs.Count + _state.Collections.Count;
            if (_state.MinCapacity.HasValue || _state.MaxCapacity.HasValue) active++;
            if (_state.MinArea.HasValue || _state.MaxArea.HasValue) active++;
            if (_state.MinDrop.HasValue || _state.MaxDrop.HasValue) active++;
            if (!string.IsNullOrEmpty(_state.Sort)) active++;
            _activeCountLabel.text = active == 0 ? "No filters" : $"{active} filter{(active == 1 ? "" : "s")}";
        }

        /// <summary>
        /// Builds a rounded, bordered chip. onToggle decides how the state changes, and the chip's
        /// initial look follows isSelected.
        /// </summary>
        private VisualElement BuildPill(string text, bool isSelected, Action onToggle)
        {
            var pill = new VisualElement();
            pill.AddToClassList("catalog-pill");
            pill.style.paddingTop = pill.style.paddingBottom = 6f;
            pill.style.paddingLeft = pill.style.paddingRight = 12f;
            pill.style.marginRight = 6f;
            pill.style.marginBottom = 6f;
            pill.style.borderTopLeftRadius = pill.style.borderTopRightRadius = pill.style.borderBottomLeftRadius = pill.style.borderBottomRightRadius = 14f;
            pill.style.borderTopWidth = pill.style.borderBottomWidth = pill.style.borderLeftWidth = pill.style.borderRightWidth = 1f;

            var label = new Label(text);
            label.style.fontSize = 12f;
            pill.Add(label);

            pill.RegisterCallback<ClickEvent>(_ => onToggle?.Invoke());
            ApplyPillSelection(pill, isSelected);
            return pill;
        }

        /// <summary>
        /// Selected pills are filled with the accent color and given white text, which
        /// ApplyTextColor leaves alone. Unselected pills clear the inline text color so the next
        /// theme pass recolors them.
        /// </summary>
        private void ApplyPillSelection(VisualElement pill, bool selected)
        {
            Color borderColor = _theme == ShellTheme.Dark ? new Color(0.30f, 0.30f, 0.30f) : new Color(0.78f, 0.78f, 0.78f);

            if (selected)
            {
                pill.style.backgroundColor = AccentColor();
                pill.style.borderTopColor = pill.style.borderBottomColor = pill.style.borderLeftColor = pill.style.borderRightColor = AccentColor();

                var lbl = pill.Q<Label>();
                if (lbl != null) lbl.style.color = Color.white;
            }
            else
            {
                pill.style.backgroundColor = StyleKeyword.Null;
                pill.style.borderTopColor = pill.style.borderBottomColor = pill.style.borderLeftColor = pill.style.borderRightColor = borderColor;
                var lbl = pill.Q<Label>();
                if (lbl != null) lbl.style.color = StyleKeyword.Null;
            }
        }

        /// <summary>
        /// Maps dropdown positions 1 to 5 to server sort codes. Index 0, and any index outside 1 to
        /// 5, maps to "new".
        /// </summary>
        private static string SortValue(int idx)
        {
            return idx switch
            {
                1 => "pop",
                2 => "c_d",
                3 => "c_a",
                4 => "a_d",
                5 => "a_a",
                _ => "new",
            };
        }

        /// <summary>
        /// Creates a wrapping horizontal row headed by a caption, used for a group of pills.
        /// </summary>
        private static VisualElement MakeRow(string label)
        {
            var row = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row, flexWrap = Wrap.Wrap,
                    alignItems = Align.Center
                },
            };
            var l = new Label(label);
            l.style.marginRight = 10f;
            row.Add(l);
            return row;
        }

        /// <summary>
        /// Adds a labelled MinMaxSlider that spans the cached range and starts with both handles at
        /// the ends. Each move rewrites the value label with valueFormatter, passes the raw handle
        /// values to onChange, and schedules a debounced refetch. It returns null and adds nothing
        /// when the range is missing from the filters response.
        /// </summary>
        private MinMaxSlider AddRange(
            VisualElement parent,
            string label,
            FilterRange range,
            Label valueLabel,
            Action<float, float> onChange,
            Func<float, string> valueFormatter)
        {
            if (range == null) return null;
            var group = new VisualElement();
            group.style.flexDirection = FlexDirection.Column;
            group.style.marginRight = 22f;
            group.style.marginBottom = 6f;

            var labelRow = new VisualElement();
            labelRow.style.flexDirection = FlexDirection.Row;
            labelRow.style.justifyContent = Justify.SpaceBetween;
            labelRow.style.width = 220f;
            labelRow.style.marginBottom = 4f;

            var lbl = new Label(label);
            lbl.style.fontSize = 12f;
            lbl.style.unityFontStyleAndWeight = FontStyle.Bold;
            labelRow.Add(lbl);

            valueLabel.style.fontSize = 11f;
            // Sets the label to the full range before any slider event, using the same formatter
            // as the change handler.
            valueLabel.text = $"{valueFormatter(range.min)} – {valueFormatter(range.max)}";
            labelRow.Add(valueLabel);

            group.Add(labelRow);

            var slider = new MinMaxSlider(range.min, range.max, range.min, range.max);
            slider.style.width = 220f;
            slider.RegisterValueChangedCallback(e =>
            {
                valueLabel.text = $"{valueFormatter(e.newValue.x)} – {valueFormatter(e.newValue.y)}";
                // Drop height is in metres (float filter); capacity and area take whole numbers.
                onChange(e.newValue.x, e.newValue.y);
                RequestRefetchDebounced();
            });
            group.Add(slider);

            parent.Add(group);
            return slider;
        }

        // =====================================================================
        // Fetching
        // =====================================================================

        private void RequestRefetchDebounced()
        {
            if (_filterDebounceCo != null) StopCoroutine(_filterDebounceCo);
            _filterDebounceCo = StartCoroutine(DebouncedRefetch());
        }

        private IEnumerator DebouncedRefetch()
        {
            yield return new WaitForSeconds(FilterDebounceSeconds);
            // Cleared before Refetch, so a new request made during that fetch starts a new timer
            // rather than stopping a finished coroutine.
            _filterDebounceCo = null;
            Refetch();
        }

        /// <summary>
        /// Abandons any fetch that is running and disposes its request, then reloads from page 1.
        /// The product list is cleared before the new request is sent, so older pages are never
        /// mixed with results for new filters.
        /// </summary>
        private void Refetch()
        {
            if (_fetchCo != null) { StopCoroutine(_fetchCo); _fetchReq?.Dispose(); }
            _products.Clear();
            _nextPage = 1;
            _hasMorePages = false;
            _fetchCo = StartCoroutine(FetchPage(true));
        }

        /// <summary>
        /// Appends the next page. It is ignored while another fetch is running or when the server
        /// reported no more pages.
        /// </summary>
        private void LoadMore()
        {
            if (_fetchCo != null || !_hasMorePages) return;
            _fetchCo = StartCoroutine(FetchPage(false));
        }

        /// <summary>
        /// Fetches _nextPage with a bearer token and appends the results to _products. The grid is
        /// re-rendered from the full list each time, so replace only changes whether "Loading…" is
        /// shown. Any failure (no token, network error, bad JSON) puts a message in the count
        /// label, leaves the page number and list unchanged, and clears _fetchCo so later fetches
        /// can run.
        /// </summary>
        private IEnumerator FetchPage(bool replace)
        {
            // Without a live session no request is sent.
            string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (string.IsNullOrEmpty(token))
            {
                _countLabel.text = "Not logged in.";
                _fetchCo = null;
                yield break;
            }

            if (replace)
            {
                _countLabel.text = "Loading…";
            }

            string url = BuildUrl(_nextPage);
            // The using declaration disposes the request when the coroutine finishes or is
            // stopped.
            using var req = UnityWebRequest.Get(url);
            _fetchReq = req;
            req.SetRequestHeader("Accept", "application/json");
            req.SetRequestHeader("Authorization", $"Bearer {token}");

            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                _countLabel.text = $"Error: {req.error}";
                _fetchCo = null;
                yield break;
            }

            ProductResponse resp;
            try
            {
                resp = JsonConvert.DeserializeObject<ProductResponse>(req.downloadHandler.text);
            }
            catch (Exception e)
            {
                _countLabel.text = $"Parse error: {e.Message}";
                _fetchCo = null;
                yield break;
            }

            // A null response or missing data adds nothing. A missing has_more counts as no more
            // pages.
            if (resp?.data != null) _products.AddRange(resp.data);
            _hasMorePages = resp?.pagination?.has_more ?? false;

            // Falls back to the number of loaded products when the server gives no total.
            int total = resp?.pagination?.total ?? _products.Count;

            // Advances only after a parsed response, so a failed page can be requested again.
            _nextPage++;

            RenderGrid(total);

            _fetchCo = null;
        }

        /// <summary>
        /// Builds the query from the page, the trimmed search text and every filter in _state. Sets
        /// become repeated array keys, and unset bounds and sort are omitted. For example, page 2,
        /// search "swing", age 3 and a minimum capacity of 10 give
        /// ?lang=en&amp;per_page=24&amp;page=2&amp;s=swing&amp;e[]=3&amp;min_c=10.
        /// </summary>
        private string BuildUrl(int page)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(ProductsEndpoint);
            sb.Append("?lang=").Append(UnityWebRequest.EscapeURL(_lang));
            sb.Append("&per_page=").Append(PerPage);
            sb.Append("&page=").Append(page);

            // Whitespace-only search text is treated as no search.
            string s = _searchField != null ? _searchField.value.Trim() : string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                sb.Append("&s=").Append(UnityWebRequest.EscapeURL(s));
            }

            foreach (int id in _state.CategorySubs) sb.Append("&cat[]=").Append(id);
            foreach (int id in _state.Ages) sb.Append("&e[]=").Append(id);
            foreach (int id in _state.Activities) sb.Append("&a[]=").Append(id);
            foreach (int id in _state.GroupSubs) sb.Append("&g[]=").Append(id);
            foreach (int id in _state.Collections) sb.Append("&c[]=").Append(id);

            if (_state.MinCapacity.HasValue) sb.Append("&min_c=").Append(_state.MinCapacity.Value);
            if (_state.MaxCapacity.HasValue) sb.Append("&max_c=").Append(_state.MaxCapacity.Value);
            if (_state.MinArea.HasValue) sb.Append("&min_s_a=").Append(_state.MinArea.Value);
            if (_state.MaxArea.HasValue) sb.Append("&max_s_a=").Append(_state.MaxArea.Value);
            // Invariant culture keeps a decimal point in drop heights, so 1.5 is never sent as 1,5
            // under locales that use a comma.
            if (_state.MinDrop.HasValue) sb.Append("&min_d_h=").Append(_state.MinDrop.Value.ToString(CultureInfo.InvariantCulture));
            if (_state.MaxDrop.HasValue) sb.Append("&max_d_h=").Append(_state.MaxDrop.Value.ToString(CultureInfo.InvariantCulture));

            if (!string.IsNullOrEmpty(_state.Sort)) sb.Append("&sort=").Append(_state.Sort);

            return sb.ToString();
        }

        // =====================================================================
        // Rendering
        // =====================================================================

        private void RenderGrid(int totalAvailable)
        {
            _grid.Clear();
            // The old button is discarded with the grid, so the field never refers to a detached
            // button.
            _loadMoreBtn = null;

            _countLabel.text = totalAvailable > _products.Count
                ? $"{_products.Count} of {totalAvailable} products"
                : $"{_products.Count} products";

            foreach (Product p in _products)
            {
                _grid.Add(BuildCard(p));
            }

            if (_products.Count == 0)
            {
                _countLabel.text = "No products match these filters.";
            }

            if (_hasMorePages)
            {
                _loadMoreBtn = new Button(LoadMore) { text = "Load more" };
                _loadMoreBtn.style.width = 200f;
                _loadMoreBtn.style.height = 36f;
                _loadMoreBtn.style.marginTop = 12f;
                _loadMoreBtn.style.alignSelf = Align.Center;
                _grid.Add(_loadMoreBtn);
            }

            // New card and button labels need the current theme's text colors.
            ApplyTheme();
        }

        /// <summary>
        /// Builds one card with its thumbnail, name, code and badges. Colors are fixed from the
        /// theme at build time. Products without an fbx_file are faded, tagged NO MODEL and
        /// returned before any hover or click handler is added, so they can be browsed but not
        /// placed.
        /// </summary>
        private VisualElement BuildCard(Product product)
        {
            bool isDark = _theme == ShellTheme.Dark;
            bool hasModel = !string.IsNullOrEmpty(product.fbx_file);
            Color cardBg = isDark ? new Color(0.18f, 0.18f, 0.18f) : Color.white;
            Color thumbBg = Color.white; // Always keep white so product images start seamlessly
            Color border = isDark ? new Color(0.25f, 0.25f, 0.25f) : new Color(0.85f, 0.85f, 0.85f);

            var card = new VisualElement();
            card.AddToClassList("catalog-card");
            if (!hasModel)
            {
                // Faded so users immediately see that the card is browsable
                // but not placeable.
                card.style.opacity = 0.55f;
            }
            card.style.width = 200f;
            card.style.height = 260f;
            card.style.marginRight = 14f;
            card.style.marginBottom = 14f;
            card.style.backgroundColor = cardBg;
            card.style.borderTopLeftRadius = card.style.borderTopRightRadius =
                card.style.borderBottomLeftRadius = card.style.borderBottomRightRadius = 10f;
            card.style.borderTopWidth = card.style.borderBottomWidth =
                card.style.borderLeftWidth = card.style.borderRightWidth = 1f;
            card.style.borderTopColor = card.style.borderBottomColor =
                card.style.borderLeftColor = card.style.borderRightColor = border;
            card.style.paddingTop = card.style.paddingBottom = card.style.paddingLeft = card.style.paddingRight = 10f;
            card.style.overflow = Overflow.Hidden;

            var thumb = new VisualElement();
            thumb.style.height = 140f;
            thumb.style.backgroundColor = thumbBg;
            thumb.style.borderTopLeftRadius = thumb.style.borderTopRightRadius =
                thumb.style.borderBottomLeftRadius = thumb.style.borderBottomRightRadius = 6f;
            thumb.style.marginBottom = 10f;
            thumb.style.unityBackgroundScaleMode = ScaleMode.ScaleToFit;
            card.Add(thumb);

            if (!string.IsNullOrEmpty(product.featured_image))
            {
                // A value starting with http is used as is. A relative path gets the image base,
                // with one slash inserted if missing, so "img/a.png" and "/img/a.png" resolve to
                // the same URL.
                string url = product.featured_image.StartsWith("http")
                    ? product.featured_image
                    : ImageBaseUrl + (product.featured_image.StartsWith("/") ? "" : "/") + product.featured_image;
                // The sprite arrives asynchronously and is applied only if it is non-null and the
                // thumbnail is still attached to a parent.
                ImageCache.Instance.RequestSprite(url, sprite =>
                {
                    if (sprite != null && thumb.parent != null)
                    {
                        thumb.style.backgroundImage = new StyleBackground(sprite);
                    }
                });
            }

            // The display name falls back from list_name to name to code.
            var name = new Label(!string.IsNullOrEmpty(product.list_name)
                ? product.list_name
                : (!string.IsNullOrEmpty(product.name) ? product.name : product.code));
            name.style.fontSize = 13f;
            name.style.unityFontStyleAndWeight = FontStyle.Bold;
            name.style.whiteSpace = WhiteSpace.Normal;
            name.style.overflow = Overflow.Hidden;
            name.style.textOverflow = TextOverflow.Ellipsis;
            name.style.marginBottom = 4f;
            card.Add(name);

            var code = new Label(product.code);
            code.style.fontSize = 11f;
            code.style.opacity = 0.65f;
            card.Add(code);

            if (product.popular)
            {
                var badge = new Label("POPULAR");
                badge.style.position = Position.Absolute;
                badge.style.top = 14f;
                badge.style.right = 14f;
                badge.style.paddingTop = 2f;
                badge.style.paddingBottom = 2f;
                badge.style.paddingLeft = 6f;
                badge.style.paddingRight = 6f;
                badge.style.fontSize = 9f;
                badge.style.unityFontStyleAndWeight = FontStyle.Bold;
                badge.style.color = Color.white;
                badge.style.backgroundColor = new Color(0.95f, 0.55f, 0.2f);
                badge.style.borderTopLeftRadius = badge.style.borderTopRightRadius =
                    badge.style.borderBottomLeftRadius = badge.style.borderBottomRightRadius = 3f;
                card.Add(badge);
            }

            // CACHED appears only for products that have a model file already downloaded. Because
            // it requires hasModel, it never shares the top-left corner with the NO MODEL tag.
            bool alreadyDownloaded = hasModel
                && ModelFileCache.Instance.GetState(product.code) == ModelFileCache.FileState.Downloaded;

            if (alreadyDownloaded)
            {
                var cached = new Label("CACHED");
                cached.style.position = Position.Absolute;
                cached.style.top = 14f;
                cached.style.left = 14f;
                cached.style.paddingTop = 2f;
                cached.style.paddingBottom = 2f;
                cached.style.paddingLeft = 6f;
                cached.style.paddingRight = 6f;
                cached.style.fontSize = 9f;
                cached.style.unityFontStyleAndWeight = FontStyle.Bold;
                cached.style.color = Color.white;
                cached.style.backgroundColor = new Color(0.16f, 0.65f, 0.31f);
                cached.style.borderTopLeftRadius = cached.style.borderTopRightRadius =
                    cached.style.borderBottomLeftRadius = cached.style.borderBottomRightRadius = 3f;
                card.Add(cached);
            }

            if (!hasModel)
            {
                var tag = new Label("NO MODEL");
                tag.style.position = Position.Absolute;
                tag.style.top = 14f;
                tag.style.left = 14f;
                tag.style.paddingTop = 2f;
                tag.style.paddingBottom = 2f;
                tag.style.paddingLeft = 6f;
                tag.style.paddingRight = 6f;
                tag.style.fontSize = 9f;
                tag.style.unityFontStyleAndWeight = FontStyle.Bold;
                tag.style.color = Color.white;
                tag.style.backgroundColor = new Color(0.7f, 0.2f, 0.2f);
                tag.style.borderTopLeftRadius = tag.style.borderTopRightRadius =
                    tag.style.borderBottomLeftRadius = tag.style.borderBottomRightRadius = 3f;
                card.Add(tag);
                return card;
            }

            card.RegisterCallback<PointerEnterEvent>(_ =>
            {
                card.style.backgroundColor = isDark ? new Color(0.22f, 0.22f, 0.22f) : new Color(0.98f, 0.98f, 0.98f);
            });
            card.RegisterCallback<PointerLeaveEvent>(_ =>
            {
                card.style.backgroundColor = cardBg;
            });

            // The click handler captures this card's product, so the click acts on that product
            // even after later re-renders.
            card.RegisterCallback<ClickEvent>(_ => OnCardClicked(product));

            return card;
        }

        // =====================================================================
        // Place / Switch
        // =====================================================================

        private void OnCardClicked(Product product)
        {
            // Switch-mode picker: consume the target, dismiss, and replace in place.
            if (ProductCardController.IsInSwitchMode)
            {
                SceneObject target = ProductCardController.ConsumeSwitchTarget(out bool flipped);
                Dismiss();
                if (target != null)
                {
                    ReplaceWithProduct(product, target, flipped);
                }
                return;
            }

            Dismiss();
            PlaceProduct(product);
        }

        /// <summary>
        /// Records the target's position, rotation and scale, then reuses the local model file or
        /// downloads it, wrapping the load in AfterSafezone. The new model gets the saved
        /// transform, matches the target's flip, replaces the target in the safezone registry and
        /// scene, and becomes the only selection.
        /// </summary>
        private void ReplaceWithProduct(Product product, SceneObject target, bool flipped)
        {
            // The transform is captured now because the target may change or be destroyed during
            // the asynchronous download and load.
            Vector3 pos = target.transform.position;
            Vector3 rot = target.transform.eulerAngles;
            Vector3 scale = target.transform.localScale;

            Action<string> load = AfterSafezone(product, LoadAndReplace);

            ModelFileCache fileCache = ModelFileCache.Instance;
            string localPath = fileCache.GetLocalPath(product.code);
            // A model already on disk skips the download but still waits for the safezone step.
            if (!string.IsNullOrEmpty(localPath))
            {
                load(localPath);
                return;
            }

            GlobalLoadingBar.Instance.Show($"Downloading {product.code}...");
            fileCache.Download(
                product,
                p => GlobalLoadingBar.Instance.SetProgress(p * 0.5f, null),
                (ok, path) =>
                {
                    // On failure the bar is hidden and a warning is logged. load is never called,
                    // so nothing is placed and the target is kept.
                    if (!ok || string.IsNullOrEmpty(path))
                    {
                        GlobalLoadingBar.Instance.Hide();
                        Debug.LogWarning($"[Catalog] Download failed for {product.code}");
                        return;
                    }

                    load(path);
                });

            void LoadAndReplace(string modelPath)
            {
                bool isCached = ModelLoader.Instance.IsCached(product.code);
                if (!isCached)
                {
                    GlobalLoadingBar.Instance.Show($"Loading {product.code}...");
                }

                ModelLoader.Instance.LoadOrInstantiate(
                    modelPath,
                    product,
                    pos,
                    p => { if (!isCached) GlobalLoadingBar.Instance.SetProgress(p, null); },
                    model =>
                    {
                        GlobalLoadingBar.Instance.Hide();
                        // A null model leaves the original target in place.
                        if (model == null) return;
                        ModelLoader.ProcessMaterials(model);
                        model.transform.eulerAngles = rot;
                        model.transform.localScale = scale;

                        var newObj = model.GetComponent<SceneObject>();
                        // Registering already applied the product's remembered flip.
                        if (flipped && newObj != null && !SafezoneManager.Instance.IsFlipped(newObj))
                        {
                            SafezoneManager.Instance.FlipSafezone(newObj);
                        }

                        // Unity's null check also catches a target destroyed while loading, so a
                        // destroyed target is neither unregistered nor destroyed again.
                        if (target != null)
                        {
                            SafezoneManager.Instance.Unregister(target);
                            Destroy(target.gameObject);
                        }

                        // Select the freshly placed replacement using the
                        // manager's single-select entry point.
                        if (newObj != null)
                        {
                            SelectionManager.Instance.SetSelection(new HashSet<SceneObject> { newObj });
                        }
                    });
            }
        }

        // =====================================================================
        // Delete Local Cache
        // =====================================================================

        private void DeleteLocalCache()
        {
            CacheManager.ClearAll();
            Refetch();
        }

        /// <summary>
        /// Places a new copy of the product: it uses the local file when present, otherwise
        /// downloads it with progress on the first half of the bar. In either case the load waits
        /// for the safezone step through AfterSafezone.
        /// </summary>
        private void PlaceProduct(Product product)
        {
            Action<string> load = AfterSafezone(product, path => LoadAndInstantiate(product, path));

            ModelFileCache fileCache = ModelFileCache.Instance;
            string localPath = fileCache.GetLocalPath(product.code);
            if (!string.IsNullOrEmpty(localPath))
            {
                load(localPath);
                return;
            }

            GlobalLoadingBar.Instance.Show($"Downloading {product.code}...");
            fileCache.Download(
                product,
                p => GlobalLoadingBar.Instance.SetProgress(p * 0.5f, null),
                (ok, path) =>
                {
                    if (!ok || string.IsNullOrEmpty(path))
                    {
                        GlobalLoadingBar.Instance.Hide();
                        Debug.LogWarning($"[Catalog] Download failed for {product.code}");
                        return;
                    }

                    load(path);
                });
        }

        // The model registers with the safezone on disk: load(model path) runs once both the download and the
        // safezone pipeline have ended, as the cards wait for both.
        private static Action<string> AfterSafezone(Product product, Action<string> load)
        {
            string modelPath = null;
            bool safezoneDone = false;
            SafezoneFileCache.Instance.EnsureSafezone(product, _ => { safezoneDone = true; if (modelPath != null) load(modelPath); });
            return path => { modelPath = path; if (safezoneDone) load(path); };
        }

        /// <summary>
        /// Progress maps the load into the second half of the bar, so p = 0.4 shows 0.7. A model
        /// already cached in ModelLoader shows no bar and no progress.
        /// </summary>
        private void LoadAndInstantiate(Product product, string localPath)
        {
            bool isCached = ModelLoader.Instance.IsCached(product.code);
            if (!isCached)
            {
                GlobalLoadingBar.Instance.Show($"Loading {product.code}...");
            }

            // The null position argument leaves placement to ModelLoader. Placing through
            // AddModelCommand makes the new model undoable.
            ModelLoader.Instance.LoadOrInstantiate(
                localPath,
                product,
                null,
                p => { if (!isCached) GlobalLoadingBar.Instance.SetProgress(0.5f + (p * 0.5f), null); },
                model =>
                {
                    GlobalLoadingBar.Instance.Hide();
                    // Recorded for undo, as the catalogue's product cards do.
                    if (model != null)
                        Commands.CommandManager.Instance.Execute(new Commands.AddModelCommand(model));
                });
        }

        /// <summary>
        /// Filter state that survives rebuilds and overlay reopenings. A null bound or sort is
        /// omitted from the URL, each id set becomes a repeated array parameter, and ClearFilters
        /// resets every field.
        /// </summary>
        private class FilterState
        {
            public int? MinCapacity;
            public int? MaxCapacity;
            public int? MinArea;
            public int? MaxArea;
            public float? MinDrop;
            public float? MaxDrop;
            public string Sort;
            public readonly HashSet<int> CategorySubs = new HashSet<int>();
            public readonly HashSet<int> Collections = new HashSet<int>();
            public readonly HashSet<int> Ages = new HashSet<int>();
            public readonly HashSet<int> Activities = new HashSet<int>();
            public readonly HashSet<int> GroupSubs = new HashSet<int>();
        }
    }
}
