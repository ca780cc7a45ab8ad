/*
 * Supplies the name and colours for each ground material type. It prefers loaded
 * GroundMaterialAsset definitions and falls back to built-in values. Assets in the Resources
 * GroundMaterials folder are loaded into a cache keyed by material type, on the first lookup or on
 * an explicit reload. Every accessor goes through GetAsset, so the first call to any of them
 * triggers the load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    public static class GroundMaterialDefs
    {
        /// <summary>
        /// The built-in presets in a fixed order; Custom is not included.
        /// </summary>
        public static readonly GroundMaterialType[] All =
        {
            GroundMaterialType.Grass, GroundMaterialType.Sand,
            GroundMaterialType.RedEDPM, GroundMaterialType.BlueEDPM,
            GroundMaterialType.Mulch, GroundMaterialType.Concrete
        };

        /// <summary>
        /// Null until the first load; EnsureAssetsLoaded always replaces it with a new dictionary.
        /// </summary>
        private static Dictionary<GroundMaterialType, GroundMaterialAsset> _assetCache;
        private static bool _assetsLoaded;

        public static GroundMaterialAsset GetAsset(GroundMaterialType t)
        {
            EnsureAssetsLoaded();
            // A type with no asset yields null, which tells the callers to use their fallbacks.
            _assetCache.TryGetValue(t, out var asset);
            return asset;
        }

        /// <summary>
        /// Clearing the flag forces a full rebuild, which also drops entries whose assets are gone.
        /// </summary>
        public static void ReloadAssets()
        {
            _assetsLoaded = false;
            EnsureAssetsLoaded();
        }

        private static void EnsureAssetsLoaded()
        {
            if (_assetsLoaded) return;
            // The flag is set before loading, so each reload reads Resources only once.
            _assetsLoaded = true;
            _assetCache = new Dictionary<GroundMaterialType, GroundMaterialAsset>();
            var assets = Resources.LoadAll<GroundMaterialAsset>("GroundMaterials");
            foreach (var a in assets)
            {
                // Assets are keyed by their own MaterialType field. When two share a type, the one
                // loaded later replaces the earlier one.
                _assetCache[a.MaterialType] = a;
            }
            Debug.Log($"[GroundMaterialDefs] Loaded {assets.Length} material asset(s) from Resources/GroundMaterials/");
        }

        /// <summary>
        /// Types without a built-in name, including values outside the listed cases, show their
        /// enum name.
        /// </summary>
        public static string DisplayName(GroundMaterialType t)
        {
            var asset = GetAsset(t);
            // An asset with an empty DisplayName still falls back to the built-in name.
            if (asset != null && !string.IsNullOrEmpty(asset.DisplayName))
                return asset.DisplayName;

            return t switch
            {
                GroundMaterialType.Grass => "Grass",
                GroundMaterialType.Sand => "Sand",
                GroundMaterialType.RedEDPM => "Red EDPM",
                GroundMaterialType.BlueEDPM => "Blue EDPM",
                GroundMaterialType.Mulch => "Mulch",
                GroundMaterialType.Concrete => "Concrete",
                GroundMaterialType.Custom => "Custom",
                _ => t.ToString()
            };
        }

        public static Color FillColor(GroundMaterialType t)
        {
            var asset = GetAsset(t);
            // Any existing asset wins, even if its FillColor was left at the default grey. The
            // built-in fills all use alpha 0.25.
            if (asset != null) return asset.FillColor;

            return t switch
            {
                GroundMaterialType.Grass => new Color(0.3f, 0.7f, 0.2f, 0.25f),
                GroundMaterialType.Sand => new Color(0.85f, 0.75f, 0.5f, 0.25f),
                GroundMaterialType.RedEDPM => new Color(0.8f, 0.2f, 0.15f, 0.25f),
                GroundMaterialType.BlueEDPM => new Color(0.15f, 0.35f, 0.8f, 0.25f),
                GroundMaterialType.Mulch => new Color(0.45f, 0.30f, 0.15f, 0.25f),
                GroundMaterialType.Concrete => new Color(0.60f, 0.60f, 0.60f, 0.25f),
                _ => new Color(0.5f, 0.5f, 0.5f, 0.25f)
            };
        }

        public static Color BorderColor(GroundMaterialType t)
        {
            var asset = GetAsset(t);
            // Same rule as FillColor; the built-in borders use alpha 0.9.
            if (asset != null) return asset.BorderColor;

            return t switch
            {
                GroundMaterialType.Grass => new Color(0.2f, 0.6f, 0.1f, 0.9f),
                GroundMaterialType.Sand => new Color(0.75f, 0.6f, 0.3f, 0.9f),
                GroundMaterialType.RedEDPM => new Color(0.7f, 0.1f, 0.1f, 0.9f),
                GroundMaterialType.BlueEDPM => new Color(0.1f, 0.25f, 0.7f, 0.9f),
                GroundMaterialType.Mulch => new Color(0.35f, 0.20f, 0.10f, 0.9f),
                GroundMaterialType.Concrete => new Color(0.45f, 0.45f, 0.45f, 0.9f),
                _ => new Color(0.4f, 0.4f, 0.4f, 0.9f)
            };
        }

        /// <summary>
        /// These state colours are the same for every material type.
        /// </summary>
        public static readonly Color SelectedBorder = new Color(0f, 0.7f, 0.8f, 1f);
        public static readonly Color HoveredBorder = new Color(0.4f, 0.7f, 1f, 0.9f);
        public static readonly Color HandleNormal = new Color(1f, 1f, 1f, 0.95f);
        public static readonly Color HandleHovered = new Color(0f, 0.8f, 0.9f, 1f);
        public static readonly Color HandleDragging = new Color(1f, 0.85f, 0f, 1f);
    }
}
