/*
 * Drives one product card in a recycled scroll-view slot: the text fields, a thumbnail loaded on
 * request, and one action button that takes the product's model file through download and then
 * into the scene. Reinitialise rebinds the slot to a new product and increments loadGeneration,
 * and asynchronous callbacks compare that counter with the value they captured so results meant
 * for an earlier product are dropped. Static switch-mode fields, shared by all cards, make the
 * next Add to Scene from any card replace an existing SceneObject, keeping its position, rotation,
 * scale and flip, instead of adding the model through a command. A model download settles the
 * button only after both the FBX and the safezone callbacks have returned.
 */
using System.Collections;
using TMPro;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UI;
using UIOverhaul.Commands;
using UIOverhaul.Units;

namespace UIOverhaul.Products
{
    /// <summary>
    /// The same instance is rebound many times through Reinitialise, so per-product state below is
    /// reset or invalidated there rather than in Awake.
    /// </summary>
    public class ProductCardController : MonoBehaviour
    {
        // The master data index this slot is currently displaying. -1 = unassigned/blank.
        public int DataIndex { get; private set; } = -1;

        [Header("Card UI")]
        [SerializeField] private Image thumbImage;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI dropHeightText;
        [SerializeField] private TextMeshProUGUI securityAreaText;
        [SerializeField] private TextMeshProUGUI ageText;

        [Header("Lazy-Load States")]
        [Tooltip("Shown while the thumbnail image is being downloaded.")]
        [SerializeField] private GameObject loadingIndicator;
        [Tooltip("Shown when the thumbnail image download fails.")]
        [SerializeField] private GameObject errorIndicator;

        [Header("Model Action Button")]
        [Tooltip("The single action button used for download / add-to-scene.")]
        [SerializeField] private Button actionButton;
        [Tooltip("Button background image. In idle states it displays as a solid color (Simple). During download it switches to Filled mode and acts as a progress bar.")]
        [SerializeField] private Image actionButtonImage;
        [Tooltip("Single text element on the button. Shows 'Download' / 'Add to Scene' / 'Retry' in idle states, and '47 %' during download.")]
        [SerializeField] private TextMeshProUGUI actionButtonText;

        // Prefab-local children — not wired as Inspector references.
        private Image _cardBackground;
        /// <summary>
        /// Looked up by child path in Awake; both stay null when that child is missing, and
        /// ApplyTheme then skips them.
        /// </summary>
        private Image _infoButtonImage;
        private TextMeshProUGUI _infoButtonText;

        /// <summary>
        /// Absolute URL produced by BuildImageUrl; it is empty when the product has no featured
        /// image, which sends LoadImageCoroutine straight to Error.
        /// </summary>
        private string imageUrl;
        /// <summary>
        /// Decides whether RequestImageLoad may start a coroutine: only Idle and Error do, so a
        /// card that is loading or already loaded ignores repeated requests.
        /// </summary>
        private LoadState state = LoadState.Idle;
        private Coroutine loadCoroutine;
        /// <summary>
        /// Incremented on each Reinitialise; image, download, safezone and load-progress callbacks
        /// capture it and return early once it has changed.
        /// </summary>
        private int loadGeneration;

        // ---- model state ----

        private Product currentProduct;
        /// <summary>
        /// True when fbx_file is non-empty; when false the action button is hidden and clicks are
        /// ignored.
        /// </summary>
        private bool hasModelFile;
        /// <summary>
        /// Mirrors what the action button shows; OnActionButtonClicked switches on it to choose
        /// between downloading and adding.
        /// </summary>
        private ModelButtonState modelState;

        // ---- switch mode ----
        // When set, the next "Add to Scene" replaces this object instead of spawning.

        private static SceneObject _switchTarget;
        /// <summary>
        /// Taken from SafezoneManager when switch mode starts, so the replacement model can be
        /// flipped to match the object it replaces.
        /// </summary>
        private static bool _switchFlipped;

        /// <summary>
        /// Static, so whichever card's Add to Scene runs next consumes the target.
        /// </summary>
        public static void EnterSwitchMode(SceneObject target)
        {
            _switchTarget = target;
            _switchFlipped = SafezoneManager.Instance.IsFlipped(target);
        }

        public static bool IsInSwitchMode => _switchTarget != null;

        /// <summary>
        /// Only the target is cleared; IsInSwitchMode looks at the target alone.
        /// </summary>
        public static void CancelSwitchMode()
        {
            _switchTarget = null;
            // Hide the switch banner if a scroll view is present.
            ProductScrollViewController sv =
                FindFirstObjectByType<ProductScrollViewController>();
            // The banner is hidden only when a scroll view exists in the scene.
            if (sv != null) sv.HideSwitchBanner();
        }

