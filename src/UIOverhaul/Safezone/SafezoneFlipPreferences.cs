/*
 * Remembers, per raw product code, whether the user flipped that product's safezone, in one JSON
 * file under the persistent data path. The file is read lazily once on the first Get or Set and
 * rewritten in full after every Set. Only true values are stored, so a missing code means not
 * flipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    public static class SafezoneFlipPreferences
    {
        private static readonly string FilePath = Path.Combine(
            Application.persistentDataPath, "SafezoneFlipPrefs.json");

        private static Dictionary<string, bool> _prefs;
        private static bool _loaded;

        private static void EnsureLoaded()
        {
            if (_loaded) return;
            // The flag is set before reading, so a missing or corrupt file is not retried. Either
            // case yields an empty map, and the next Save overwrites the file.
            _loaded = true;

            if (File.Exists(FilePath))
            {
                try
                {
                    _prefs = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(FilePath))
                             ?? new Dictionary<string, bool>();
                }
                catch
                {
                    _prefs = new Dictionary<string, bool>();
                }
            }
            else
            {
                _prefs = new Dictionary<string, bool>();
            }
        }

        public static bool Get(string productCode)
        {
            if (string.IsNullOrEmpty(productCode)) return false;
            EnsureLoaded();
            // An unknown code reads as false, the same as an explicit false.
            return _prefs.TryGetValue(productCode, out bool v) && v;
        }

        public static void Set(string productCode, bool flipped)
        {
            if (string.IsNullOrEmpty(productCode)) return;
            EnsureLoaded();
            // Clearing a flag removes the key instead of storing false, which keeps the file
            // limited to flipped products.
            if (flipped) _prefs[productCode] = true;
            else _prefs.Remove(productCode);
            Save();
        }

        private static void Save()
        {
            try
            {
                string json = JsonConvert.SerializeObject(_prefs, Formatting.Indented);
                File.WriteAllText(FilePath, json);
            }
            catch (Exception ex)
            {
                // A failed write only logs a warning. The in-memory value stays changed, so later
                // reads in this session still see it.
                Debug.LogWarning($"[SafezoneFlipPreferences] Failed to save: {ex.Message}");
            }
        }
    }
}
