/*
 * Drives a modal panel that captures the main camera view and sends it to
 * AIRenderService.Generate, together with a concept index, an optional Base64 background image and
 * free-text instructions, then shows the returned image. AIRenderOverlay is a lazily created
 * singleton that survives scene loads. It builds its UI Toolkit tree once in Awake, and it is
 * shown or hidden by switching the root's display style while registering with OverlayManager. A
 * generation run disables every action button and shows the loading layer; the completion callback
 * stores the bytes, saves them to the gallery, swaps the preview texture and re-enables Save, Rate
 * and Retry. UnityMainThreadDispatcher holds a static thread-safe queue of actions that its Update
 * drains each frame on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UIOverhaul.Screenshot;
using UIOverhaul.Tools;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.AIRender
{
    /// <summary>
    /// Implements IDismissable so OverlayManager can close the panel through Dismiss, which routes
    /// to the same Hide used by the close button and the backdrop.
    /// </summary>
    public class AIRenderOverlay : MonoBehaviour, IDismissable
    {
        private static AIRenderOverlay _instance;
        public static AIRenderOverlay Instance
        {
            get
            {
                // AddComponent runs Awake at once, and Awake already sets _instance to the new
                // component, so the assignment here stores that same object.
                if (_instance == null)
                {
                    GameObject go = new GameObject("[AIRenderOverlay]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AIRenderOverlay>();
                }
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        private UIDocument _doc;
        private VisualElement _root;
        private bool _isVisible;
        private int _selectedConcept;
        private string _backgroundBase64;
        private string _backgroundFileName;
        private byte[] _lastResultBytes;
        private Texture2D _lastResultTexture;
        private bool _isGenerating;

        private static readonly ExtensionFilter[] SaveFilter = new[]
        {
            new ExtensionFilter("PNG Image", "png"),
            new ExtensionFilter("JPEG Image", "jpg", "jpeg"),
        };

        private static readonly ExtensionFilter[] OpenImageFilter = new[]
        {
            new ExtensionFilter("Image Files", "jpg", "jpeg", "png", "bmp"),
        };

        // ── UI elements ──
        private VisualElement _previewImage;
        private Button _generateBtn;
        private TextField _promptField;
        private Button _saveBtn;
        private Button _retryBtn;
        private Button _feedbackBtn;
        private VisualElement _loadingSpinner;
        private Label _backgroundLabel;

        private void Awake()
        {
            // A second copy destroys its whole GameObject and returns before building any UI, so
            // only the first instance ever subscribes to events.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;

            // Order matters: BuildUI reads _doc.rootVisualElement, so the UIDocument must exist
            // first, and SyncTheme needs _root, which BuildUI assigns.
            SetupUIDocument();
            BuildUI();
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;
            NetworkStatusManager.Instance.OnNetworkStatusChanged += OnNetworkStatusChanged;
            // The event fires only on changes, so the buttons start from the current state.
            OnNetworkStatusChanged(NetworkStatusManager.Instance.IsOnline);

            // The panel starts hidden; only Show makes it visible.
            _root.style.display = DisplayStyle.None;
        }

        private void OnDestroy()
        {
            // Both unsubscriptions are guarded, so teardown does not go through a missing
            // NetworkStatusManager or a null AppShell.
            if (NetworkStatusManager.Exists)
                NetworkStatusManager.Instance.OnNetworkStatusChanged -= OnNetworkStatusChanged;
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            // Textures are native Unity objects that the garbage collector does not free, so the
            // last preview texture is destroyed explicitly.
            if (_lastResultTexture != null)
                Destroy(_lastResultTexture);
            if (_instance == this) _instance = null;
        }

        private void SyncTheme(ShellTheme theme)
        {
            // Exactly one of the two classes is on for Light or Dark; any other theme value leaves
            // both off.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        public void Toggle()
        {
            if (_isVisible)
                Hide();
            else
                Show();
        }

        public void Show()
        {
            // Registering with OverlayManager lets it dismiss this panel later; Hide unregisters
            // it again.
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        public void Hide()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => Hide();

        // ── UI Construction ──

        private void SetupUIDocument()
        {
            // The UIDocument is added at runtime to this component's own GameObject.
            _doc = gameObject.AddComponent<UIDocument>();

            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            // When the resource is missing, the document keeps whatever panel settings it had.
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;

            // UI Toolkit draws documents with a higher sorting order above those with a lower one,
            // so this panel renders over other documents using smaller values.
            _doc.sortingOrder = 150;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            // Position picking lets the root receive pointer events, so clicks on the panel do not
            // fall through to what lies beneath it.
            _root.pickingMode = PickingMode.Position;

            var uss = Resources.Load<StyleSheet>("AIRenderOverlay");
            if (uss != null)
                _root.styleSheets.Add(uss);

            // Backdrop
            var backdrop = new VisualElement();
            backdrop.AddToClassList("air-backdrop");
            backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                // Clicks on the panel's children bubble up to the backdrop with a different
                // target, so only a click on the dim area itself closes the panel.
                if (evt.target == backdrop) Hide();
            });
            _root.Add(backdrop);

            // Centered panel
            var panel = new VisualElement();
            panel.AddToClassList("air-panel");
            backdrop.Add(panel);

            BuildHeader(panel);

            // Main content area
            var content = new VisualElement();
            content.AddToClassList("air-content");
            panel.Add(content);

            BuildSettingsColumn(content);
            BuildPreviewColumn(content);

            BuildFooter(panel);
        }

        private void BuildHeader(VisualElement parent)
        {
            var header = new VisualElement();
            header.AddToClassList("air-header");

            var title = new Label("AI Render Studio");
            title.AddToClassList("air-title");
            header.Add(title);

            var closeBtn = new Button(Hide) { text = "✕" };
            closeBtn.AddToClassList("air-close-btn");
            header.Add(closeBtn);

            parent.Add(header);
        }

        private void BuildSettingsColumn(VisualElement parent)
        {
            var column = new VisualElement();
            column.AddToClassList("air-settings");

            // Concept
            var conceptLabel = new Label("Concept");
            conceptLabel.AddToClassList("air-field-label");
            column.Add(conceptLabel);

            var conceptNames = new List<string>();
            foreach (var c in AIRenderService.Concepts)
                conceptNames.Add(c.Name);

            // The dropdown lists the concepts in AIRenderService.Concepts order and opens on
            // _selectedConcept, which starts at 0.
            var conceptDropdown = new DropdownField(conceptNames, _selectedConcept);
            conceptDropdown.AddToClassList("air-dropdown");
            conceptDropdown.RegisterValueChangedCallback(evt =>
            {
                // The dropdown index, not its text, is stored, and it is later passed straight to
                // Generate as the concept selection.
                _selectedConcept = conceptDropdown.index;
            });
            column.Add(conceptDropdown);

            // Background
            var bgLabel = new Label("Background");
            bgLabel.AddToClassList("air-field-label");
            column.Add(bgLabel);

            var bgRow = new VisualElement();
            bgRow.AddToClassList("air-bg-row");

            var uploadBtn = new Button(OnUploadBackground) { text = "Upload" };
            uploadBtn.AddToClassList("air-upload-btn");
            bgRow.Add(uploadBtn);

            _backgroundLabel = new Label("None");
            _backgroundLabel.AddToClassList("air-bg-filename");
            bgRow.Add(_backgroundLabel);

            // Clearing drops both the Base64 data and the name, so the next Generate sends a null
            // background.
            var clearBtn = new Button(() =>
            {
                _backgroundBase64 = null;
                _backgroundFileName = null;
                _backgroundLabel.text = "None";
            }) { text = "✕" };
            clearBtn.AddToClassList("air-clear-btn");
            bgRow.Add(clearBtn);

            column.Add(bgRow);

            // Extra prompt
            var promptSectionLabel = new Label("Additional instructions (optional)");
            promptSectionLabel.AddToClassList("air-section-label");
            column.Add(promptSectionLabel);

            _promptField = new TextField { multiline = true };
            _promptField.AddToClassList("air-prompt-field");
            _promptField.style.minHeight = 70;
            _promptField.style.whiteSpace = WhiteSpace.Normal;
            _promptField.RegisterCallback<FocusInEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = true);
            _promptField.RegisterCallback<FocusOutEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = false);
            column.Add(_promptField);

            // Spacer
            var spacer = new VisualElement();
            // The growing spacer takes the free height and pushes the Generate button to the
            // bottom of the column.
            spacer.style.flexGrow = 1;
            column.Add(spacer);

            // Generate button
            _generateBtn = new Button(OnGenerate) { text = "Generate" };
            _generateBtn.AddToClassList("air-generate-btn");
            column.Add(_generateBtn);

            parent.Add(column);
        }

        private void BuildPreviewColumn(VisualElement parent)
        {
            var column = new VisualElement();
            column.AddToClassList("air-preview");

            _previewImage = new VisualElement();
            _previewImage.AddToClassList("air-preview-image");
            column.Add(_previewImage);

            // Loading overlay
            _loadingSpinner = new VisualElement();
            _loadingSpinner.AddToClassList("air-loading");
            _loadingSpinner.style.display = DisplayStyle.None;
            var spinnerLabel = new Label("Generating...");
            spinnerLabel.AddToClassList("air-loading-text");
            _loadingSpinner.Add(spinnerLabel);
            // The loading layer is a child of the preview element, so it covers the image area
            // while it is visible.
            _previewImage.Add(_loadingSpinner);

            // Shows an existing result texture when one is already set at build time.
            if (_lastResultTexture != null)
                _previewImage.style.backgroundImage = new StyleBackground(_lastResultTexture);

            parent.Add(column);
        }

        private void BuildFooter(VisualElement parent)
        {
            var footer = new VisualElement();
            footer.AddToClassList("air-footer");

            _saveBtn = new Button(OnSave) { text = "Save As..." };
            _saveBtn.AddToClassList("air-action-btn");
            _saveBtn.AddToClassList("air-action-save");
            // Save, Rate and Retry stay disabled until a result exists; OnGenerateComplete turns
            // them on.
            _saveBtn.SetEnabled(_lastResultBytes != null);
            footer.Add(_saveBtn);

            _feedbackBtn = new Button(OnRateRender) { text = "★ Rate" };
            _feedbackBtn.AddToClassList("air-action-btn");
            _feedbackBtn.SetEnabled(_lastResultBytes != null);
            footer.Add(_feedbackBtn);

            // Retry uses the same handler as Generate, so it takes a fresh capture with the
            // current concept, background and prompt.
            _retryBtn = new Button(OnGenerate) { text = "Retry" };
            _retryBtn.AddToClassList("air-action-btn");
            _retryBtn.AddToClassList("air-action-retry");
            _retryBtn.SetEnabled(_lastResultBytes != null);
            footer.Add(_retryBtn);

            parent.Add(footer);
        }

        // ── Network status ──

        private void OnNetworkStatusChanged(bool online)
        {
            if (_generateBtn != null)
            {
                _generateBtn.SetEnabled(online);
                _generateBtn.tooltip = online ? "" : "No internet connection";
            }
            if (_retryBtn != null)
            {
                // Retry needs both a connection and an earlier result, while Generate depends only
                // on the connection.
                _retryBtn.SetEnabled(online && _lastResultBytes != null);
                _retryBtn.tooltip = online ? "" : "No internet connection";
            }
        }

        // ── Actions ──

        private void OnGenerate()
        {
            // The flag blocks overlapping requests until OnGenerateComplete clears it.
            if (_isGenerating) return;

            Camera cam = Camera.main;
            // Without a main camera the method returns before any button or spinner changes, so
            // the panel stays as it was.
            if (cam == null) return;

            // All four buttons are disabled for the whole request; the completion callback decides
            // which ones come back.
            _isGenerating = true;
            _generateBtn.SetEnabled(false);
            _retryBtn.SetEnabled(false);
            _saveBtn.SetEnabled(false);
            _feedbackBtn.SetEnabled(false);

            // Show loading overlay
            _loadingSpinner.style.display = DisplayStyle.Flex;

            // Capture scene
            Texture2D captured = AIRenderService.CaptureScene(cam, 1920, 1080);
            // The captured texture is encoded to PNG and then to Base64, and it is destroyed right
            // away because the string now holds the image.
            byte[] pngBytes = captured.EncodeToPNG();
            string sceneBase64 = Convert.ToBase64String(pngBytes);
            Destroy(captured);

            // The prompt text is passed as is and may be empty; the same coroutine later calls
            // OnGenerateComplete with the outcome.
            StartCoroutine(AIRenderService.Generate(sceneBase64, _selectedConcept, _backgroundBase64, OnGenerateComplete, _promptField?.value));
        }

        private void OnGenerateComplete(bool success, byte[] imageBytes, string error)
        {
            // Generate is re-enabled on both success and failure, unless the network is offline.
            _isGenerating = false;
            _generateBtn.SetEnabled(NetworkStatusManager.Instance.IsOnline);

            // Hide loading overlay
            _loadingSpinner.style.display = DisplayStyle.None;

            // Success also needs non-null bytes; a success flag with null data takes the failure
            // branch.
            if (success && imageBytes != null)
            {
                _lastResultBytes = imageBytes;
                // Every successful result is saved to the gallery automatically, apart from any
                // Save As the user does later.
                ScreenshotGallery.Save(imageBytes, GallerySource.AIRender);

                // The earlier texture is destroyed before it is replaced, so only one result
                // texture is alive at a time.
                if (_lastResultTexture != null)
                    Destroy(_lastResultTexture);

                // The 2 by 2 size is only a start; LoadImage resizes the texture to the decoded
                // image's dimensions.
                _lastResultTexture = new Texture2D(2, 2);
                _lastResultTexture.LoadImage(imageBytes);
                _previewImage.style.backgroundImage = new StyleBackground(_lastResultTexture);

                _saveBtn.SetEnabled(true);
                _retryBtn.SetEnabled(NetworkStatusManager.Instance.IsOnline);
                _feedbackBtn.SetEnabled(true);
            }
            else
            {
                Debug.LogError($"[AIRender] Generation failed: {error}");
                // After a failure only Retry comes back; Save and Rate stay disabled from the
                // start of the run, even when an older result exists.
                _retryBtn.SetEnabled(NetworkStatusManager.Instance.IsOnline);
            }
        }

        private void OnRateRender()
        {
            // Guards the case where the button is triggered before any result has arrived.
            if (_lastResultBytes == null) return;
            AIRenderFeedbackOverlay.Show(_lastResultBytes);
        }

        private void OnSave()
        {
            if (_lastResultBytes == null) return;

            // The default name embeds the local time as year, month and day, an underscore, then
            // 24-hour hours, minutes and seconds.
            string defaultName = $"render_{DateTime.Now:yyyyMMdd_HHmmss}";
            StandaloneFileBrowser.SaveFilePanelAsync("Save Render", null, defaultName, SaveFilter, item =>
            {
                // A cancelled dialog yields no item or an empty name, and nothing is written.
                if (item != null && item.HasData && !string.IsNullOrEmpty(item.Name))
                {
                    try
                    {
                        // The bytes are read when the dialog returns, so a result that arrived
                        // while it was open is the one written.
                        File.WriteAllBytes(item.Name, _lastResultBytes);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[AIRender] Save failed: {ex.Message}");
                    }
                }
            });
        }

        private void OnUploadBackground()
        {
            StandaloneFileBrowser.OpenFilePanelAsync("Select Background Image", null, OpenImageFilter, false, items =>
            {
                // The dialog allows a single file, so only the first entry is used.
                if (items == null || items.Count == 0) return;

                var item = items[0];
                if (item != null && item.HasData && !string.IsNullOrEmpty(item.Name))
                {
                    try
                    {
                        // A read failure is logged and leaves the previous background and label
                        // untouched.
                        byte[] bytes = File.ReadAllBytes(item.Name);
                        _backgroundBase64 = Convert.ToBase64String(bytes);
                        _backgroundFileName = Path.GetFileName(item.Name);
                        _backgroundLabel.text = _backgroundFileName;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[AIRender] Upload failed: {ex.Message}");
                    }
                }
            });
        }
    }

    /// <summary>
    /// Lets other code hand work to the main thread through a static queue of actions, drained once
    /// per frame.
    /// </summary>
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static UnityMainThreadDispatcher _instance;
        /// <summary>
        /// The queue is static and concurrent, so Enqueue can add actions from any thread and items
        /// queued before the component exists are kept.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> _queue = new();
        private static int _mainThreadId = -1;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitOnMainThread()
        {
            _mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Enqueue(null);
        }

        public static void Enqueue(Action action)
        {
            // An Enqueue on the main thread creates the persistent host object whose Update does
            // the draining when none exists.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == _mainThreadId && _instance == null)
            {
                GameObject go = new GameObject("[MainThreadDispatcher]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<UnityMainThreadDispatcher>();
            }
            _queue.Enqueue(action);
        }

        private void Update()
        {
            // Actions queued while the loop runs are also taken in the same frame. An exception
            // from an action stops the loop, and the rest stay queued for the next frame.
            while (_queue.TryDequeue(out var action))
            {
                action?.Invoke();
            }
        }

        private void OnDestroy()
        {
            // Clearing the reference lets the next Enqueue create a new host.
            if (_instance == this) _instance = null;
        }
    }
}