        /// <summary>Gets and clears the switch target. Returns null if not in switch mode.</summary>
        public static SceneObject ConsumeSwitchTarget(out bool flipped)
        {
            // Reads both values before clearing, so the caller gets the target exactly once; later
            // calls return null.
            SceneObject t = _switchTarget;
            flipped = _switchFlipped;
            _switchTarget = null;
            return t;
        }

        // _fbxDone/_safezoneDone/_fbxSuccess are reset in StartDownload.
        // Every download / safezone / progress callback compares loadGeneration
        // against the generation it was registered with and discards itself if
        // the generation has moved on.
        private bool _fbxDone;
        private bool _safezoneDone;
        private bool _fbxSuccess;

        // ---- state colours (tweak in Inspector) ----
        [Header("State Colors")]
        [SerializeField] private Color colorDownload = new Color(0.20f, 0.60f, 0.86f, 1f);
        [SerializeField] private Color colorDownloading = new Color(0.95f, 0.77f, 0.06f, 1f);
        [SerializeField] private Color colorReady = new Color(0.30f, 0.78f, 0.35f, 1f);
        [SerializeField] private Color colorError = new Color(0.90f, 0.30f, 0.25f, 1f);

        // ---- lifecycle ----

        private void Awake()
        {
            // Registered once here rather than in Reinitialise, so rebinding a card never stacks
            // listeners.
            if (actionButton != null)
                actionButton.onClick.AddListener(OnActionButtonClicked);

            // The card background is the Image on the card's own root object.
            _cardBackground = GetComponent<Image>();

            // Keeps thumbnails of differing proportions from being stretched to the slot.
            if (thumbImage != null)
                thumbImage.preserveAspect = true;

            // Info button lives in section-top next to the name.
            Transform infoTransform = transform.Find("section-top/Button-info");
            if (infoTransform != null)
            {
                _infoButtonImage = infoTransform.GetComponent<Image>();
                _infoButtonText = infoTransform.GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        /// <summary>
        /// Paired with OnDisable so inactive cards stop receiving unit changes.
        /// </summary>
        private void OnEnable() =>
            UnitsManager.Instance.OnUnitsChanged += OnUnitsChanged;

        private void OnDisable() =>
            UnitsManager.Instance.OnUnitsChanged -= OnUnitsChanged;

        /// <summary>
        /// Only the drop height and security area depend on the unit system, so only those two
        /// fields are re-formatted; before any product is assigned there is nothing to redraw.
        /// </summary>
        private void OnUnitsChanged(UIOverhaul.Units.UnitSystem _)
        {
            if (currentProduct == null) return;
            if (dropHeightText != null) dropHeightText.text = ProductFormat.Length(currentProduct.drop_height);
            if (securityAreaText != null) securityAreaText.text = ProductFormat.Area(currentProduct.security_area);
        }

        /// <summary>
        /// Applies theme colours to the card.
        ///
        /// Background → dark grey or white.
        /// Info button → darker or lighter grey background with white / black text.
        /// Text colours → white in the dark theme, black otherwise.
        /// </summary>
        public void ApplyTheme(ShellTheme theme)
        {
            bool isDark = theme == ShellTheme.Dark;
            Color txt = isDark ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 1);
            // Secondary text currently uses the same colour as the name in both themes.
            Color sec = isDark ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 1);

            if (_cardBackground != null) _cardBackground.color =
                isDark ? new Color(0.22f, 0.22f, 0.24f) : Color.white;

            if (nameText != null) nameText.color = txt;
            if (dropHeightText != null) dropHeightText.color = sec;
            if (securityAreaText != null) securityAreaText.color = sec;
            if (ageText != null) ageText.color = sec;

            if (_infoButtonImage != null) _infoButtonImage.color =
                isDark ? new Color(0.35f, 0.35f, 0.38f) : new Color(0.93f, 0.93f, 0.95f);
            if (_infoButtonText != null) _infoButtonText.color =
                isDark ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 1);
        }

        
        /// Called by the scroll view directly when a slot is assigned a new product.
        /// Sets up the model state and (optionally) kicks off the image load.
        public void Reinitialise(Product product, string baseUrl, int dataIndex, bool loadImageImmediately = false)
        {
            // The previous product's image coroutine is stopped before the fields are overwritten.
            if (loadCoroutine != null)
            {
                StopCoroutine(loadCoroutine);
                loadCoroutine = null;
            }

            DataIndex = dataIndex;
            currentProduct = product;
            hasModelFile = !string.IsNullOrEmpty(product.fbx_file);

            // The name field shows the product code, not the name.
            if (nameText != null) nameText.text = product.code;
            if (dropHeightText != null) dropHeightText.text = ProductFormat.Length(product.drop_height);
            if (securityAreaText != null) securityAreaText.text = ProductFormat.Area(product.security_area);
            // The age is parsed as a number and looked up as an id, e.g. "3" becomes 3; empty or
            // malformed text becomes 0.
            if (ageText != null) ageText.text = FiltersCache.AgeName(ProductFormat.ParseIntOrZero(product.age));

            imageUrl = BuildImageUrl(product.featured_image, baseUrl);

            state = LoadState.Idle;
            // A rebound card shows its loading indicator even before a load is requested, and
            // hides the thumbnail so the previous product's sprite is not seen.
            if (loadingIndicator != null) loadingIndicator.SetActive(true);
            if (errorIndicator != null) errorIndicator.SetActive(false);
            if (thumbImage != null) thumbImage.enabled = false;

            // Wipe any lingering callbacks from the previous product before we
            // start recognising the 'current' one.
            loadGeneration++;
            // Runs after the generation increment, so a download resumed here captures the new
            // generation.
            RefreshModelState();

            // Passing false lets the scroll view wait until the card is visible and then call
            // RequestImageLoad.
            if (loadImageImmediately)
                RequestImageLoad();
        }

