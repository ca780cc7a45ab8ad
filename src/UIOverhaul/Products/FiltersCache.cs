using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UIOverhaul.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// Fetches and caches the global /api/v2/filters response in memory.
    /// Absence is non-fatal — callers can check <see cref="IsLoaded"/>
    /// before using the data.
    /// </summary>
    public static class FiltersCache
    {
        private const string FiltersEndpoint = "https://api.catalog.example/api/v2/filters";

        public static FiltersResponse Current { get; private set; }
        public static bool IsLoaded => Current != null;
        public static bool IsLoading { get; private set; }

        private static MonoBehaviour _loadingHost;

        /// <summary>
        /// Kicks off an async fetch if no filters are cached. Safe to call
        /// repeatedly; concurrent calls are no-ops while a fetch is in flight.
        /// The first caller's <paramref name="host"/> owns the coroutine.
        /// </summary>
        public static void EnsureLoaded(MonoBehaviour host, string lang = "en")
        {
            if (IsLoaded) return;
            if (IsLoading && _loadingHost != null && _loadingHost.gameObject.activeInHierarchy) return;
            if (host == null) return;

            IsLoading = true;
            _loadingHost = host;
            host.StartCoroutine(Fetch(lang));
        }

        private static IEnumerator Fetch(string lang)
        {
            string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (string.IsNullOrEmpty(token))
            {
                IsLoading = false;
                yield break;
            }

            string url = $"{FiltersEndpoint}?lang={UnityWebRequest.EscapeURL(lang)}";
            using (var req = UnityWebRequest.Get(url))
            {
                req.SetRequestHeader("Accept", "application/json");
                req.SetRequestHeader("Authorization", "Bearer " + token);
                yield return req.SendWebRequest();
                IsLoading = false;

                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[FiltersCache] Fetch failed: {req.error}");
                    yield break;
                }

                try
                {
                    Current = JsonConvert.DeserializeObject<FiltersResponse>(req.downloadHandler.text);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"[FiltersCache] JSON parse error: {ex.Message}");
                    yield break;
                }
                RebuildLookups();
            }
        }

        // ---- Lookup helpers ------------------------------------------------

        private static readonly Dictionary<int, string> _ageById = new Dictionary<int, string>();

        private static void RebuildLookups()
        {
            _ageById.Clear();
            if (Current?.ages == null) return;
            foreach (var a in Current.ages)
            {
                if (string.IsNullOrEmpty(a?.name)) continue;
                _ageById[a.id] = a.name;
            }
        }

        /// <summary>Returns the display name for an Age id, or empty string when unknown.</summary>
        public static string AgeName(int ageId)
        {
            return _ageById.TryGetValue(ageId, out var n) ? n : string.Empty;
        }
    }
}
