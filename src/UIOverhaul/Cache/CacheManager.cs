using System.IO;
using UIOverhaul.Decoratives;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Cache
{
    /// <summary>
    /// "Clear cache" action: empties every cached model, safezone and
    /// thumbnail file and drops the in-memory model and decorative thumbnail
    /// caches, keeping only the model templates still placed in the scene.
    /// </summary>
    public static class CacheManager
    {
        /// <summary>Clears every cache folder and in-memory cache.</summary>
        public static void ClearAll()
        {
            DeleteSubfolderContents("Models");
            DeleteSubfolderContents("Safezones");
            DeleteSubfolderContents("DecorativeThumbs");
            DeleteRootFiles("*.tlc");

            ModelFileCache.Instance.Clear();
            SafezoneFileCache.Instance.Clear();
            DecorativeThumbnailRenderer.Instance.ClearAllCaches();

            var placedCodes = new System.Collections.Generic.HashSet<string>();
            foreach (var obj in SceneObjectRegistry.All)
                if (!string.IsNullOrEmpty(obj.ProductCode)) placedCodes.Add(obj.ProductCode);
            ModelLoader.Instance.ClearUnusedTemplates(placedCodes);
        }

        private static void DeleteSubfolderContents(string relative)
        {
            string dir = Path.Combine(Application.persistentDataPath, relative);
            if (!Directory.Exists(dir)) return;
            string[] files;
            try { files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories); }
            catch { return; }
            foreach (var f in files)
            {
                try { File.Delete(f); } catch { }
            }
        }

        private static void DeleteRootFiles(string pattern)
        {
            string dir = Application.persistentDataPath;
            string[] files;
            try { files = Directory.GetFiles(dir, pattern); }
            catch { return; }
            foreach (var f in files)
            {
                try { File.Delete(f); } catch { }
            }
        }
    }
}
