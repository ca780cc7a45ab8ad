/*
 * Loads a product catalog over HTTP after login, filters it by a search query, and shows it in a
 * ScrollRect through a small pool of card instances that are reused as the list scrolls. Awake
 * hides the catalog panel behind a login gate, and Start wires scroll, search, network-status and
 * theme events, then either fetches at once or waits for login. FetchProducts or LoadFromJson
 * fills allProducts; ApplyFilter derives products; InitialisePool builds the cards; RefreshPool
 * moves and rebinds them while scrolling and delays image downloads through a restartable
 * coroutine. A switch-mode banner, either assigned in the scene or built at runtime, can be shown
 * above the list.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UIOverhaul.Auth;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.Products
{
    public class ProductScrollViewController : MonoBehaviour
    {
        /// <summary>
        /// Paging limits: at most 50 requests of 100 items each, so one fetch collects at most 5000
        /// products.
        /// </summary>
        const string ProductsEndpoint = "https://catalog.example/api/v2/products";
        const int ProductsPerPage = 100;
        const int MaxPages = 50;

        [Header("API")]
        [Tooltip("Base URL prepended to relative image paths returned by the API.")]
        [SerializeField] string imageBaseUrl = "https://catalog.example";
        [Tooltip("Language code sent as the 'lang' query parameter (e.g. 'en', 'tr').")]
        [SerializeField] string lang = "en";

        [Header("Scroll View")]
        [SerializeField] ScrollRect scrollRect;
        [SerializeField] RectTransform content;
        [SerializeField] RectTransform viewport;

        [Header("Card Prefab")]
        [SerializeField] ProductCardController cardPrefab;
        [Tooltip("Fixed pixel height of each product card.")]
        [SerializeField] float cardHeight = 380f;
        [Tooltip("Extra cards to keep alive above and below the visible area.")]
        [SerializeField] int poolBuffer = 1;
        [Tooltip("Seconds to wait after the last scroll event before starting image downloads. Prevents request floods when the user scrolls quickly.")]
        [SerializeField] float imageLoadDelay = 0.15f;

        [Header("Search")]
        [Tooltip("TMP InputField at the top of the product menu used to filter by product code.")]
        [SerializeField] TMP_InputField searchField;

        [Header("Loading / Error UI (optional)")]
        [Tooltip("Full-screen spinner shown while the product list is fetching.")]
        [SerializeField] GameObject listLoadingOverlay;
        [Tooltip("Full-screen error message shown when the product list request fails.")]
        [SerializeField] GameObject listErrorOverlay;
        [Tooltip("Error detail text inside listErrorOverlay.")]
        [SerializeField] TextMeshProUGUI listErrorText;

        [Header("Switch Mode")]
        [Tooltip("Banner shown at the top of the catalog when in switch model mode.")]
        [SerializeField] GameObject switchModeBanner;

        // Full dataset loaded from the API or from JSON.
        List<Product> allProducts = new List<Product>();
        // Filtered working set shown in the scroll view.
        List<Product> products = new List<Product>();

        /// <summary>
        /// Card c in the pool displays products[firstPoolIndex + c]; firstPoolIndex is -1 while no
        /// pool has been built.
        /// </summary>
        List<ProductCardController> pool = new List<ProductCardController>();
        int firstPoolIndex = -1;
        GameObject _runtimeBanner;
        /// <summary>
        /// The scroll rect's offsetMax as it was before the runtime banner pushed it down; the flag
        /// below keeps the 40-pixel push from being applied twice.
        /// </summary>
        Vector2? _scrollRectOriginalOffsetMax;
        bool _scrollRectPushed;

        /// <summary>
        /// Searches the full unfiltered list, so a match is found whatever the search field holds;
        /// comparison is exact but case-insensitive, and with duplicate codes the first entry wins.
        /// </summary>
        public Product FindByCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            return allProducts.Find(p => string.Equals(p.code, code, System.StringComparison.OrdinalIgnoreCase));
        }

        public string ImageBaseUrl => imageBaseUrl;

        public void ShowSwitchBanner()
        {
            // A banner assigned in the scene takes precedence: no runtime banner is built and the
            // scroll rect keeps its size.
            if (switchModeBanner != null)
            {
                switchModeBanner.SetActive(true);
                return;
            }

            if (_runtimeBanner == null)
                _runtimeBanner = CreateRuntimeBanner();
            _runtimeBanner.SetActive(true);

            if (scrollRect != null && !_scrollRectPushed)
            {
                var rt = scrollRect.GetComponent<RectTransform>();
                _scrollRectOriginalOffsetMax = rt.offsetMax;
                // Lowering offsetMax.y by 40 moves the scroll rect's top edge down by exactly the
                // runtime banner's height, so the two do not overlap.
                rt.offsetMax = new Vector2(rt.offsetMax.x, rt.offsetMax.y - 40f);
                _scrollRectPushed = true;
            }
        }

        public void HideSwitchBanner()
        {
            if (switchModeBanner != null) switchModeBanner.SetActive(false);
            if (_runtimeBanner != null) _runtimeBanner.SetActive(false);
            // Restores the saved offset only when ShowSwitchBanner pushed it, so a scene-assigned
            // banner never changes the layout.
            if (_scrollRectPushed && _scrollRectOriginalOffsetMax.HasValue && scrollRect != null)
            {
                scrollRect.GetComponent<RectTransform>().offsetMax = _scrollRectOriginalOffsetMax.Value;
                _scrollRectPushed = false;
            }
        }

        /// <summary>
        /// Builds a 40-pixel strip stretched across the top of the scroll rect's parent, with a
        /// bold label over the left 85% and an "X" button at the right edge.
        /// </summary>
        GameObject CreateRuntimeBanner()
        {
            Transform parent = scrollRect != null ? scrollRect.transform.parent : transform;

            var go = new GameObject("SwitchModeBanner");
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            // Taking the scroll rect's sibling index puts the banner directly before it in draw
            // order.
            rt.SetSiblingIndex(scrollRect != null ? scrollRect.transform.GetSiblingIndex() : 0);
            // Read before any push, so the banner's top lines up with where the scroll rect's top
            // edge was originally.
            float catalogOffsetMaxY = scrollRect.GetComponent<RectTransform>().offsetMax.y;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, catalogOffsetMaxY);
            rt.sizeDelta = new Vector2(0f, 40f);
            go.AddComponent<Image>().color = new Color(0.95f, 0.6f, 0.1f, 1f);

            // Label (85% width, left)
            var labelGo = new GameObject("Label");
            var labelRt = labelGo.AddComponent<RectTransform>();
            labelRt.SetParent(rt, false);
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = new Vector2(0.85f, 1f);
            labelRt.offsetMin = new Vector2(12f, 0f);
            labelRt.offsetMax = Vector2.zero;
            var label = labelGo.AddComponent<TextMeshProUGUI>();
            label.text = "Select a product to switch";
            label.fontSize = 13f;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.fontStyle = FontStyles.Bold;

            // Close button (right edge)
            var closeBtnGo = new GameObject("CloseBtn");
            var closeBtnRt = closeBtnGo.AddComponent<RectTransform>();
            closeBtnRt.SetParent(rt, false);
            closeBtnRt.anchorMin = new Vector2(1f, 0f);
            closeBtnRt.anchorMax = new Vector2(1f, 1f);
            closeBtnRt.pivot     = new Vector2(1f, 0.5f);
            closeBtnRt.anchoredPosition = new Vector2(-8f, 0f);
            closeBtnRt.sizeDelta = new Vector2(32f, 32f);
            var closeLabel = closeBtnGo.AddComponent<TextMeshProUGUI>();
            closeLabel.text = "X";
            closeLabel.fontSize = 16f;
            closeLabel.color = Color.white;
            closeLabel.alignment = TextAlignmentOptions.Center;
            var closeBtn = closeBtnGo.AddComponent<Button>();
            // Closing cancels switch mode through the card class and slides the catalog panel shut
            // if its animator reports it open; the banner is not hidden here.
            closeBtn.onClick.AddListener(() => {
                ProductCardController.CancelSwitchMode();
                var panel = GameObject.Find("section-left-PCatalog");
                if (panel != null)
                {
                    var anim = panel.GetComponent<UISlideAnimator>();
                    if (anim != null && anim.IsOpen()) anim.Close();
                }
            });

            return go;
        }

        /// <summary>
        /// Runs before Start: the panel is found and cached while it is still active, then
        /// deactivated and left for ApplyLoginGate to show again.
        /// </summary>
        void Awake()
        {
            // Start with the product catalog panel hidden until login succeeds.
            var panel = GameObject.Find("section-left-PCatalog");
            // Caching matters because GameObject.Find returns only active objects, and the panel
            // is deactivated on the next line.
            _catalogPanel = panel;
            if (panel != null)
                panel.SetActive(false);

            ApplyLoginGate();
        }

        CanvasGroup _canvasGroup;
        CanvasGroup _panelCanvasGroup;
        GameObject _catalogPanel;
        bool _loginGateSubscribed;

        // Theme-cache references (resolved in Start).
        Image _panelBgImage;
        Image _searchFieldBgImage;
        Image _topHeaderBgImage;
        Image[] _catalogToggleIcons;

        /// <summary>
        /// Order matters here: theme targets are resolved before the first ApplyTheme, and the
        /// fetch starts only once a session token can exist.
        /// </summary>
        void Start()
        {
            scrollRect.onValueChanged.AddListener(OnScrollChanged);

            if (searchField != null)
                searchField.onValueChanged.AddListener(OnSearchChanged);

            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();

            // Offline status dims this list and blocks its input; see OnNetworkStatusChanged.
            NetworkStatusManager.Instance.OnNetworkStatusChanged += OnNetworkStatusChanged;

            // Resolve panel background, top header bar, catalog toggle icons, and
            // the search-field root image.
            var panelGo = _catalogPanel != null ? _catalogPanel : GameObject.Find("section-left-PCatalog");
            if (panelGo != null)
            {
                _panelBgImage = panelGo.GetComponent<Image>();
                var topHeader = panelGo.transform.Find("section-topheader");
                if (topHeader != null) _topHeaderBgImage = topHeader.GetComponent<Image>();
                var toggleXForIcons = panelGo.transform.Find("section-topheader/Button-catalog-open/close");
                if (toggleXForIcons != null) _catalogToggleIcons = toggleXForIcons.GetComponentsInChildren<Image>();
            }
            if (searchField != null)
                _searchFieldBgImage = searchField.GetComponent<Image>();

            AppShell.Instance.OnThemeChanged += OnThemeChanged;
            ApplyTheme(AppShell.Instance.CurrentTheme);

            // When not logged in, two OnLoginSuccess handlers end up subscribed: OnSessionLoggedIn
            // starts the fetch, and OnLoginSuccess (from ApplyLoginGate) reveals the panel.
            if (SessionManager.Exists && SessionManager.Instance.IsLoggedIn)
            {
                FiltersCache.EnsureLoaded(this, lang);
                StartCoroutine(FetchProducts());
            }
            else
            {
                SessionManager.Instance.OnLoginSuccess += OnSessionLoggedIn;
            }
        }

        void OnSessionLoggedIn()
        {
            // Unsubscribing first keeps a later login event from starting a second fetch.
            SessionManager.Instance.OnLoginSuccess -= OnSessionLoggedIn;
            FiltersCache.EnsureLoaded(this, lang);
            StartCoroutine(FetchProducts());
        }

        /// <summary>
        /// Detaches every handler from the long-lived managers so they stop calling into this
        /// destroyed component.
        /// </summary>
        void OnDestroy()
        {
            if (scrollRect != null)
                scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
            if (searchField != null)
                searchField.onValueChanged.RemoveListener(OnSearchChanged);
            if (SessionManager.Exists)
                SessionManager.Instance.OnLoginSuccess -= OnSessionLoggedIn;
            if (NetworkStatusManager.Exists)
                NetworkStatusManager.Instance.OnNetworkStatusChanged -= OnNetworkStatusChanged;
            if (_loginGateSubscribed && SessionManager.Instance != null)
                SessionManager.Instance.OnLoginSuccess -= OnLoginSuccess;
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= OnThemeChanged;
        }

        /// <summary>
        /// Ensures the panel has a CanvasGroup, then shows it or hides it until login.
        /// </summary>
        void ApplyLoginGate()
        {
            var panelGo = _catalogPanel != null ? _catalogPanel : GameObject.Find("section-left-PCatalog");
            if (panelGo != null)
            {
                _panelCanvasGroup = panelGo.GetComponent<CanvasGroup>();
                if (_panelCanvasGroup == null)
                    _panelCanvasGroup = panelGo.AddComponent<CanvasGroup>();
            }

            if (SessionManager.Instance.IsLoggedIn)
                SetPanelVisible(true);
            else
            {
                SetPanelVisible(false);
                // The flag records the subscription so OnDestroy removes it only when it is still
                // attached.
                SessionManager.Instance.OnLoginSuccess += OnLoginSuccess;
                _loginGateSubscribed = true;
            }
        }

        /// <summary>
        /// Hiding changes only alpha, interaction and raycasts; only the visible path reactivates
        /// the GameObject that Awake deactivated.
        /// </summary>
        void SetPanelVisible(bool visible)
        {
            if (_panelCanvasGroup == null) return;
            if (visible) _panelCanvasGroup.gameObject.SetActive(true);
            _panelCanvasGroup.alpha          = visible ? 1f : 0f;
            _panelCanvasGroup.interactable   = visible;
            _panelCanvasGroup.blocksRaycasts = visible;
        }

        void OnLoginSuccess()
        {
            SessionManager.Instance.OnLoginSuccess -= OnLoginSuccess;
            _loginGateSubscribed = false;
            SetPanelVisible(true);
        }

        void OnNetworkStatusChanged(bool online)
        {
            if (_canvasGroup == null) return;
            // Offline dims the list to 40% opacity and makes it ignore clicks and raycasts until
            // the status turns online again.
            _canvasGroup.alpha = online ? 1f : 0.4f;
            _canvasGroup.interactable = online;
            _canvasGroup.blocksRaycasts = online;
        }

        void OnThemeChanged(ShellTheme theme)
        {
            ApplyTheme(theme);
        }

        /// <summary>
        /// Recolors the panel, header, toggle icons, search field and search text for dark or
        /// light, then passes the theme to every live pooled card; cards built later get it in
        /// InitialisePool.
        /// </summary>
        void ApplyTheme(ShellTheme theme)
        {
            bool dark = theme == ShellTheme.Dark;
            if (_panelBgImage != null)
                _panelBgImage.color = dark ? new Color(0.18f, 0.18f, 0.20f, 1f) : new Color(1f, 1f, 1f, 1f);
            if (_topHeaderBgImage != null)
                _topHeaderBgImage.color = dark ? new Color(0.20f, 0.20f, 0.22f, 1f) : new Color(1f, 1f, 1f, 1f);
            if (_catalogToggleIcons != null)
            {
                Color c = dark ? new Color(0.85f, 0.85f, 0.85f, 1f) : new Color(0.25f, 0.25f, 0.25f, 1f);
                foreach (var img in _catalogToggleIcons) if (img != null) img.color = c;
            }
            if (_searchFieldBgImage != null)
                _searchFieldBgImage.color = dark ? new Color(0.24f, 0.24f, 0.26f, 1f) : new Color(0.96f, 0.96f, 0.96f, 1f);
            if (searchField != null && searchField.textComponent != null)
                searchField.textComponent.color = dark ? new Color(0.9f, 0.9f, 0.9f, 1f) : new Color(0.15f, 0.15f, 0.15f, 1f);

            // Push theme into every pooled card.
            foreach (var card in pool)
                if (card != null) card.ApplyTheme(theme);
        }

        /// <summary>
        /// Requests pages from 1 upward until the server reports no more or MaxPages is reached.
        /// Results are gathered in a local list, so allProducts changes only if every page
        /// succeeds; any failure shows the error overlay and discards the pages already collected.
        /// </summary>
        IEnumerator FetchProducts()
        {
            ShowListOverlay(loading: true, error: false);
            string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (string.IsNullOrEmpty(token))
            {
                ShowListOverlay(loading: false, error: true, message: "Not logged in.");
                yield break;
            }

            var collected = new System.Collections.Generic.List<Product>();
            int page = 1;
            bool hasMore = true;

            while (hasMore && page <= MaxPages)
            {
                string url = $"{ProductsEndpoint}?lang={UnityWebRequest.EscapeURL(lang)}&per_page={ProductsPerPage}&page={page}";
                // Declared with using, so each request is disposed at the end of its loop
                // iteration.
                using var request = UnityWebRequest.Get(url);
                request.SetRequestHeader("Accept", "application/json");
                request.SetRequestHeader("Authorization", $"Bearer {token}");
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[ProductScrollView] Fetch failed (page {page}): {request.error}");
                    // Only transport or HTTP failures reach the network status manager; parse and
                    // empty-body errors below are shown but not reported.
                    NetworkStatusManager.Instance.ReportFailure();
                    ShowListOverlay(loading: false, error: true, message: request.error);
                    yield break;
                }
                NetworkStatusManager.Instance.ReportSuccess();

                string json = request.downloadHandler.text;
                ProductResponse response;
                try
                {
                    response = JsonConvert.DeserializeObject<ProductResponse>(json);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[ProductScrollView] JSON parse error (page {page}): {ex.Message}");
                    ShowListOverlay(loading: false, error: true, message: "Invalid server response.");
                    yield break;
                }

                if (response?.data == null)
                {
                    ShowListOverlay(loading: false, error: true, message: "Empty response.");
                    yield break;
                }

                collected.AddRange(response.data);
                // A missing pagination object counts as the last page. Example: page 1 says
                // has_more, page 2 says not, so two requests are sent and the loop ends with page
                // at 3.
                hasMore = response.pagination != null && response.pagination.has_more;
                page++;
            }

            ShowListOverlay(loading: false, error: false);
            allProducts = collected;
            ApplyFilter();
        }

        /// <summary>
        /// Accepts the same response shape as the API. On empty, unparsable or data-less input it
        /// only logs, leaving the current list and overlays unchanged.
        /// </summary>
        public void LoadFromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                Debug.LogWarning("[ProductScrollView] LoadFromJson: empty JSON.");
                return;
            }
            ProductResponse response;
            try
            {
                response = JsonConvert.DeserializeObject<ProductResponse>(json);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[ProductScrollView] LoadFromJson parse error: {ex.Message}");
                return;
            }
            if (response?.data == null)
            {
                Debug.LogWarning("[ProductScrollView] LoadFromJson: no data array found.");
                return;
            }
            ShowListOverlay(loading: false, error: false);
            allProducts = response.data;
            ApplyFilter();
        }

        void OnSearchChanged(string _) => ApplyFilter();

        /// <summary>
        /// The trimmed query is matched as a case-insensitive substring of code, name or list_name;
        /// e.g. "ab" matches code "XAB1". An empty query uses allProducts itself, not a copy.
        /// </summary>
        void ApplyFilter()
        {
            string query = searchField != null ? searchField.text.Trim() : string.Empty;
            var filtered = string.IsNullOrEmpty(query)
                ? allProducts
                : allProducts.FindAll(p =>
                    (p.code      != null && p.code.IndexOf(query,      System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (p.name      != null && p.name.IndexOf(query,      System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (p.list_name != null && p.list_name.IndexOf(query, System.StringComparison.OrdinalIgnoreCase) >= 0));

            // Scrolling back to the top keeps the new pool, which starts at row 0, in line with
            // what the viewport shows.
            if (content != null)
                content.anchoredPosition = Vector2.zero;

            InitialisePool(filtered);
        }

        // -------------------------------------------------------------------
        void InitialisePool(List<Product> data)
        {
            // Disable auto-sizing so card sizeDelta stays at its prefab value
            // and the content height equals exactly products.Count * cardHeight.
            var vlg = content.GetComponent<VerticalLayoutGroup>();
            // The layout group and size fitter would otherwise override the manual sizes and
            // positions set below.
            if (vlg != null) vlg.enabled = false;
            var fitter = content.GetComponent<ContentSizeFitter>();
            if (fitter != null) fitter.enabled = false;

            // Tear down any existing pool when called again (e.g. after search).
            foreach (var card in pool)
                if (card != null) Destroy(card.gameObject);
            pool.Clear();
            firstPoolIndex = -1;

            products = data;
            if (products.Count == 0) return;

            // Size the scroll content to fit all filtered products.
            var size = content.sizeDelta;
            // Example: 250 products * 380 = 95000 pixels of scrollable content.
            size.y = products.Count * cardHeight;
            content.sizeDelta = size;

            // Enough cards to fill the viewport plus the buffer on both sides. Example: a
            // 1000-pixel viewport gives ceil(1000 / 380) = 3, plus 2 * 1 = 5 cards, capped at the
            // product count.
            int poolSize = Mathf.CeilToInt(viewport.rect.height / cardHeight) + (poolBuffer * 2);
            poolSize = Mathf.Min(poolSize, products.Count);

            // Cache theme once and pass it to every new card.
            var theme = AppShell.Instance.CurrentTheme;
            for (int i = 0; i < poolSize; i++)
            {
                var card = Instantiate(cardPrefab, content);
                PositionCard(card.GetComponent<RectTransform>(), i);
                // The initial cards load images at once; cards rebound during scrolling wait for
                // the debounce instead.
                card.Reinitialise(products[i], imageBaseUrl, i, loadImageImmediately: true);
                card.ApplyTheme(theme);
                pool.Add(card);
            }
            firstPoolIndex = 0;
        }

        void OnScrollChanged(Vector2 _) => RefreshPool();

        // -------------------------------------------------------------------
        void RefreshPool()
        {
            if (products.Count == 0 || pool.Count == 0) return;

            // As the user scrolls down, the content moves up and this y value grows, so it
            // measures how far down the list the view is.
            float scrollY = content.anchoredPosition.y;
            // Example: scrollY 1000, buffer 1, height 380 gives floor((1000 - 380) / 380) = 1. The
            // clamp caps the start at count - poolSize (250 - 5 = 245), so the last window ends on
            // the last product.
            int newFirst = Mathf.Max(0,
                Mathf.FloorToInt((scrollY - poolBuffer * cardHeight) / cardHeight));
            newFirst = Mathf.Clamp(newFirst, 0, Mathf.Max(0, products.Count - pool.Count));

            // Small scrolls within the same row change nothing, so repositioning and restarting
            // the debounce are skipped.
            if (newFirst == firstPoolIndex) return;
            firstPoolIndex = newFirst;

            for (int c = 0; c < pool.Count; c++)
            {
                int dataIdx = firstPoolIndex + c;
                if (dataIdx >= products.Count)
                {
                    pool[c].gameObject.SetActive(false);
                    continue;
                }
                pool[c].gameObject.SetActive(true);
                PositionCard(pool[c].GetComponent<RectTransform>(), dataIdx);
                // Rebinding is skipped when a card already shows that index, which avoids
                // resetting its content and image.
                if (pool[c].DataIndex != dataIdx)
                    pool[c].Reinitialise(products[dataIdx], imageBaseUrl, dataIdx, loadImageImmediately: false);
            }

            // Debounce image loads — restart the timer on every scroll event so
            // requests only fire after the user stops scrolling.
            if (imageLoadDebounce != null) StopCoroutine(imageLoadDebounce);
            imageLoadDebounce = StartCoroutine(DebounceImageLoad());
        }

        Coroutine imageLoadDebounce;

        /// <summary>
        /// Fires only if no further row change restarts it within imageLoadDelay, then asks each
        /// active card to load its image.
        /// </summary>
        IEnumerator DebounceImageLoad()
        {
            yield return new WaitForSeconds(imageLoadDelay);
            foreach (var card in pool)
                if (card != null && card.gameObject.activeSelf)
                    card.RequestImageLoad();
        }

        void PositionCard(RectTransform card, int dataIndex)
        {
            // Places the card at index * cardHeight below the content origin, with a fixed
            // 12-pixel shift to the left; e.g. index 3 gives y = -1140.
            card.anchoredPosition = new Vector2(-12f, -(dataIndex * cardHeight));
        }

        /// <summary>
        /// The message defaults to empty, so calls that show no error also clear the error text.
        /// </summary>
        void ShowListOverlay(bool loading, bool error, string message = "")
        {
            if (listLoadingOverlay != null) listLoadingOverlay.SetActive(loading);
            if (listErrorOverlay   != null) listErrorOverlay.SetActive(error);
            if (listErrorText      != null) listErrorText.text = message;
        }
    }
}
