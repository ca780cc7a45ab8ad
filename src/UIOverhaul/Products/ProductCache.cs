/*
 * Downloads the product catalogue page by page with the session's bearer token and keeps it in
 * memory for lookup by code. Loading starts once a session is logged in, either at Awake or on the
 * login event. EnsureLoaded starts one Fetch coroutine at a time, and OnLoaded fires after a
 * complete successful download replaces the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UIOverhaul.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    public class ProductCache : MonoBehaviour
    {
        private const string Endpoint  = "https://catalog.example/api/v2/products";
        private const int    PerPage   = 100;
        /// <summary>
        /// At 100 per page this caps the catalogue at 5000 products.
        /// </summary>
        private const int    MaxPages  = 50;
        private const string DefaultLang = "en";

        public const string ImageBaseUrl = "https://catalog.example";

        private static ProductCache _instance;
        /// <summary>
        /// Creates a persistent host on first access; Exists checks for one without creating it.
        /// </summary>
        public static ProductCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ProductCache]");
                    _instance = go.AddComponent<ProductCache>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        public static bool Exists => _instance != null;

        public bool IsLoaded  { get; private set; }
        public bool IsLoading { get; private set; }

        public event Action OnLoaded;

        private readonly List<Product> _products = new List<Product>();

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            // Already logged in: fetch now. Otherwise wait for the login event if a SessionManager
            // exists.
            if (SessionManager.Exists && SessionManager.Instance.IsLoggedIn)
            {
                EnsureLoaded();
                return;
            }
            if (SessionManager.Exists)
                SessionManager.Instance.OnLoginSuccess += OnSessionLoggedIn;
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
            if (SessionManager.Exists)
                SessionManager.Instance.OnLoginSuccess -= OnSessionLoggedIn;
        }

        /// <summary>
        /// Unsubscribes first so a later login does not trigger a second fetch.
        /// </summary>
        private void OnSessionLoggedIn()
        {
            SessionManager.Instance.OnLoginSuccess -= OnSessionLoggedIn;
            EnsureLoaded();
        }

        /// <summary>
        /// Ignored while a fetch runs or after success; after a failure it can be called again to
        /// retry.
        /// </summary>
        public void EnsureLoaded()
        {
            if (IsLoaded || IsLoading) return;
            StartCoroutine(Fetch());
        }

        /// <summary>
        /// Linear search comparing codes case-insensitively; returns the first match or null.
        /// </summary>
        public Product FindByCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            return _products.Find(p =>
                string.Equals(p.code, code, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerator Fetch()
        {
            var token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            // Without a token it ends before IsLoading is set, so nothing is recorded and
            // EnsureLoaded may be called again.
            if (string.IsNullOrEmpty(token)) yield break;

            IsLoading = true;

            int page = 1;
            bool hasMore = true;
            var collected = new List<Product>();

            // Stops when the server reports no more pages or after MaxPages requests.
            while (hasMore && page <= MaxPages)
            {
                var url = Endpoint
                    + "?lang=" + UnityWebRequest.EscapeURL(DefaultLang)
                    + $"&per_page={PerPage}&page={page}";

                using (var req = UnityWebRequest.Get(url))
                {
                    req.SetRequestHeader("Accept",        "application/json");
                    req.SetRequestHeader("Authorization", "Bearer " + token);

                    yield return req.SendWebRequest();

                    // A failed request or bad JSON ends the fetch, discards earlier pages and
                    // keeps the previous product list.
                    if (req.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogWarning($"[ProductCache] Fetch failed (page {page}): {req.error}");
                        IsLoading = false;
                        yield break;
                    }

                    ProductResponse response;
                    try
                    {
                        response = JsonConvert.DeserializeObject<ProductResponse>(
                            req.downloadHandler.text);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"[ProductCache] JSON parse error (page {page}): {e.Message}");
                        IsLoading = false;
                        yield break;
                    }

                    if (response?.data != null)
                        collected.AddRange(response.data);

                    // A missing pagination block counts as the last page.
                    hasMore = response?.pagination != null && response.pagination.has_more;
                    page++;
                }
            }

            // The list is replaced only after every page succeeds, so readers never see a partial
            // catalogue.
            _products.Clear();
            _products.AddRange(collected);

            IsLoaded  = true;
            IsLoading = false;

            OnLoaded?.Invoke();
        }
    }
}
