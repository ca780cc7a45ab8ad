/*
 * Supplies PdfSharp with font data from Resources. EnsureRegistered installs one resolver
 * globally, and ResolveTypeface maps every request to a bold or regular face key. GetFont returns
 * the matching bytes, loading each file on first use.
 */
using PdfSharp.Fonts;
using UnityEngine;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Provides Roboto-Regular and Roboto-Bold font bytes to PdfSharp at runtime.
    /// Loads the font bytes from Resources/Fonts/ as TextAssets.
    /// </summary>
    public class PdfFontResolver : IFontResolver
    {
        private static byte[] _regularBytes;
        private static byte[] _boldBytes;
        private static bool _registered;

        /// <summary>
        /// Ensures the resolver is registered with PdfSharp.
        /// Safe to call multiple times.
        /// </summary>
        public static void EnsureRegistered()
        {
            // The static flag makes repeated calls install the resolver only once.
            if (_registered) return;
            _registered = true;

            GlobalFontSettings.FontResolver = new PdfFontResolver();
        }

        /// <summary>
        /// Face-name constants used by PdfSharp font lookup.
        /// These match the keys returned by <see cref="ResolveTypeface"/>.
        /// </summary>
        public const string FaceRegular = "roboto#regular";
        public const string FaceBold = "roboto#bold";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Family name and italic are ignored: every family resolves to one of these two faces,
            // and italic requests get the regular face.
            var faceName = isBold ? FaceBold : FaceRegular;
            return new FontResolverInfo(faceName);
        }

        public byte[] GetFont(string faceName)
        {
            // Bytes are cached after the first load. A missing resource returns null, which is not
            // cached, so the next call tries to load it again.
            if (faceName == FaceBold)
                return _boldBytes ?? (_boldBytes = LoadBytes("Fonts/Roboto-Bold"));

            return _regularBytes ?? (_regularBytes = LoadBytes("Fonts/Roboto-Regular"));
        }

        private static byte[] LoadBytes(string resourcePath)
        {
            var textAsset = Resources.Load<TextAsset>(resourcePath);
            if (textAsset == null)
            {
                Debug.LogError($"[PdfFontResolver] Missing font resource: {resourcePath}.bytes");
                return null;
            }

            return textAsset.bytes;
        }
    }
}
