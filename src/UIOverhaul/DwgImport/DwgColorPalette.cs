/*
 * A pure, stateless colour function: DwgDrawingRenderer passes each stored original vertex colour
 * through Remap whenever the theme is applied. Only RGB brightness is changed, the hue direction
 * is kept, and alpha is passed through untouched.
 */
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Theme-aware color remapping for DWG colors.
    /// On dark themes, colors below the target luminance are lifted toward white
    /// so they are visible against a dark background; very light colors are preserved.
    /// On light themes, colors above the target luminance are darkened toward black
    /// for contrast against a light background; very dark colors are preserved.
    /// </summary>
    public static class DwgColorPalette
    {
        // Target luminance on each theme.
        private const float DarkThemeTargetLuma = 0.90f;
        /// <summary>
        /// Both targets are on the Rec.601 luma scale of 0 to 1.
        /// </summary>
        private const float LightThemeTargetLuma = 0.10f;

        /// <summary>
        /// Returns a remapped Color32 for the current background theme.
        /// </summary>
        /// <param name="c">The original color (usually straight from a DWG ACI/TrueColor).</param>
        /// <param name="darkTheme">True for the dark UI theme; false for light UI theme.</param>
        public static Color32 Remap(Color32 c, bool darkTheme)
        {
            // Compute luminance (Rec.601 perceptual luminance).
            float r = c.r / 255f;
            float g = c.g / 255f;
            float b = c.b / 255f;
            float luma = 0.299f * r + 0.587f * g + 0.114f * b;

            if (darkTheme)
            {
                // On dark background, dark colors must become visible (white/near-white).
                // Colors already at or above the target pass through.
                if (luma < DarkThemeTargetLuma && luma < 1f)
                {
                    // Lerp toward pure white, preserving the hue.
                    // factor is chosen so the resulting luma equals the target.
                    float factor = (DarkThemeTargetLuma - luma) / (1f - luma);
                    // Blending every channel toward 1 by the same factor raises luma to luma +
                    // factor × (1 − luma), so this factor lands exactly on 0.9. Example: pure red
                    // has luma 0.299 and factor ≈ 0.857; r stays 1, g and b become ≈ 0.857, and
                    // the new luma is ≈ 0.9.
                    r = Mathf.Lerp(r, 1f, factor);
                    g = Mathf.Lerp(g, 1f, factor);
                    b = Mathf.Lerp(b, 1f, factor);
                }
            }
            else
            {
                // On light background, white/very-light colors would vanish.
                // Darken toward black while keeping hue.
                if (luma > LightThemeTargetLuma && luma > 0f)
                {
                    // Scale RGB down so luma hits the target (multiplicative dim).
                    float scale = LightThemeTargetLuma / luma;
                    // Multiplying all channels by the same scale multiplies luma by it, so the
                    // result lands on 0.1. Example: white (luma 1) gets scale 0.1 and becomes a
                    // dark grey with every channel at 0.1.
                    r = r * scale;
                    g = g * scale;
                    b = b * scale;
                }
            }

            // Clamping keeps float rounding from wrapping a channel when it is cast to byte.
            return new Color32(
                (byte)Mathf.Clamp(Mathf.RoundToInt(r * 255f), 0, 255),
                (byte)Mathf.Clamp(Mathf.RoundToInt(g * 255f), 0, 255),
                (byte)Mathf.Clamp(Mathf.RoundToInt(b * 255f), 0, 255),
                c.a
            );
        }
    }
}
