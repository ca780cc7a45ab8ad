using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Loads and provides precise safezone polygons per product code.
    /// Polygons are defined in local space (relative to object origin) in meters.
    ///
    /// Resolution order:
    /// 1. Bundled polygon (Resources/Safezones/{code}.json)
    /// 2. Model-specific file polygon from SafezoneFileCache
    /// 3. null — caller falls back to bounding box
    /// </summary>
    public static class SafezonePolygonDatabase
    {
        private static Dictionary<string, List<Vector2>> _polygons;
        private static bool _initialized;

        /// <summary>
        /// Get the safezone polygon for a product code.
        /// Resolution order:
        /// 1. Static hardcoded polygon
        /// 2. Aligned model-specific file polygon (if bounds + pos provided)
        /// 3. Raw model-specific file polygon
        /// 4. null
        /// </summary>
        public static List<Vector2> GetPolygon(string productCode,
            Nullable<Bounds> modelBounds = null,
            Nullable<Vector3> modelPosition = null)
        {
            if (!_initialized) Initialize();
            if (string.IsNullOrEmpty(productCode)) return null;

            // 1. Bundled polygon takes priority
            if (_polygons.TryGetValue(NormalizeCode(productCode), out var staticPoly))
                return staticPoly;

            // 2. Model-specific with bbox alignment (requires model bounds)
            if (modelBounds.HasValue && modelPosition.HasValue)
            {
                return SafezoneFileCache.Instance.GetAlignedPolygon(
                    productCode, modelBounds.Value, modelPosition.Value);
            }

            // 3. Raw model-specific file polygon (no alignment)
            return SafezoneFileCache.Instance.GetPolygon(productCode);
        }

        private static string NormalizeCode(string code)
        {
            return code.ToLowerInvariant().Replace(' ', '-');
        }

        private static void Initialize()
        {
            _initialized = true;
            _polygons = new Dictionary<string, List<Vector2>>();

            // Bundled catalog polygons live as one .json per product
            // under Resources/Safezones/. The filename is the product code;
            // coordinates are point form [[x,y],[x,y],...].
            var textAssets = Resources.LoadAll<TextAsset>("Safezones");
            foreach (var ta in textAssets)
            {
                string code = NormalizeCode(ta.name);
                var polygon = ParsePolygonJson(ta.text);
                if (polygon != null && polygon.Count >= 3)
                {
                    _polygons[code] = polygon;
                    Debug.Log($"[SafezoneDB] Loaded polygon for '{code}': {polygon.Count} vertices");
                }
            }

            if (_polygons.Count == 0)
                Debug.LogWarning("[SafezoneDB] No safezone polygons found in Resources/Safezones/");
        }

        /// <summary>
        /// Parse a JSON polygon file: 2D point form [[x, y], [x, y]].
        /// Mirrors X and Y axes (Unity ground plane is XZ).
        /// </summary>
        private static List<Vector2> ParsePolygonJson(string json)
        {
            try
            {
                var points = JsonConvert.DeserializeObject<float[][]>(json);
                if (points == null) return null;
                var result = new List<Vector2>(points.Length);
                foreach (var p in points)
                {
                    if (p.Length < 2) continue;
                    result.Add(new Vector2(-p[0], -p[1]));
                }
                return result;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SafezoneDB] JSON parse error: {e.Message}");
                return null;
            }
        }
    }
}
