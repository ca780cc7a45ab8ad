/*
 * A singleton UI Toolkit overlay for browsing the gallery that ScreenshotGallery keeps on disk. It
 * is built entirely in code and hidden until one of its open methods is called. The tabs set a
 * source filter, and the thumb strip and preview both read ScreenshotGallery.List with that
 * filter. _selectedPath ties the preview, the highlighted thumb and the Save As and Delete buttons
 * together. The overlay listens to OnGalleryChanged, so every save or delete anywhere rebuilds the
 * strip, even while it is hidden. Textures loaded for the preview and the thumbs are owned here
 * and destroyed whenever they are replaced.
 */
using System.Collections.Generic;
using UIOverhaul.AIRender;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;
using TriLibCore.SFB;

namespace UIOverhaul.Screenshot
{
    /// <summary>
    /// Filterable gallery that lists both screenshots and AI renders.
    /// Use Show() to open in screenshot mode, ShowGallery() to open in
    /// browse-only mode.
    /// </summary>
    public class ScreenshotOverlay : MonoBehaviour, IDismissable
    {
        private static readonly ExtensionFilter[] PngFilter =
            { new ExtensionFilter("PNG Image", "png") };

        /// <summary>
        /// Set by Awake, which AddComponent runs straight away, so the getter below sees it filled
        /// in by the time it returns.
        /// </summary>
        private static ScreenshotOverlay _instance;

        private UIDocument _doc;
        private VisualElement _root;
        private bool _isVisible;
        /// <summary>
        /// Null means the "All" tab, so both sources are listed.
        /// </summary>
        private GallerySource? _filter;

        // UI element references
        private Button _saveBtn;
        private Button _deleteBtn;
        private VisualElement _thumbStrip;

        /// <summary>
        /// Null when nothing is selected. ClearPreview resets it, so a non-null value normally
        /// points at an item with a loaded preview.
        /// </summary>
        private string _selectedPath;

        // Preview state owned by the overlay; thumb strip textures are
        // tracked separately so a filter switch can release them without
        // tearing down the preview.
        private readonly List<Texture2D> _thumbTextures = new List<Texture2D>();
        /// <summary>
        /// Each tab's filter value is paired with its button so UpdateTabSelection can highlight
        /// the tab whose value equals _filter.
        /// </summary>
        private readonly List<(GallerySource? filter, Button btn)> _filterTabs =
            new List<(GallerySource? filter, Button btn)>();
        private Texture2D _previewTexture;
        private VisualElement _previewImage;
        private Label _previewEmptyLabel;

