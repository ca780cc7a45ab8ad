/*
 * Keeps a JSON index of imported ground textures next to their image files in a Textures folder
 * under persistent data. The index loads lazily on first use and is rewritten after every import,
 * rename or delete. Each of these changes then raises OnLibraryChanged so views can refresh.
 * Images are copied in under a fresh id, so entries never depend on the source file. Materials are
 * built on demand from the stored file and cached on the entry object for the rest of the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// Library of user-imported ground textures, persisted to
    /// Application.persistentDataPath/Textures/. Each entry stores a tiling
    /// PNG/JPG plus a friendly display name; the runtime keeps a shared
    /// Material instance per entry so the same area re-applies cheaply.
    /// </summary>
    public static class CustomMaterialLibrary
    {
        /// <summary>
        /// Null until EnsureLoaded runs; every public member that reads entries loads it first.
        /// </summary>
        private static IndexFile _index;
        private static string _dirCached;

        public static event Action OnLibraryChanged;

        /// <summary>
        /// The first access builds the path and creates the folder, so later file operations can
        /// assume the folder exists.
        /// </summary>
        private static string Dir
        {
            get
            {
                if (_dirCached == null)
                {
                    _dirCached = Path.Combine(Application.persistentDataPath, "Textures");
                    Directory.CreateDirectory(_dirCached);
                }
                return _dirCached;
            }
        }

        private static string IndexPath => Path.Combine(Dir, "index.json");

        /// <summary>
        /// A missing file, null JSON or a parse error all give an empty index. A later Save then
        /// writes that empty index over the unreadable file.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (_index != null) return;
            if (File.Exists(IndexPath))
            {
                try
                {
                    _index = JsonConvert.DeserializeObject<IndexFile>(File.ReadAllText(IndexPath))
                             ?? new IndexFile();
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[CustomMaterialLibrary] Failed to read index: {e.Message}");
                    _index = new IndexFile();
                }
            }
            else
            {
                _index = new IndexFile();
            }
        }

        /// <summary>
        /// Write failures are only logged and the in-memory index keeps the change, so memory and
        /// disk can differ until the next successful save.
        /// </summary>
        private static void Save()
        {
            if (_index == null) return;
            try
            {
                File.WriteAllText(IndexPath, JsonConvert.SerializeObject(_index, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogError($"[CustomMaterialLibrary] Failed to write index: {e.Message}");
            }
        }

        /// <summary>
        /// Hands out the live list, not a copy.
        /// </summary>
        public static IReadOnlyList<Entry> All
        {
            get { EnsureLoaded(); return _index.entries; }
        }

        public static Entry GetById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            EnsureLoaded();
            foreach (var e in _index.entries)
                if (e.Id == id) return e;
            return null;
        }

        /// <summary>
        /// Copy the given external file into the persistent library and
        /// register it. Returns the new entry, or null on failure.
        /// </summary>
        public static Entry Import(string srcPath, string displayName)
        {
            if (string.IsNullOrEmpty(srcPath) || !File.Exists(srcPath))
            {
                Debug.LogWarning($"[CustomMaterialLibrary] Source not found: {srcPath}");
                return null;
            }

            EnsureLoaded();

            // The extension check ignores case: "Grass.PNG" passes and is stored as "<id>.png".
            string ext = Path.GetExtension(srcPath).ToLowerInvariant();
            if (ext != ".png" && ext != ".jpg" && ext != ".jpeg")
            {
                Debug.LogWarning($"[CustomMaterialLibrary] Unsupported extension {ext}");
                return null;
            }

            // The 32-character hex id is also the file name, so importing the same source twice
            // produces two separate files.
            string id = Guid.NewGuid().ToString("N");
            string fileName = id + ext;
            string dest = Path.Combine(Dir, fileName);
            try
            {
                File.Copy(srcPath, dest, overwrite: true);
            }
            catch (Exception e)
            {
                Debug.LogError($"[CustomMaterialLibrary] Copy failed: {e.Message}");
                return null;
            }

            // A blank display name falls back to the source file name without its extension,
            // "Grass" in the example above.
            var entry = new Entry
            {
                Id = id,
                DisplayName = string.IsNullOrWhiteSpace(displayName)
                    ? Path.GetFileNameWithoutExtension(srcPath)
                    : displayName.Trim(),
                FileName = fileName,
            };
            _index.entries.Add(entry);
            Save();
            OnLibraryChanged?.Invoke();
            return entry;
        }

        /// <summary>
        /// Unknown ids are ignored. A failed file delete is only logged, and the entry is still
        /// removed from the index and its cached material destroyed.
        /// </summary>
        public static void Delete(string id)
        {
            EnsureLoaded();
            int idx = _index.entries.FindIndex(e => e.Id == id);
            if (idx < 0) return;

            var entry = _index.entries[idx];
            try
            {
                string path = Path.Combine(Dir, entry.FileName);
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[CustomMaterialLibrary] Delete file failed: {e.Message}");
            }
            if (entry.RuntimeMaterial != null)
            {
                if (entry.RuntimeMaterial.mainTexture != null)
                    UnityEngine.Object.Destroy(entry.RuntimeMaterial.mainTexture);
                UnityEngine.Object.Destroy(entry.RuntimeMaterial);
            }

            _index.entries.RemoveAt(idx);
            Save();
            OnLibraryChanged?.Invoke();
        }

        /// <summary>
        /// Blank names and unknown ids are ignored without an event; names are trimmed as on
        /// import.
        /// </summary>
        public static void Rename(string id, string newName)
        {
            if (string.IsNullOrWhiteSpace(newName)) return;
            EnsureLoaded();
            var entry = GetById(id);
            if (entry == null) return;
            entry.DisplayName = newName.Trim();
            Save();
            OnLibraryChanged?.Invoke();
        }

        /// <summary>
        /// Lazily build (and cache) a Material for an entry. Same material
        /// instance is reused across all areas referencing the entry.
        /// </summary>
        public static Material GetOrBuildMaterial(Entry entry)
        {
            if (entry == null) return null;
            // A cached material is returned without checking the file, so a file removed from disk
            // has no effect until the next session.
            if (entry.RuntimeMaterial != null) return entry.RuntimeMaterial;

            string path = Path.Combine(Dir, entry.FileName);
            if (!File.Exists(path))
            {
                Debug.LogWarning($"[CustomMaterialLibrary] Texture missing: {path}");
                return null;
            }

            byte[] bytes;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e)
            {
                Debug.LogError($"[CustomMaterialLibrary] Read failed: {e.Message}");
                return null;
            }

            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image's size.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true);
            if (!tex.LoadImage(bytes))
            {
                UnityEngine.Object.Destroy(tex);
                Debug.LogWarning($"[CustomMaterialLibrary] Decode failed: {path}");
                return null;
            }

            // Repeat wrapping lets UVs beyond 0 to 1 tile the image across large areas.
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "CustomGround_" + entry.Id;

            var shader = Shader.Find("Sprites/Default");
            var mat = new Material(shader) { name = "CustomGroundMat_" + entry.Id };
            mat.mainTexture = tex;

            entry.RuntimeMaterial = mat;
            return mat;
        }

        public class Entry
        {
            public string Id;
            public string DisplayName;
            public string FileName;
            /// <summary>
            /// Left out of the JSON, so it starts null after each restart and is rebuilt on first
            /// use.
            /// </summary>
            [JsonIgnore] public Material RuntimeMaterial;
        }

        private class IndexFile
        {
            /// <summary>
            /// Written into the index file with the entries; nothing here reads it back.
            /// </summary>
            public int version = 1;
            public List<Entry> entries = new List<Entry>();
        }
    }
}
