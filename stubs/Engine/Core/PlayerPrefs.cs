// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in memory, written as JSON to persistentDataPath/PlayerPrefs.json by Save (and on quit).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public partial class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Store s_store;
        static string s_loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Loaded on first use (and again after Player.Reset, or when STANDIN_DATA changes).
        static Store Data
        {
            get
            {
                string path = FilePath;
                if (s_store == null || s_loadedFrom != path)
                {
                    s_store = null;
                    try
                    {
                        if (File.Exists(path))
                        {
                            s_store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                    }
                    s_store ??= new Store();
                    s_store.ints ??= new Dictionary<string, int>();
                    s_store.floats ??= new Dictionary<string, float>();
                    s_store.strings ??= new Dictionary<string, string>();
                    s_loadedFrom = path;
                }
                return s_store;
            }
        }

        static void Remove(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_lock)
            {
                Store s = Data;
                Remove(s, key);
                s.ints[key] = value;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_lock)
            {
                Store s = Data;
                Remove(s, key);
                s.floats[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_lock)
            {
                Store s = Data;
                Remove(s, key);
                s.strings[key] = value ?? "";
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_lock)
            {
                return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_lock)
            {
                return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
            }
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            lock (s_lock)
            {
                return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_lock)
            {
                Store s = Data;
                return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_lock)
            {
                Remove(Data, key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_lock)
            {
                Store s = Data;
                s.ints.Clear();
                s.floats.Clear();
                s.strings.Clear();
            }
        }

        public static void Save()
        {
            lock (s_lock)
            {
                if (s_store == null)
                {
                    return;
                }
                try
                {
                    File.WriteAllText(s_loadedFrom ?? FilePath, JsonConvert.SerializeObject(s_store, Formatting.Indented));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
                }
            }
        }

        // Player.Reset: forget what is in memory (the file stays; it is read again on next use).
        internal static void Reset()
        {
            lock (s_lock)
            {
                s_store = null;
                s_loadedFrom = null;
            }
        }
    }
}
