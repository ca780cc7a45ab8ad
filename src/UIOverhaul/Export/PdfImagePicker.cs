/*
 * Shows a modal chooser for the PDF cover image and reports the result once through the callback
 * given to `Show`: an automatic top-down capture, a gallery image path, or cancel. The single
 * instance is created on first use and survives scene loads. `Awake` builds the UI Toolkit tree
 * once, and `Show` resets the filter, refills the thumbnail grid and registers with
 * `OverlayManager`. Every way out goes through `Complete`: the top-down button, a thumbnail, the
 * close button, a backdrop click, Escape, or a dismissal from the overlay manager. Filter tabs
 * re-query the gallery each time one is clicked, and theme classes follow the shell's theme event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Screenshot;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Chooser overlay that decides which image is used for the PDF cover,
    /// or cancels the export. Two paths:
    ///   - "Use auto top-down capture" → the caller renders a top-down capture
    ///   - tap an existing gallery thumbnail → the caller uses that image
    /// Cancel aborts the whole export.
    /// </summary>
    public class PdfImagePicker : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Set by `Awake`. A second component created while this one is alive destroys its own
        /// GameObject.
        /// </summary>
        private static PdfImagePicker _instance;
        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _backdrop;
        private VisualElement _panel;
        private VisualElement _grid;
        private Label _emptyLabel;
        private readonly List<Button> _tabs = new List<Button>();
        private Action<Choice> _onDone;
        private bool _isVisible;
        private GallerySource? _filter;

        /// <summary>
        /// `AddComponent` runs `Awake` on the new component straight away, so the returned instance
        /// already has its UI built and hidden.
        /// </summary>
        public static PdfImagePicker Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[PdfImagePicker]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<PdfImagePicker>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// `GalleryPath` is set only for `Gallery` results and is null for `TopDown` and
        /// `Cancelled`.
        /// </summary>
        public readonly struct Choice
        {
            public readonly ChoiceKind Kind;
            public readonly string GalleryPath;
            public Choice(ChoiceKind kind, string path = null) { Kind = kind; GalleryPath = path; }
        }
        public enum ChoiceKind { TopDown, Gallery, Cancelled }

        /// <summary>
        /// Order matters here: the `UIDocument` must exist before `BuildUI` reads its root, and
        /// `SyncTheme` needs `_root`. The overlay then starts hidden until `Show` is called.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
            SetupUIDocument();
            BuildUI();
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;
            HideInternal();
        }

        private void OnDestroy()
        {
            if (AppShell.Instance != null) AppShell.Instance.OnThemeChanged -= SyncTheme;
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// Escape cancels only while the overlay is visible, so key presses at other times are
        /// ignored.
        /// </summary>
        private void Update()
        {
            if (_isVisible && Input.GetKeyDown(KeyCode.Escape))
                Complete(new Choice(ChoiceKind.Cancelled));
        }

        private void SyncTheme(ShellTheme theme)
        {
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        /// <summary>
        /// The filter always resets to "All" on open, and the grid is rebuilt from the current
        /// gallery contents.
        /// </summary>
        public void Show(Action<Choice> onDone)
        {
            _onDone = onDone;
            _filter = null;
            UpdateTabSelection();
            PopulateGrid();
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// A dismissal requested by the overlay manager is reported to the caller as a cancel.
        /// </summary>
        void IDismissable.Dismiss()
        {
            Complete(new Choice(ChoiceKind.Cancelled));
        }

        /// <summary>
        /// The callback is copied and cleared before it is invoked, so a second completion invokes
        /// nothing. A callback that calls `Show` again keeps the new callback it registers.
        /// </summary>
        private void Complete(Choice choice)
        {
            var cb = _onDone;
            _onDone = null;
            HideInternal();
            OverlayManager.Instance.Unregister(this);
            cb?.Invoke(choice);
        }

        private void HideInternal()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
        }

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            _doc.panelSettings = PanelSettingsFactory.CreateOwned(160);
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;

            var ss = Resources.Load<StyleSheet>("AIRenderOverlay");
            if (ss != null) _root.styleSheets.Add(ss);

            _backdrop = new VisualElement();
            _backdrop.AddToClassList("air-backdrop");
            // Clicks inside the panel bubble up to the backdrop, so only a click whose target is
            // the backdrop itself cancels.
            _backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == _backdrop) Complete(new Choice(ChoiceKind.Cancelled));
            });
            _root.Add(_backdrop);

            _panel = new VisualElement();
            _panel.AddToClassList("air-panel");
            _panel.pickingMode = PickingMode.Position;
            _backdrop.Add(_panel);

            // Header
            var header = new VisualElement();
            header.AddToClassList("air-header");
            var title = new Label("Choose PDF Cover Image");
            title.AddToClassList("air-title");
            header.Add(title);
            BuildFilterTabs(header);
            var closeBtn = new Button(() => Complete(new Choice(ChoiceKind.Cancelled))) { text = "✕" };
            closeBtn.AddToClassList("air-close-btn");
            header.Add(closeBtn);
            _panel.Add(header);

            // Auto option
            var autoBtn = new Button(() => Complete(new Choice(ChoiceKind.TopDown)))
            {
                text = "Use auto top-down capture"
            };
            autoBtn.AddToClassList("air-generate-btn");
            autoBtn.AddToClassList("pdf-picker-topdown-btn");
            _panel.Add(autoBtn);

            var scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.AddToClassList("pdf-picker-scroll");
            _panel.Add(scroll);

            _grid = new VisualElement();
            _grid.AddToClassList("pdf-picker-grid");
            scroll.Add(_grid);

            // Shown only when the current filter returns no gallery items; `PopulateGrid` toggles
            // it.
            _emptyLabel = new Label("No gallery images yet. Auto top-down capture will be used.");
            _emptyLabel.AddToClassList("gallery-empty-label");
            scroll.Add(_emptyLabel);
        }

        private void BuildFilterTabs(VisualElement parent)
        {
            var row = new VisualElement();
            row.AddToClassList("gallery-tabs");
            AddTab(row, "All", null);
            AddTab(row, "Screenshots", GallerySource.Screenshot);
            AddTab(row, "AI Renders", GallerySource.AIRender);
            parent.Add(row);
        }

        private void AddTab(VisualElement row, string label, GallerySource? filter)
        {
            // Each tab's lambda captures its own filter value, with null for "All".
            var btn = new Button(() => { _filter = filter; UpdateTabSelection(); PopulateGrid(); })
            {
                text = label
            };
            btn.AddToClassList("gallery-tab");
            // The nullable is boxed into `userData`; the "All" tab stores null, which
            // `UpdateTabSelection` casts back to an empty `GallerySource?`.
            btn.userData = filter;
            _tabs.Add(btn);
            row.Add(btn);
        }

        private void UpdateTabSelection()
        {
            foreach (var tab in _tabs)
            {
                // `Nullable.Equals` treats two nulls as equal, so "All" is highlighted when
                // `_filter` is null.
                var filter = (GallerySource?)tab.userData;
                tab.EnableInClassList("gallery-tab-active",
                    Nullable.Equals(filter, _filter));
            }
        }

        private void PopulateGrid()
        {
            // Thumbnails are rebuilt and their textures reloaded on every open and every tab
            // change.
            _grid.Clear();
            var items = ScreenshotGallery.List(_filter);
            if (items.Count == 0)
            {
                _emptyLabel.style.display = DisplayStyle.Flex;
                return;
            }
            _emptyLabel.style.display = DisplayStyle.None;

            foreach (var item in items)
            {
                var btn = new Button();
                btn.AddToClassList("gallery-thumb");
                // If the thumbnail cannot be loaded, the button stays blank but can still be
                // clicked.
                var tex = ScreenshotGallery.LoadTexture(item.ThumbPath);
                if (tex != null)
                    btn.style.backgroundImage = new StyleBackground(tex);

                // Tap = use this image directly, no capture needed.
                var capturedPath = item.FullPath;
                // The choice carries the full-size image path, not the thumbnail path used for
                // display.
                btn.clicked += () => Complete(new Choice(ChoiceKind.Gallery, capturedPath));

                // Any source other than `AIRender` gets the "Shot" badge.
                var sourceBadge = new Label(item.Source == GallerySource.AIRender ? "AI" : "Shot");
                sourceBadge.AddToClassList("gallery-thumb-badge");
                btn.Add(sourceBadge);

                _grid.Add(btn);
            }
        }
    }
}
