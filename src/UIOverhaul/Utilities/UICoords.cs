/*
 * Converts screen positions and the screen's full extent into a UI Toolkit element's panel
 * coordinates, so edge and corner math follows the panel's scaling. Each helper first checks that
 * the element is attached to a panel; if it is not, the helper returns the raw, unscaled screen
 * values.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Utilities
{
    /// <summary>
    /// UI Toolkit's coordinate space is not Screen.width × Screen.height
    /// directly — the runtime scales it via the attached <see cref="PanelSettings"/>.
    /// Hardcoding 1200 / 800 breaks any screen-edge math when the panel
    /// scales, so use the values RuntimePanelUtils reports instead.
    ///
    /// Use these helpers everywhere we need a screen-space position that
    /// has to land in a specific place on screen (corners, edges, mouse
    /// hover positions).
    /// </summary>
    public static class UICoords
    {
        /// <summary>
        /// Convert a Screen-space position (Y up, origin bottom-left, the
        /// coordinate Input.mousePosition uses) into the element's panel
        /// space. Falls back to the screen position when no panel is
        /// attached — typically during first-frame construction before
        /// the element has been added to a hierarchy.
        /// </summary>
        public static Vector2 ScreenToPanel(VisualElement element, Vector2 screenPosBottomLeft)
        {
            // A null element or a detached one both take this path, so the result is then in
            // screen pixels, not panel units.
            if (element?.panel == null)
            {
            	return screenPosBottomLeft;
            }
            // Input.mousePosition is bottom-left origin; RuntimePanelUtils
            // expects top-left origin (the UI Toolkit convention). Flip Y
            // before converting.
            var topLeft = new Vector2(screenPosBottomLeft.x, Screen.height - screenPosBottomLeft.y);
            // Example: on a 1600×1000 screen whose panel maps to 1200×750, a mouse at (800, 1000)
            // becomes top-left (800, 0) and lands at about (600, 0).
            return RuntimePanelUtils.ScreenToPanel(element.panel, topLeft);
        }

		/// <summary>
		/// Returns the full panel width for the element's owning panel.
		/// Falls back to Screen.width when no panel is attached.
		/// </summary>
		public static float PanelWidth(VisualElement element)
		{
			if (element?.panel == null)
			{
            	return Screen.width;
            }
			// RuntimePanelUtils.ScreenToPanel maps screen→panel; calling
			// it with the bottom-right screen corner gives the panel's
			// width along X (and height along Y).
			Vector2 br = RuntimePanelUtils.ScreenToPanel(element.panel, new Vector2(Screen.width, Screen.height));
			// Only X is used here. PanelHeight repeats the same conversion and takes Y.
			return br.x;
        }

		/// <summary>
		/// Panel-space height, mirroring PanelWidth: it converts the same corner and takes Y, with
		/// Screen.height as the fallback when no panel is attached.
		/// </summary>
		public static float PanelHeight(VisualElement element)
		{
			if (element?.panel == null)
			{
            	return Screen.height;
            }
			// In the top-left-origin space that RuntimePanelUtils expects, (Screen.width,
			// Screen.height) is already the bottom-right corner, so no Y flip is done here, unlike
			// in ScreenToPanel.
			Vector2 br = RuntimePanelUtils.ScreenToPanel(element.panel, new Vector2(Screen.width, Screen.height));
			return br.y;
        }
    }
}