        /// Call this when the card is visible and it has not yet loaded its image. Kicks off the coroutine.
        public void RequestImageLoad()
        {
            // Allowing Error here lets a failed thumbnail be retried by a later request.
            if (state == LoadState.Idle || state == LoadState.Error)
                loadCoroutine = StartCoroutine(LoadImageCoroutine());
        }

        // ---- model state management ----

        private void RefreshModelState()
        {
            if (!hasModelFile)
            {
                SetModelButtonState(ModelButtonState.Hidden);
                return;
            }

            // The file cache is keyed by product code and shared by every card, so another card
            // may already have started or finished this model.
            var fileState = ModelFileCache.Instance.GetState(currentProduct.code);
            switch (fileState)
            {
                // The file is already downloading, so this card calls StartDownload to register
                // its own progress and completion callbacks instead of showing a static state.
                case ModelFileCache.FileState.Downloading:
                    StartDownload();
                    break;
                case ModelFileCache.FileState.Downloaded:
                    SetModelButtonState(ModelButtonState.Ready);
                    break;
                default:
                    SetModelButtonState(ModelButtonState.Download);
                    break;
            }
        }

        /// <summary>
        /// modelState is updated even without a button, so click handling and the visuals stay
        /// consistent.
        /// </summary>
        private void SetModelButtonState(ModelButtonState next)
        {
            modelState = next;
            if (actionButton == null)
                return;

            bool isVisible = next != ModelButtonState.Hidden;
            actionButton.gameObject.SetActive(isVisible);
            if (!isVisible)
                return;

            // Only the downloading state is non-interactable.
            actionButton.interactable = (next != ModelButtonState.Downloading);

            // Hidden needs no case because it returned above.
            switch (next)
            {
                case ModelButtonState.Download:
                    SetActionVisuals("Download", colorDownload, filled: false);
                    break;
                case ModelButtonState.Downloading:
                    SetActionVisuals("0 %", colorDownloading, filled: true, fillAmount: 0f);
                    break;
                case ModelButtonState.Ready:
                    SetActionVisuals("Add to Scene", colorReady, filled: false);
                    break;
                case ModelButtonState.Error:
                    SetActionVisuals("Retry", colorError, filled: false);
                    break;
            }
        }

        /// <summary>
        /// fillAmount is applied only in Filled mode; the Simple idle states draw the whole colour.
        /// </summary>
        private void SetActionVisuals(string text, Color color, bool filled, float fillAmount = 1f)
        {
            if (actionButtonText != null)
                actionButtonText.text = text;

            if (actionButtonImage != null)
            {
                actionButtonImage.color = color;
                actionButtonImage.type = filled ? Image.Type.Filled : Image.Type.Simple;
                if (filled)
                {
                    actionButtonImage.fillMethod = Image.FillMethod.Horizontal;
                    actionButtonImage.fillAmount = fillAmount;
                }
            }
        }