        public static ScreenshotOverlay Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ScreenshotOverlay]");
                    // The object survives scene loads, so one overlay and its event subscriptions
                    // serve the whole session.
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ScreenshotOverlay>();
                }
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        // -- Lifecycle --------------------------------------------------

        private void Awake()
        {
            // A second copy removes itself before building any UI or subscribing to events,
            // leaving the first instance in charge.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            SetupUIDocument();
            BuildUI();

            if (AppShell.Instance != null)
            {
                SyncTheme(AppShell.Instance.CurrentTheme);
                AppShell.Instance.OnThemeChanged += SyncTheme;
            }

            ScreenshotGallery.OnGalleryChanged += RefreshThumbStrip;

            // The UI is built here but starts hidden. ShowInternal switches it to Flex.
            _root.style.display = DisplayStyle.None;
        }

        private void OnDestroy()
        {
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= SyncTheme;

            ScreenshotGallery.OnGalleryChanged -= RefreshThumbStrip;
            // Both dispose helpers destroy the owned textures so that closing the app or changing
            // scenes doesn't leak them.
            DisposePreviewTexture();
            DisposeThumbTextures();

            if (_instance == this) _instance = null;
        }

        // -- Input ------------------------------------------------------

        private void Update()
        {
            if (!_isVisible) return;

            if (Input.GetKeyDown(KeyCode.Escape))
                Hide();
        }

        private void SyncTheme(ShellTheme theme)
        {
            // A theme value that is neither Light nor Dark leaves both classes off.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        // -- Public API -------------------------------------------------

        /// <summary>Open in screenshot mode; captures a fresh screenshot then shows the gallery.</summary>
        public void Show()
        {
            // ShowInternal runs first so the strip and filter are reset before the capture.
            // Capture then selects the new file and refreshes the strip again.
            ShowInternal();
            Capture();
        }

        /// <summary>Open in browse-only mode; shows the first item of the active filter.</summary>
        public void ShowGallery()
        {
            ShowInternal();
            // Keeps the previous selection if it still exists under the reset "All" filter;
            // otherwise it falls back to the newest item.
            ReconcileSelection();
        }

        public void Hide()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
            // Hide and ShowInternal must stay paired with OverlayManager's Register and
            // Unregister.
            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => Hide();

        private void ShowInternal()
        {
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
            // Each opening starts on the "All" tab, whichever tab was active before.
            _filter = null;
            UpdateTabSelection();
            RefreshThumbStrip();
        }

        // -- UI ---------------------------------------------------------

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();

            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;

            // A higher sorting order draws this panel above documents with lower values.
            _doc.sortingOrder = 150f;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;

            var styleSheet = Resources.Load<StyleSheet>("AIRenderOverlay");
            if (styleSheet != null)
                _root.styleSheets.Add(styleSheet);

            var backdrop = new VisualElement();
            backdrop.AddToClassList("air-backdrop");
            backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                // Clicks inside the panel bubble up with a child element as the target, so only a
                // click on the bare backdrop closes the overlay.
                if (evt.target == backdrop) Hide();
            });
            _root.Add(backdrop);

            var panel = new VisualElement();
            panel.AddToClassList("air-panel");
            backdrop.Add(panel);

            var header = new VisualElement();
            header.AddToClassList("air-header");

            var title = new Label("Gallery");
            title.AddToClassList("air-title");
            header.Add(title);

            BuildFilterTabs(header);

            var closeBtn = new Button(Hide) { text = "✕" };
            closeBtn.AddToClassList("air-close-btn");
            header.Add(closeBtn);

            panel.Add(header);

            var preview = new VisualElement();
            preview.AddToClassList("air-preview");

            _previewImage = new VisualElement();
            _previewImage.AddToClassList("air-preview-image");
            preview.Add(_previewImage);

            _previewEmptyLabel = new Label("No captures yet — close this and use the screenshot button.");
            _previewEmptyLabel.AddToClassList("gallery-empty-label");
            _previewImage.Add(_previewEmptyLabel);

            panel.Add(preview);

            var stripScroll = new ScrollView(ScrollViewMode.Horizontal);
            stripScroll.AddToClassList("gallery-strip-scroll");
            // Thumbs must go into the ScrollView's content container, not the ScrollView itself,
            // to scroll horizontally.
            _thumbStrip = stripScroll.contentContainer;
            _thumbStrip.AddToClassList("gallery-strip");
            panel.Add(stripScroll);

            var footer = new VisualElement();
            footer.AddToClassList("air-footer");

            _saveBtn = new Button(OnSaveAs) { text = "Save As..." };
            _saveBtn.AddToClassList("air-action-btn");
            _saveBtn.AddToClassList("air-action-save");
            // Save As and Delete stay disabled until ShowPreviewFor successfully loads an image.
            _saveBtn.SetEnabled(false);
            footer.Add(_saveBtn);

            _deleteBtn = new Button(OnDelete) { text = "Delete" };
            _deleteBtn.AddToClassList("air-action-btn");
            _deleteBtn.SetEnabled(false);
            footer.Add(_deleteBtn);

            panel.Add(footer);
        }

        private void BuildFilterTabs(VisualElement parent)
        {
            var tabs = new VisualElement();
            tabs.AddToClassList("gallery-tabs");

            AddTab(tabs, "All", null);
            AddTab(tabs, "Screenshots", GallerySource.Screenshot);
            AddTab(tabs, "AI Renders", GallerySource.AIRender);

            parent.Add(tabs);
            // At build time _filter is null, so this highlights the "All" tab.
            UpdateTabSelection();
        }

        private void AddTab(VisualElement parent, string label, GallerySource? source)
        {
            var btn = new Button(() =>
            {
                _filter = source;
                UpdateTabSelection();
                // Reconciling before the rebuild means the strip highlights whichever item the new
                // filter ends up selecting.
                ReconcileSelection();
                RefreshThumbStrip();
            }) { text = label };
            btn.AddToClassList("gallery-tab");
            parent.Add(btn);
            _filterTabs.Add((source, btn));
        }

        private void UpdateTabSelection()
        {
            foreach (var (filter, btn) in _filterTabs)
                btn.EnableInClassList("gallery-tab-active", filter == _filter);
        }

        /// <summary>Keep the current selection if it's still visible under the active filter;
        /// otherwise fall back to the first item. Called whenever the filter changes or the
        /// gallery mutates out from under us.</summary>
        private void ReconcileSelection()
        {
            var items = ScreenshotGallery.List(_filter);
            // Example: if the selected file is an AI render and the user switches to the
            // Screenshots tab, it is not in the list, so the newest screenshot becomes selected
            // instead.
            if (!string.IsNullOrEmpty(_selectedPath)
                && items.Exists(i => i.FullPath == _selectedPath))
            {
                ShowPreviewFor(_selectedPath);
                return;
            }

            if (items.Count > 0)
            {
                _selectedPath = items[0].FullPath;
                ShowPreviewFor(_selectedPath);
            }
            else
            {
                ClearPreview();
            }
        }

        // -- Flow -------------------------------------------------------

        private void Capture()
        {
            var cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("[ScreenshotOverlay] No main camera available.");
                return;
            }

            // The scene is captured at a fixed 1920 by 1080. The texture is destroyed once
            // encoded, since only the PNG bytes are kept.
            var tex = AIRenderService.CaptureScene(cam, 1920, 1080);
            var png = tex.EncodeToPNG();
            Destroy(tex);

            var path = ScreenshotGallery.Save(png, GallerySource.Screenshot);
            // A failed save returns null, so nothing is selected and the preview keeps its current
            // state.
            if (!string.IsNullOrEmpty(path))
                SelectItem(path);
        }

        private void OnSaveAs()
        {
            if (string.IsNullOrEmpty(_selectedPath) || !System.IO.File.Exists(_selectedPath)) return;

            var defaultName = System.IO.Path.GetFileNameWithoutExtension(_selectedPath);
            // The path is copied before the dialog opens, so a selection change while the dialog
            // is up doesn't change which file is copied.
            var src = _selectedPath;
            StandaloneFileBrowser.SaveFilePanelAsync(
                "Save Screenshot", null, defaultName, PngFilter,
                (item) =>
                {
                    // A cancelled dialog comes back with no data or no name and is ignored.
                    if (item == null || !item.HasData || string.IsNullOrEmpty(item.Name)) return;
                    try
                    {
                        // Passing true overwrites an existing file at the chosen location.
                        System.IO.File.Copy(src, item.Name, true);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"[ScreenshotOverlay] Save As failed: {e.Message}");
                    }
                });
        }

        private void OnDelete()
        {
            if (string.IsNullOrEmpty(_selectedPath)) return;

            // Delete raises OnGalleryChanged, which rebuilds the strip before the selection is
            // reset below.
            ScreenshotGallery.Delete(_selectedPath);
            _selectedPath = null;

            // Advance to the first item in the current filter slice rather than
            // falling through to an empty preview.
            var items = ScreenshotGallery.List(_filter);
            // The lists are newest first, so this selects the newest remaining item in the current
            // filter.
            if (items.Count > 0)
                SelectItem(items[0].FullPath);
            else
                ClearPreview();
        }

        private void RefreshThumbStrip()
        {
            // Returns early if BuildUI has not created the strip yet.
            if (_thumbStrip == null) return;

            _thumbStrip.Clear();
            // The old thumb textures are released before new ones load, so the list only ever
            // holds textures that are on screen.
            DisposeThumbTextures();

            var items = ScreenshotGallery.List(_filter);
            foreach (var item in items)
            {
                var capturedPath = item.FullPath;
                var thumb = new Button(() => SelectItem(capturedPath));
                thumb.AddToClassList("gallery-thumb");

                if (capturedPath == _selectedPath)
                    thumb.AddToClassList("gallery-thumb-selected");

                // Falls back to decoding the full image when no thumbnail file exists.
                var tex = ScreenshotGallery.LoadTexture(
                    System.IO.File.Exists(item.ThumbPath) ? item.ThumbPath : item.FullPath);
                if (tex != null)
                {
                    _thumbTextures.Add(tex);
                    thumb.style.backgroundImage = new StyleBackground(tex);
                }

                // Little source label on each thumb.
                var badge = new Label(item.Source == GallerySource.AIRender ? "AI" : "SS");
                badge.AddToClassList("gallery-thumb-badge");
                thumb.Add(badge);

                _thumbStrip.Add(thumb);
            }
        }

        private void SelectItem(string path)
        {
            _selectedPath = path;
            ShowPreviewFor(path);
            // The strip is rebuilt so the selected highlight moves to the newly chosen thumb.
            RefreshThumbStrip();
        }

        private void ShowPreviewFor(string path)
        {
            // The old preview texture is released first, so replacing the preview never leaves a
            // texture without an owner.
            DisposePreviewTexture();

            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                // A path whose file has vanished ends up with no selection, because ClearPreview
                // resets _selectedPath.
                ClearPreview();
                return;
            }

            _previewTexture = ScreenshotGallery.LoadTexture(path);
            if (_previewTexture != null)
            {
                _previewImage.style.backgroundImage = new StyleBackground(_previewTexture);
                _previewEmptyLabel.style.display = DisplayStyle.None;
                _saveBtn.SetEnabled(true);
                _deleteBtn.SetEnabled(true);
            }
            else
            {
                ClearPreview();
            }
        }

        private void ClearPreview()
        {
            _selectedPath = null;
            DisposePreviewTexture();
            _previewImage.style.backgroundImage = StyleKeyword.None;

            // The empty message depends on the active filter, so each tab explains where its own
            // kind of item comes from.
            _previewEmptyLabel.text = _filter switch
            {
                GallerySource.Screenshot => "No screenshots yet — close this and use the screenshot button.",
                GallerySource.AIRender => "No AI renders yet — generate one from the AI Render Studio.",
                _ => "No captures yet — take a screenshot from the top bar or generate one in the AI Render Studio.",
            };
            _previewEmptyLabel.style.display = DisplayStyle.Flex;

            _saveBtn.SetEnabled(false);
            _deleteBtn.SetEnabled(false);
        }

        private void DisposePreviewTexture()
        {
            if (_previewTexture == null) return;
            // Destroy is deferred to the end of the frame, so a texture still assigned to an
            // element this frame isn't freed while in use.
            Destroy(_previewTexture);
            _previewTexture = null;
        }

        private void DisposeThumbTextures()
        {
            foreach (var tex in _thumbTextures)
                if (tex != null) Destroy(tex);
            _thumbTextures.Clear();
        }
    }
}
