/*
 * Produces a new PanelSettings on each call, copied from the DefaultPanelSettings resource when it
 * exists or built with fallback scaling values otherwise, then stamps it with the caller's sorting
 * order and the UI scale from SettingsService.
 */
using UIOverhaul.Settings;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Utilities
{
    /// <summary>
    /// Builds shell-consistent PanelSettings for a UI-toolkit overlay.
    /// Base values come from the DefaultPanelSettings resource when it
    /// exists; the caller passes the overlay-specific sortingOrder.
    /// </summary>
    public static class PanelSettingsFactory
    {
        private const string DefaultResourcePath = "DefaultPanelSettings";

        /// <summary>
        /// Panel settings for an owned (standalone) overlay document, at the
        /// shell scale and the overlay's render-order sortingOrder.
        /// </summary>
        public static PanelSettings CreateOwned(int sortingOrder)
        {
            var template = Resources.Load<PanelSettings>(DefaultResourcePath);
            PanelSettings ps;
            if (template != null)
            {
                // Instantiate copies the asset, so the sortingOrder and scale set below change
                // only this overlay and not the shared resource.
                ps = Object.Instantiate(template);
            }
            else
            {
                ps = ScriptableObject.CreateInstance<PanelSettings>();
                ps.scaleMode = PanelScaleMode.ScaleWithScreenSize;
                // With no template, the panel scales against a 1200×800 reference, and match 0
                // lets screen width alone drive the scale.
                ps.referenceResolution = new Vector2Int(1200, 800);
                ps.referenceDpi = 96f;
                ps.fallbackDpi = 96f;
                ps.match = 0f;
            }
            ps.sortingOrder = sortingOrder;
            // Scale is read once, at creation. Each call returns a new object, which the caller
            // then owns and must destroy.
            ps.scale = SettingsService.Instance.UiScale;
            return ps;
        }
    }
}
