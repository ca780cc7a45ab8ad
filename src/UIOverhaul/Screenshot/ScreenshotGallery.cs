/*
 * Stores PNG captures on disk and lists them back. Each source type has its own folder under the
 * app's persistent data path, and each saved image gets a small companion thumbnail beside it.
 * Save writes the full image and then its thumbnail, and Delete removes both. Both raise
 * OnGalleryChanged only when they succeed, so listeners can rebuild their views. List keeps no
 * cache: it rescans both folders on every call and returns entries newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UIOverhaul.Screenshot
{
    /// <summary>
    /// Disk + in-memory index for the local gallery.
    ///  - Disk is truth: files created outside the app appear on next List.
    /// Stays static so overlays can subscribe and query without a bootstrap step.
    /// </summary>
    public static class ScreenshotGallery
    {
        /// <summary>
        /// 256 by 144 is a 16:9 box. Blit stretches the source to fill it, so other aspect ratios
        /// come out distorted.
        /// </summary>
        private const int ThumbWidth = 256;
        private const int ThumbHeight = 144;
        /// <summary>
        /// A thumbnail's name is its image's name plus this suffix, so Collect uses it to tell the
        /// two apart.
        /// </summary>
        private const string ThumbSuffix = "_thumb";

        public static string ScreenshotsFolder =>
            Path.Combine(Application.persistentDataPath, "Screenshots");

        public static string AIRendersFolder =>
            Path.Combine(Application.persistentDataPath, "AIRenders");

        public static string FolderFor(GallerySource source) =>
            source == GallerySource.AIRender ? AIRendersFolder : ScreenshotsFolder;

        private static string PrefixFor(GallerySource source) =>
            source == GallerySource.AIRender ? "AIRender" : "Screenshot";

        public static event Action OnGalleryChanged;

        public static string Save(byte[] pngBytes, GallerySource source)
        {
            // Returns null for null or empty input, the same result as a failed write, so callers
            // only need to check for null.
            if (pngBytes == null || pngBytes.Length == 0) return null;

            string dir = FolderFor(source);
            Directory.CreateDirectory(dir);

            // The stamp uses local time and has one-second resolution. Two saves in the same
            // second would share a name, which the loop below resolves.
            string stamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            string fileName = $"{PrefixFor(source)}_{stamp}.png";
            string fullPath = Path.Combine(dir, fileName);
            // If Screenshot_<stamp>.png exists, this tries Screenshot_<stamp>_1.png, then _2, and
            // so on until it finds a free name.
            for (int n = 1; File.Exists(fullPath); n++)
                fullPath = Path.Combine(dir, $"{PrefixFor(source)}_{stamp}_{n}.png");
            // The thumbnail path is derived from the final, de-duplicated path, so the image and
            // its thumbnail keep matching names.
            string thumbPath = ThumbPathFor(fullPath);

            try
            {
                File.WriteAllBytes(fullPath, pngBytes);
                // If the thumbnail step throws after the main write, the full image stays on disk,
                // but the method still returns null and raises no event.
                WriteThumbnail(pngBytes, thumbPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScreenshotGallery] Save failed: {e.Message}");
                return null;
            }

            OnGalleryChanged?.Invoke();
            return fullPath;
        }

        public static List<GalleryItem> List(GallerySource? filter = null)
        {
            var items = new List<GalleryItem>();
            if (filter == null || filter == GallerySource.Screenshot)
                Collect(ScreenshotsFolder, GallerySource.Screenshot, items);
            if (filter == null || filter == GallerySource.AIRender)
                Collect(AIRendersFolder, GallerySource.AIRender, items);

            // The comparison runs b against a, which sorts by creation time descending: newest
            // first.
            items.Sort((a, b) => b.CreatedUtc.CompareTo(a.CreatedUtc));
            return items;
        }

        public static bool Delete(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath)) return false;

            try
            {
                // A missing file is not an error. The method still returns true and raises the
                // event.
                if (File.Exists(fullPath)) File.Delete(fullPath);

                string thumb = ThumbPathFor(fullPath);
                if (File.Exists(thumb)) File.Delete(thumb);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScreenshotGallery] Delete failed: {e.Message}");
                return false;
            }

            OnGalleryChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Caller owns the texture and should Object.Destroy it when the
        /// preview/thumb is no longer needed.
        /// </summary>
        public static Texture2D LoadTexture(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;

            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                // The 2x2 size is only a starting size. LoadImage resizes the texture to the
                // decoded image.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                tex.LoadImage(bytes);
                return tex;
            }
            catch (Exception e)
            {
                Debug.LogError($"[ScreenshotGallery] LoadTexture failed: {e.Message}");
                return null;
            }
        }

        static void Collect(string folder, GallerySource source, List<GalleryItem> items)
        {
            // A folder that has never been saved into does not exist yet, so it contributes no
            // items.
            if (!Directory.Exists(folder)) return;

            foreach (string file in Directory.GetFiles(folder, "*.png"))
            {
                // Never index the disk companions as gallery entries.
                if (Path.GetFileNameWithoutExtension(file)
                    .EndsWith(ThumbSuffix, StringComparison.OrdinalIgnoreCase)) continue;

                items.Add(new GalleryItem
                {
                    FullPath = file,
                    ThumbPath = ThumbPathFor(file),
                    CreatedUtc = File.GetCreationTimeUtc(file),
                    Source = source,
                });
            }
        }

        static string ThumbPathFor(string fullPath)
        {
            string dir = Path.GetDirectoryName(fullPath);
            string name = Path.GetFileNameWithoutExtension(fullPath);
            return Path.Combine(dir, name + ThumbSuffix + ".png");
        }

        /// <summary>
        /// Blit through a temporary RT then readback.
        /// </summary>
        static void WriteThumbnail(byte[] sourcePng, string outPath)
        {
            var src = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            try
            {
                // If the bytes don't decode, the method returns without writing a thumbnail, and
                // Save still counts as a success.
                if (!src.LoadImage(sourcePng)) return;

                var rt = RenderTexture.GetTemporary(ThumbWidth, ThumbHeight, 0, RenderTextureFormat.ARGB32);
                var prev = RenderTexture.active;

                Graphics.Blit(src, rt);
                // ReadPixels reads from the active render texture, so the blit target must be made
                // active first. The previous target is restored afterwards.
                RenderTexture.active = rt;
                var thumb = new Texture2D(ThumbWidth, ThumbHeight, TextureFormat.RGBA32, false);
                thumb.ReadPixels(new Rect(0, 0, ThumbWidth, ThumbHeight), 0, 0);
                thumb.Apply();

                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(rt);

                File.WriteAllBytes(outPath, thumb.EncodeToPNG());
                UnityEngine.Object.DestroyImmediate(thumb);
            }
            finally
            {
                // The finally block frees the decoded source even when an exception propagates up
                // to Save's catch.
                UnityEngine.Object.DestroyImmediate(src);
            }
        }
    }
}
