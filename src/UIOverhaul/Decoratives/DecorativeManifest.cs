/*
 * Loads the decorative catalog from a JSON resource on first use and serves it whole, by category
 * or by id. Every accessor calls EnsureLoaded first. A missing or unreadable file yields an empty
 * catalog rather than an exception.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    // Wire shape of Resources/Decoratives/manifest.json. Lives separately from
    // DecorativeItem so the outer file can carry a version field without
    // polluting the per-item shape.
    [Serializable]
    public class DecorativeManifestFile
    {
        public int version;
        public List<DecorativeItem> items;
    }

    // Read-side singleton for the decorative catalog. Loads once on first access from
    // Resources/Decoratives/manifest.json.
    public static class DecorativeManifest
    {
        /// <summary>
        /// Null means not loaded yet. After the first EnsureLoaded it is never null, so a failed
        /// load is not retried.
        /// </summary>
        private static List<DecorativeItem> _items;

        public static IReadOnlyList<DecorativeItem> Items
        {
            get
            {
                EnsureLoaded();
                return _items;
            }
        }

        /// <summary>
        /// Because this is an iterator, loading and filtering happen only when the result is
        /// enumerated. Matching ignores case and skips null entries.
        /// </summary>
        public static IEnumerable<DecorativeItem> ByCategory(string category)
        {
            EnsureLoaded();
            foreach (DecorativeItem item in _items)
            {
                if (item == null)
                {
                    continue;
                }

                if (string.Equals(item.category, category, StringComparison.OrdinalIgnoreCase))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Matching ignores case; when ids repeat, the first entry in file order wins.
        /// </summary>
        public static DecorativeItem FindById(string id)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            foreach (DecorativeItem item in _items)
            {
                if (item == null)
                {
                    continue;
                }

                if (string.Equals(item.id, id, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        private static void EnsureLoaded()
        {
            if (_items != null)
            {
                return;
            }

            try
            {
                TextAsset json = Resources.Load<TextAsset>("Decoratives/manifest");
                if (json == null)
                {
                    Debug.LogWarning("[DecorativeManifest] Decoratives/manifest TextAsset not found in Resources.");
                    _items = new List<DecorativeItem>();
                    return;
                }

                DecorativeManifestFile parsed = JsonConvert.DeserializeObject<DecorativeManifestFile>(json.text);
                // A file that parses to null, or has no "items" field, also yields an empty list.
                _items = parsed?.items ?? new List<DecorativeItem>();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[DecorativeManifest] Failed to parse: " + e.Message);
                _items = new List<DecorativeItem>();
            }
        }
    }
}