        private void OnActionButtonClicked()
        {
            if (currentProduct == null || !hasModelFile)
                return;

            switch (modelState)
            {
                case ModelButtonState.Download:
                case ModelButtonState.Error:
                    StartDownload();
                    break;
                case ModelButtonState.Ready:
                    AddToScene();
                    break;
                // Nothing to do; the button is also non-interactable in this state.
                case ModelButtonState.Downloading:
                    break;
            }
        }

        /// <summary>
        /// Starts the FBX download and the safezone fetch side by side; each completion sets its
        /// flag and calls CheckDownloadComplete, which acts only when both are done.
        /// </summary>
        private void StartDownload()
        {
            SetModelButtonState(ModelButtonState.Downloading);
            int myGeneration = loadGeneration;
            _fbxDone = false;
            _safezoneDone = false;
            _fbxSuccess = false;

            ModelFileCache.Instance.Download(
                currentProduct,
                progress =>
                {
                    // Example: progress 0.473 sets the fill to 0.473 and the text to "47 %".
                    if (loadGeneration != myGeneration) return;
                    if (actionButtonImage != null) actionButtonImage.fillAmount = progress;
                    if (actionButtonText != null)
                        actionButtonText.text = $"{Mathf.RoundToInt(progress * 100f)} %";
                },
                (success, localPath) =>
                {
                    if (loadGeneration != myGeneration) return;
                    _fbxSuccess = success;
                    _fbxDone = true;
                    CheckDownloadComplete(myGeneration);
                });

            // The safezone result is only logged; it never changes the final button state.
            SafezoneFileCache.Instance.EnsureSafezone(
                currentProduct,
                success =>
                {
                    if (loadGeneration != myGeneration) return;
                    _safezoneDone = true;
                    Debug.Log($"[ProductCard] Safezone pipeline: {(success ? "OK" : "failed")} for {currentProduct.code}");
                    CheckDownloadComplete(myGeneration);
                });
        }

        /// <summary>
        /// Example: FBX succeeded and safezone failed gives Ready; FBX failed gives Error whatever
        /// the safezone did.
        /// </summary>
        private void CheckDownloadComplete(int myGeneration)
        {
            if (loadGeneration != myGeneration) return;
            if (!_fbxDone || !_safezoneDone) return;
            SetModelButtonState(_fbxSuccess ? ModelButtonState.Ready : ModelButtonState.Error);
        }

        /// <summary>
        /// Gets the local model path from the file cache and returns without any effect when it is
        /// empty.
        /// </summary>
        private void AddToScene()
        {
            string modelPath = ModelFileCache.Instance.GetLocalPath(currentProduct.code);
            if (string.IsNullOrEmpty(modelPath))
                return;

            // Capture the switch-mode state before clearing it; the load
            // callback uses these values later.
            bool switching = _switchTarget != null;
            // The switch state is copied into locals because the static fields are cleared below,
            // before the load callback runs.
            SceneObject switchObj = _switchTarget;
            bool switchFlipped = _switchFlipped;
            // Position, rotation and scale default to zero, zero and one when not switching; those
            // defaults are never applied to a model.
            Vector3 switchPos = switching ? _switchTarget.transform.position : Vector3.zero;
            Vector3 switchRot = switching ? _switchTarget.transform.eulerAngles : Vector3.zero;
            Vector3 switchScale = switching ? _switchTarget.transform.localScale : Vector3.one;
            // The target is cleared at once, so a later Add to Scene from any card adds normally
            // unless switch mode is entered again.
            _switchTarget = null;

            // Checked once; the loading bar is shown, updated and hidden only for a model that is
            // not already cached.
            bool isCached = ModelLoader.Instance.IsCached(currentProduct.code);
            if (!isCached)
            {
                GlobalLoadingBar.Instance.Show($"Loading {currentProduct.code}...");
            }

            int myGeneration = loadGeneration;
            // The old object's position is passed only in switch mode; otherwise the position
            // argument is null.
            ModelLoader.Instance.LoadOrInstantiate(
                modelPath,
                currentProduct,
                switching ? switchPos : (Vector3?)null,
                progress =>
                {
                    if (loadGeneration != myGeneration) return;
                    if (!isCached) GlobalLoadingBar.Instance.SetProgress(progress);
                },
                model =>
                {
                    // The bar is hidden before the null check so it also goes away when loading
                    // fails.
                    if (!isCached)
                    {
                        GlobalLoadingBar.Instance.Hide();
                    }

                    if (model == null) return;

                    // The switch path places the model directly instead of going through a
                    // command.
                    if (switching)
                    {
                        ModelLoader.ProcessMaterials(model);
                        // Rotation and scale are copied from the replaced object.
                        model.transform.eulerAngles = switchRot;
                        model.transform.localScale = switchScale;

                        if (switchFlipped)
                        {
                            var sceneObj = model.GetComponent<SceneObject>();
                            if (sceneObj != null)
                                SafezoneManager.Instance.FlipSafezone(sceneObj);
                        }

                        // The old object is unregistered from the safezone manager before it is
                        // destroyed.
                        if (switchObj != null)
                        {
                            SafezoneManager.Instance.Unregister(switchObj);
                            Destroy(switchObj.gameObject);
                        }

                        var newSceneObj = model.GetComponent<SceneObject>();
                        if (newSceneObj != null)
                        {
                            // The replacement becomes the only selected object.
                            SelectionManager.Instance.SetSelection(new System.Collections.Generic.HashSet<SceneObject> { newSceneObj });
                        }

                        // Mostly hides the switch banner, since the target was already cleared
                        // above.
                        CancelSwitchMode();
                        // The catalog panel is found by name and closed only if it is currently
                        // open.
                        var leftPanel = GameObject.Find("section-left-PCatalog");
                        if (leftPanel != null)
                        {
                            var animator = leftPanel.GetComponent<UISlideAnimator>();
                            if (animator != null && animator.IsOpen())
                            {
                                animator.Close();
                            }
                        }
                    }
                    else
                    {
                        // A normal add goes through CommandManager as an AddModelCommand.
                        var cmd = new AddModelCommand(model);
                        CommandManager.Instance.Execute(cmd);
                    }
                });
        }

