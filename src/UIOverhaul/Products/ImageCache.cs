using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// In-memory image cache for catalog thumbnails. Singleton MonoBehaviour.
    ///
    /// Images are stored in memory only and are downloaded again when the session restarts.
    ///
    /// The cache is capped at maxEntries. When the cap is reached the least-recently-used entry
    /// is evicted and its Unity texture destroyed, keeping VRAM usage bounded even across
    /// thousands of scrolled products.
    /// </summary>
    public class ImageCache : MonoBehaviour
    {
        /// <summary>Maximum number of sprites to keep in memory. When exceeded,
        /// the least recently used entry is evicted and its texture destroyed.
        /// Keep this at least as large as your virtual scroll pool size.</summary>
        [Tooltip("Maximum number of sprites to keep in memory. When exceeded, the least recently used entry is evicted and its texture destroyed. Keep this at least as large as your virtual scroll pool size.")]
        [SerializeField] private int maxEntries = 60;
        private readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
        
        private readonly LinkedList<string> lruList = new LinkedList<string>();
        private readonly Dictionary<string, LinkedListNode<string>> lruNodes = new Dictionary<string, LinkedListNode<string>>();
        private readonly Dictionary<string, List<Action<Sprite>>> pending = new Dictionary<string, List<Action<Sprite>>>();

        private static ImageCache _instance;
        public static ImageCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ImageCache]");
                    _instance = go.AddComponent<ImageCache>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }
            _instance = this;
        }

        /// <summary>
        /// Request a Sprite for a url. Callback receives null on failure.
        /// Safe to call multiple times for the same URL — only one download fires.
        /// </summary>
        public void RequestSprite(string url, Action<Sprite> onComplete)
        {
            if (string.IsNullOrEmpty(url))
            {
                onComplete?.Invoke(null);
                return;
            }

            if (cache.TryGetValue(url, out var cached))
            {
                Touch(url);
                onComplete?.Invoke(cached);
                return;
            }

            if (pending.TryGetValue(url, out var callbacks))
            {
                callbacks.Add(onComplete);
                return;
            }

            pending[url] = new List<Action<Sprite>> { onComplete };
            StartCoroutine(DownloadCoroutine(url));
        }

        /// <summary>Returns true if this URL is already cached.</summary>
        public bool IsCached(string url) => !string.IsNullOrEmpty(url) && cache.ContainsKey(url);

        // ── Internal ──────────────────────────────────────────────────────

        private IEnumerator DownloadCoroutine(string url)
        {
            using var req = UnityWebRequestTexture.GetTexture(url);
            yield return req.SendWebRequest();

            var callbacks = pending[url];
            pending.Remove(url);

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[ImageCache] Download failed: {url} — {req.error}");
                UIOverhaul.UI.NetworkStatusManager.Instance.ReportFailure();
                foreach (var cb in callbacks)
                    cb?.Invoke(null);
                yield break;
            }
            UIOverhaul.UI.NetworkStatusManager.Instance.ReportSuccess();
            var texture = DownloadHandlerTexture.GetContent(req);
            var sprite  = Sprite.Create(
                texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f)
            );

            Store(url, sprite);
            foreach (var cb in callbacks)
                cb?.Invoke(sprite);
        }

        private void Store(string url, Sprite sprite)
        {
            if (cache.ContainsKey(url))
                return;

            if (cache.Count >= maxEntries)
                EvictLRU();

            cache[url] = sprite;
            lruNodes[url] = lruList.AddFirst(url);
        }

        private void Touch(string url)
        {
            if (!lruNodes.TryGetValue(url, out var node))
                return;
            lruList.Remove(node);
            lruNodes[url] = lruList.AddFirst(url);
        }

        private void EvictLRU()
        {
            if (lruList.Count == 0)
                return;

            var last = lruList.Last;
            lruList.RemoveLast();
            var evictedUrl = last.Value;
            lruNodes.Remove(evictedUrl);

            if (cache.TryGetValue(evictedUrl, out var sprite))
            {
                cache.Remove(evictedUrl);
                if (sprite != null)
                {
                    if (sprite.texture != null)
                        Destroy(sprite.texture);
                    Destroy(sprite);
                }
            }
        }
    }
}
