/*
 * Shows a modal overlay for one placed scene object and fills it with catalogue data, looked up by
 * the object's product code in the shared product cache. Show registers the panel with the overlay
 * manager, makes it visible and calls PopulateData. PopulateData writes dash placeholders, then
 * either applies the product at once or, while the cache is still loading, subscribes
 * OnCacheLoaded and starts the load. Hide undoes all of this and clears _currentObject. The late
 * cache and image callbacks check that field and _isVisible before they write to the UI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Commands;
using UIOverhaul.Products;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UIOverhaul.Units;
using UIOverhaul.Utilities;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Product info overlay. Shows the catalogue data of a scene object,
    /// loaded from the cached <see cref="ProductCache"/> product list.
    /// </summary>
    public class ProductInfoPanel : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Holds the single live instance. The Instance getter creates a host GameObject on first
        /// access, and that object's Awake assigns this field.
        /// </summary>
        private static ProductInfoPanel _instance;

        private UIDocument _uiDocument;
        private VisualElement _overlay;
        private Label _nameLabel;
        private Label _codeLabel;
        private VisualElement _image;
        private Label _imageLoading;

        private Label _ageValue;
        private Label _capacityValue;
        private Label _dropHeightValue;
        private Label _dimensionsValue;
        private Label _heightValue;
        private Label _safezoneValue;

        private Button _closeBtn;
        private Button _deleteBtn;

        /// <summary>
        /// Holds the object the panel is describing. It is null while the panel is hidden, and the
        /// cache-loaded and unit-change handlers test it before refreshing.
        /// </summary>
        private SceneObject _currentObject;
        private bool _isVisible;
        private string _requestedImageUrl;

        public static ProductInfoPanel Instance
        {
            get
            {
                // AddComponent runs Awake immediately, so _instance is already set when the next
                // line returns it.
                if (_instance == null) Create();
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        private void Awake()
        {
            // A second copy destroys its own GameObject and returns before it builds UI or
            // subscribes to events, so only the first instance holds the document and the
            // handlers.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            SetupUIDocument();
            BuildUI();
            // The panel starts with the overlay set to display None and with no current object.
            Hide();

            UnitsManager.Instance.OnUnitsChanged += OnUnitsChanged;
        }

        private void OnDestroy()
        {
            // The code checks Exists first, so teardown doesn't call Instance when no cache is
            // present.
            if (ProductCache.Exists)
                ProductCache.Instance.OnLoaded -= OnCacheLoaded;
            if (UnitsManager.Instance != null)
                UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= OnShellThemeChanged;
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// Repopulates the whole panel so that the length and area fields are formatted again after
        /// a unit switch. It does nothing while the panel is hidden.
        /// </summary>
        private void OnUnitsChanged(UnitSystem _)
        {
            if (_isVisible && _currentObject != null) PopulateData(_currentObject);
        }

        /// <summary>
        /// Open the panel for a given object. Populates immediately from
        /// the in-memory <see cref="ProductCache"/>; if the cache is not
        /// loaded yet, starts loading it and fills in the data once it is.
        /// </summary>
        /// <param name="obj">Scene object whose product code to look up.</param>
        public void Show(SceneObject obj)
        {
            if (obj == null) return;

            // Registering lets the shared dismiss dispatcher close this panel through
            // IDismissable.Dismiss.
            OverlayManager.Instance.Register(this);

            _currentObject = obj;
            _isVisible = true;
            _overlay.style.display = DisplayStyle.Flex;

            PopulateData(obj);
        }

        public void Hide()
        {
            _isVisible = false;
            _overlay.style.display = DisplayStyle.None;
            _currentObject = null;

            // Drops any pending cache subscription, so a load that finishes after the panel closes
            // doesn't refill it. OnCacheLoaded also checks _isVisible as a second guard.
            if (ProductCache.Exists)
                ProductCache.Instance.OnLoaded -= OnCacheLoaded;

            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => Hide();

        /// <summary>
        /// Tries three outcomes in order. It first shows the raw code with dashes, then applies the
        /// cached product if one is found. If none is found and the cache isn't loaded yet, it
        /// shows Loading and waits for OnCacheLoaded. If the cache is loaded and the code is still
        /// missing, it shows No data. A null product code becomes the dash string and is looked up
        /// like any other code.
        /// </summary>
        private void PopulateData(SceneObject obj)
        {
            string code = obj.ProductCode ?? "—";
            _nameLabel.text = code;
            _codeLabel.text = $"Product Code: {code}";
            _requestedImageUrl = null;

            ResetFieldsToDash();

            ProductCache cache = ProductCache.Instance;
            Product product = cache.FindByCode(code);
            if (product != null)
            {
                ApplyProduct(product);
                return;
            }

            if (!cache.IsLoaded)
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "Loading...";
                _imageLoading.style.display = DisplayStyle.Flex;

                // The handler is attached before EnsureLoaded, so it is already in place if the
                // load finishes inside that call.
                cache.OnLoaded += OnCacheLoaded;
                cache.EnsureLoaded();
                return;
            }

            _image.style.backgroundImage = null;
            _imageLoading.text = "No data";
            _imageLoading.style.display = DisplayStyle.Flex;
        }

        private void ResetFieldsToDash()
        {
            _ageValue.text = "—";
            _capacityValue.text = "—";
            _dropHeightValue.text = "—";
            _dimensionsValue.text = "—";
            _heightValue.text = "—";
            _safezoneValue.text = "—";
        }

        private void ApplyProduct(Product product)
        {
            // The name falls back from list_name to name to code, skipping null or empty values.
            // For example, an empty list_name with name "Swing" shows "Swing".
            string displayName = !string.IsNullOrEmpty(product.list_name) ? product.list_name
                               : !string.IsNullOrEmpty(product.name) ? product.name
                               : product.code;

            _nameLabel.text = displayName;
            _codeLabel.text = $"Product Code: {product.code}";

            // Age is parsed as an integer (zero if it can't be parsed) and mapped to a filter
            // name. An empty name shows a dash instead of a localized label.
            string ageName = FiltersCache.AgeName(ProductFormat.ParseIntOrZero(product.age));
            _ageValue.text = string.IsNullOrEmpty(ageName) ? "—" : ProductFormat.LocalizeAgeLabel(ageName);
            _capacityValue.text = ProductFormat.OrDash(product.capacity);
            _dropHeightValue.text = ProductFormat.LengthOrDash(product.drop_height);
            _safezoneValue.text = ProductFormat.AreaOrDash(product.security_area);
            _dimensionsValue.text = ProductFormat.DimensionsOrDash(product.lenght, product.width);
            _heightValue.text = ProductFormat.LengthOrDash(product.height);

            // The second argument is the base that LoadImage puts in front of relative image
            // paths.
            LoadImage(product.featured_image, "https://alvobex.com");
        }

        private void OnCacheLoaded()
        {
            // Unsubscribes first, so each subscription runs at most once, even when the panel has
            // been hidden in the meantime.
            ProductCache.Instance.OnLoaded -= OnCacheLoaded;

            if (!_isVisible || _currentObject == null) return;

            // Looks the code up again now that the cache has finished loading. A code that is
            // still absent shows No data.
            Product product = ProductCache.Instance.FindByCode(_currentObject.ProductCode);
            if (product != null) ApplyProduct(product);
            else
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "No data";
                _imageLoading.style.display = DisplayStyle.Flex;
            }
        }

        /// <summary>
        /// Shows a status text over the image area while the sprite is fetched from the image
        /// cache. Paths starting with "http" are used as they are. Any other path is appended to
        /// baseUrl, or to a fixed default host when baseUrl is null; for example, "/img/a.png"
        /// becomes that base followed by "/img/a.png".
        /// </summary>
        private void LoadImage(string imagePath, string baseUrl)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                _image.style.backgroundImage = null;
                _imageLoading.text = "No image";
                _imageLoading.style.display = DisplayStyle.Flex;
                return;
            }

            string url = imagePath.StartsWith("http")
                ? imagePath
                : (baseUrl ?? "https://alvobex.com") + imagePath;

            _imageLoading.text = "Loading...";
            _imageLoading.style.display = DisplayStyle.Flex;
            // Clears the previous product's image so that it doesn't stay on screen while the new
            // one loads.
            _image.style.backgroundImage = null;

            _requestedImageUrl = url;
            ImageCache.Instance.RequestSprite(url, sprite =>
            {
                if (url != _requestedImageUrl) return;
                // The callback can arrive after the panel has closed, so it touches the UI only
                // while the panel is visible. A null sprite leaves "Failed to load" over an empty
                // image.
                if (sprite != null && _isVisible)
                {
                    _image.style.backgroundImage = new StyleBackground(sprite.texture);
                    _imageLoading.style.display = DisplayStyle.None;
                }
                else if (_isVisible)
                {
                    _imageLoading.text = "Failed to load";
                }
            });
        }

        // ============================================================
        // SETUP
        // ============================================================

        private void SetupUIDocument()
        {
            // The UIDocument is added in code with settings from the factory, so the panel needs
            // no scene setup or UXML asset.
            PanelSettings ps = PanelSettingsFactory.CreateOwned(200);
            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = ps;
        }

        private void BuildUI()
        {
            VisualElement root = _uiDocument.rootVisualElement;
            // The stylesheet is optional. Without it, the elements are built unstyled but still
            // work.
            StyleSheet ss = Resources.Load<StyleSheet>("ProductInfoPanel");
            if (ss != null) root.styleSheets.Add(ss);

            // The full-screen root ignores picking, so it never blocks clicks itself. Only the
            // overlay and its contents receive pointer events.
            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            ApplyThemeClass(root, AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += OnShellThemeChanged;

            // Dim overlay — clicking it closes.
            _overlay = new VisualElement { name = "pip-overlay" };
            _overlay.RegisterCallback<ClickEvent>(evt =>
            {
                // Only clicks that land directly on the dim overlay close the panel. Clicks inside
                // the panel have the panel or one of its children as target and are ignored.
                if (evt.target == _overlay) Hide();
            });
            root.Add(_overlay);

            VisualElement panel = new VisualElement { name = "pip-panel" };
            _overlay.Add(panel);

            VisualElement header = new VisualElement { name = "pip-header" };
            panel.Add(header);

            VisualElement headerLeft = new VisualElement { name = "pip-header-left" };
            header.Add(headerLeft);

            _nameLabel = new Label("—") { name = "pip-product-name" };
            headerLeft.Add(_nameLabel);

            _codeLabel = new Label("Product Code: —") { name = "pip-product-code" };
            headerLeft.Add(_codeLabel);

            _closeBtn = new Button(Hide) { name = "pip-close-btn", text = "X" };
            header.Add(_closeBtn);

            VisualElement imageContainer = new VisualElement { name = "pip-image-container" };
            panel.Add(imageContainer);

            _image = new VisualElement { name = "pip-image" };
            imageContainer.Add(_image);

            _imageLoading = new Label("Loading...") { name = "pip-image-loading" };
            // Absolute positioning lays the status label over the image instead of below it in the
            // flex layout.
            _imageLoading.style.position = new StyleEnum<Position>(Position.Absolute);
            imageContainer.Add(_imageLoading);

            VisualElement cardsRow = new VisualElement { name = "pip-cards-row" };
            panel.Add(cardsRow);

            // The card and field helpers return only the value label, which ResetFieldsToDash and
            // ApplyProduct overwrite later.
            _ageValue = CreateInfoCard(cardsRow, "Age Range", "—");
            _capacityValue = CreateInfoCard(cardsRow, "Capacity", "—");
            _dropHeightValue = CreateInfoCard(cardsRow, "Free Fall Height", "—");

            VisualElement fields = new VisualElement { name = "pip-fields" };
            panel.Add(fields);

            VisualElement row1 = new VisualElement();
            row1.AddToClassList("pip-field-row");
            fields.Add(row1);

            _dimensionsValue = CreateField(row1, "Dimensions (L x W)", "—");
            _heightValue = CreateField(row1, "Total Height (H)", "—");

            VisualElement row2 = new VisualElement();
            row2.AddToClassList("pip-field-row");
            fields.Add(row2);

            _safezoneValue = CreateField(row2, "Safety Area", "—");

            _deleteBtn = new Button(OnDelete) { name = "pip-delete-btn", text = "Delete Product" };
            panel.Add(_deleteBtn);
        }

        /// <summary>
        /// A card puts the value above its caption, while CreateField puts the caption first. Both
        /// return the value label.
        /// </summary>
        private Label CreateInfoCard(VisualElement parent, string label, string value)
        {
            VisualElement card = new VisualElement();
            card.AddToClassList("pip-card");
            parent.Add(card);

            Label valueLabel = new Label(value);
            valueLabel.AddToClassList("pip-card-value");
            card.Add(valueLabel);

            Label nameLabel = new Label(label);
            nameLabel.AddToClassList("pip-card-label");
            card.Add(nameLabel);

            return valueLabel;
        }

        private Label CreateField(VisualElement parent, string label, string value)
        {
            VisualElement field = new VisualElement();
            field.AddToClassList("pip-field");
            parent.Add(field);

            Label fieldLabel = new Label(label);
            fieldLabel.AddToClassList("pip-field-label");
            field.Add(fieldLabel);

            Label fieldValue = new Label(value);
            fieldValue.AddToClassList("pip-field-value");
            field.Add(fieldValue);

            return fieldValue;
        }

        // ============================================================
        // ACTIONS
        // ============================================================

        /// <summary>Delete the current object via CommandManager.</summary>
        private void OnDelete()
        {
            if (_currentObject == null) return;

            // The target is copied before Hide because Hide clears _currentObject. The panel also
            // closes before the delete command runs.
            SceneObject target = _currentObject;
            Hide();

            DeleteModelCommand cmd = new DeleteModelCommand(new SceneObject[] { target });
            CommandManager.Instance.Execute(cmd);
        }

        // ============================================================
        // THEME
        // ============================================================

        private void OnShellThemeChanged(ShellTheme theme) => ApplyThemeClass(_uiDocument.rootVisualElement, theme);

        private static void ApplyThemeClass(VisualElement root, ShellTheme theme)
        {
            // Both classes are toggled, so Light or Dark sets exactly one theme class and any
            // other value sets neither.
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        // ============================================================
        // SINGLETON CREATION
        // ============================================================

        private static void Create()
        {
            // AddComponent triggers Awake, which builds the UI and assigns the singleton.
            GameObject go = new GameObject("[ProductInfoPanel]");
            go.AddComponent<ProductInfoPanel>();
        }
    }
}