        private IEnumerator LoadImageCoroutine()
        {
            // With no URL there is no request; the card goes straight to Error.
            if (string.IsNullOrEmpty(imageUrl))
            {
                SetState(LoadState.Error); yield break;
            }

            SetState(LoadState.Loading);

            int myGeneration = loadGeneration;

            Sprite result = null;
            bool done = false;

            // A sprite arriving after a rebind is ignored; done then stays false, but the wait
            // below also ends on a generation change.
            ImageCache.Instance.RequestSprite(imageUrl, sprite =>
            {
                if (loadGeneration == myGeneration)
                {
                    result = sprite; done = true;
                }
            });

            yield return new WaitUntil(() => done || loadGeneration != myGeneration);

            if (loadGeneration != myGeneration)
                yield break;

            // A null sprite counts as failure; the Error state allows RequestImageLoad to retry.
            if (result == null)
            {
                Debug.LogWarning($"[ProductCard] Image load failed for '{imageUrl}'");
                SetState(LoadState.Error);
                yield break;
            }

            if (thumbImage != null)
                thumbImage.sprite = result;

            SetState(LoadState.Loaded);
        }

        /// <summary>
        /// Loading, Error and Loaded each show exactly one element; Idle hides all three, unlike
        /// the reset in Reinitialise, which shows the loading indicator.
        /// </summary>
        private void SetState(LoadState next)
        {
            state = next;

            bool showLoading = (next == LoadState.Loading);
            bool showError = (next == LoadState.Error);
            bool showImage = (next == LoadState.Loaded);

            if (loadingIndicator != null) loadingIndicator.SetActive(showLoading);
            if (errorIndicator != null) errorIndicator.SetActive(showError);
            if (thumbImage != null) thumbImage.enabled = showImage;
        }
        

        // Prepends the base URL to relative paths coming from the product DTO.
        // Absolute HTTP/HTTPS paths are returned as-is.
        private static string BuildImageUrl(string path, string baseUrl)
        {
            // An empty path gives an empty URL, which the image coroutine treats as an error.
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            if (path.StartsWith("http://") || path.StartsWith("https://"))
                return path;
            // Slashes are trimmed on both sides so exactly one joins them, e.g. base "X/" and path
            // "/img/a.png" give "X/img/a.png".
            return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// Idle and Error both allow a new load; Loading and Loaded do not.
        /// </summary>
        private enum LoadState
        {
            // Waiting to be loaded
            Idle,
            // Downloading
            Loading,
            // Ready
            Loaded,
            // Failed
            Error
        }

        /// <summary>
        /// Hidden hides the button; Downloading is the only visible state in which it cannot be
        /// clicked.
        /// </summary>
        private enum ModelButtonState
        {
            //No fbx_file on this product — button not applicable.
            Hidden, Download, Downloading, Ready, Error
        }

    }
}
