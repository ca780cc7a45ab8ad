// Stand-in for Unity's UnityEngine.Resources: loads files from the Resources folder next to the program (or in the current directory) by path without extension.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // <root>/<path>.<ext>: images give Texture2D or Sprite; text files give TextAsset; .asset (the
    // serialized fields as JSON) gives a ScriptableObject of the asked type; .uss gives the asked
    // ScriptableObject type with the file's text in its serialized `text` field. Every asset is
    // named after its file. Prefabs are not available (null).
    public static class Resources
    {
        private static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };
        private static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md", ".fnt" };
        private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        private static IEnumerable<string> Roots()
        {
            string a = Path.Combine(AppContext.BaseDirectory, "Resources");
            string b = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            if (Directory.Exists(a))
            {
                yield return a;
            }
            if (Directory.Exists(b) && Path.GetFullPath(b) != Path.GetFullPath(a))
            {
                yield return b;
            }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || systemTypeInstance == null)
            {
                return null;
            }
            path = path.Replace('\\', '/').Trim('/');
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
                {
                    return cached;
                }
            }
            foreach (string root in Roots())
            {
                string dir = Path.GetDirectoryName(Path.Combine(root, path));
                string stem = Path.GetFileName(path);
                foreach (string file in FilesNamed(dir, stem))
                {
                    Object asset = LoadFile(file, systemTypeInstance);
                    if (asset != null)
                    {
                        lock (s_Cache)
                        {
                            s_Cache[(path, systemTypeInstance)] = asset;
                        }
                        return asset;
                    }
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            var result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        // Every asset of the type in the folder and its sub-folders, in path order.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            path = (path ?? "").Replace('\\', '/').Trim('/');
            foreach (string root in Roots())
            {
                string dir = FindDirectory(root, path);
                if (dir == null)
                {
                    continue;
                }
                var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                    string key = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    Object asset = Load(key, systemTypeInstance);
                    if (asset != null && !result.Contains(asset))
                    {
                        result.Add(asset);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Frees nothing and returns an operation that is already done; Unity unloads unused assets
        /// in the background and the returned operation completes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only drops the asset from the load cache, so the object itself is left as it is and
            // the next Load of its path reads the file again into a new object; Unity unloads the
            // asset from memory.
            lock (s_Cache)
            {
                foreach (var kv in new List<KeyValuePair<(string, Type), Object>>(s_Cache))
                {
                    if (ReferenceEquals(kv.Value, assetToUnload))
                    {
                        s_Cache.Remove(kv.Key);
                    }
                }
            }
        }

        // Files <dir>/<stem>.<any extension>, matching names case-insensitively when no exact match exists.
        private static IEnumerable<string> FilesNamed(string dir, string stem)
        {
            string folder = Directory.Exists(dir) ? dir : FindDirectory(Path.GetDirectoryName(dir) ?? "", Path.GetFileName(dir));
            if (folder == null)
            {
                yield break;
            }
            var exact = new List<string>();
            var loose = new List<string>();
            foreach (string file in Directory.GetFiles(folder))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (name == stem)
                {
                    exact.Add(file);
                }
                else if (string.Equals(name, stem, StringComparison.OrdinalIgnoreCase))
                {
                    loose.Add(file);
                }
            }
            exact.Sort(StringComparer.Ordinal);
            loose.Sort(StringComparer.Ordinal);
            foreach (string file in exact)
            {
                yield return file;
            }
            foreach (string file in loose)
            {
                yield return file;
            }
        }

        private static string FindDirectory(string root, string relative)
        {
            if (!Directory.Exists(root))
            {
                return null;
            }
            string current = root;
            foreach (string part in relative.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(current, part);
                if (!Directory.Exists(next))
                {
                    next = null;
                    foreach (string d in Directory.GetDirectories(current))
                    {
                        if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                        {
                            next = d;
                            break;
                        }
                    }
                    if (next == null)
                    {
                        return null;
                    }
                }
                current = next;
            }
            return current;
        }

        private static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset = null;
            try
            {
                if (Array.IndexOf(s_ImageExt, ext) >= 0)
                {
                    asset = LoadImage(file, name, type);
                }
                else if (Array.IndexOf(s_TextExt, ext) >= 0)
                {
                    if (type.IsAssignableFrom(typeof(TextAsset)))
                    {
                        asset = new TextAsset(File.ReadAllBytes(file), name);
                    }
                }
                else if (ext == ".asset")
                {
                    if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject))
                    {
                        asset = ScriptableObject.CreateFromJson(type, File.ReadAllText(file));
                    }
                }
                else if (ext == ".uss")
                {
                    if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject))
                    {
                        // The style text goes to the type's serialized `text` field, if it has one.
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { text = File.ReadAllText(file) });
                        asset = ScriptableObject.CreateFromJson(type, json);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"Resources: could not read {file}: {e.Message}");
                return null;
            }
            if (asset != null)
            {
                asset.name = name;
            }
            return asset;
        }

        private static Object LoadImage(string file, string name, Type type)
        {
            bool wantsSprite = type == typeof(Sprite);
            if (!wantsSprite && !type.IsAssignableFrom(typeof(Texture2D)))
            {
                return null;
            }
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = name };
            if (!tex.LoadImage(File.ReadAllBytes(file)))
            {
                Debug.LogError($"Resources: could not decode image {file}");
                return null;
            }
            if (!wantsSprite)
            {
                return tex;
            }
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
