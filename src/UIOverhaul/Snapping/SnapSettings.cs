/*
 * Holds the global snap and grid toggles in static fields, loaded once from PlayerPrefs on first
 * use, with both defaulting to on. Each setter ignores unchanged values. Otherwise it updates the
 * field, writes the int to PlayerPrefs and raises its change event. The grid setter also switches
 * the grid renderer's GameObject before raising its event.
 */
using System;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // Global toggles for the snap system. Persistent via PlayerPrefs so
    // the choice survives restarts. Snap is enabled by default.
    public static class SnapSettings
    {
        // PlayerPrefs stores ints; default 1 keeps snapping on.
        private const string KeySnap     = "snap.enabled";

        // Grid is independent — snapping can work without the visual
        // grid and vice versa.
        private const string KeyGrid     = "snap.gridVisible";

        /// <summary>
        /// These initializers run when the class is first used, so values saved in an earlier
        /// session apply from the first read.
        /// </summary>
        private static bool _snapEnabled =
            PlayerPrefs.GetInt(KeySnap, 1) != 0;

        private static bool _gridVisible =
            PlayerPrefs.GetInt(KeyGrid, 1) != 0;

        public static bool SnapEnabled  => _snapEnabled;
        public static bool GridVisible  => _gridVisible;

        /// <summary>
        /// The events fire only on a real change, never for a repeated set of the same value.
        /// </summary>
        public static event Action<bool> OnSnapEnabledChanged;
        public static event Action<bool> OnGridVisibleChanged;

        public static void SetSnapEnabled(bool value)
        {
            // Setting the current value neither writes prefs nor notifies listeners.
            if (_snapEnabled == value) return;
            _snapEnabled = value;
            PlayerPrefs.SetInt(KeySnap, value ? 1 : 0);
            OnSnapEnabledChanged?.Invoke(value);
        }

        public static void SetGridVisible(bool value)
        {
            if (_gridVisible == value) return;
            _gridVisible = value;
            PlayerPrefs.SetInt(KeyGrid, value ? 1 : 0);
            // The grid object is switched before the event fires, so listeners see the scene
            // already updated.
            ApplyGridVisibility();
            OnGridVisibleChanged?.Invoke(value);
        }

        // Apply the visibility flag to the InfiniteGridRenderer's host
        // GameObject. The renderer is looked up (including inactive
        // objects) rather than held as a reference.
        public static void ApplyGridVisibility()
        {
            InfiniteGridRenderer grid = UnityEngine.Object
                .FindAnyObjectByType<InfiniteGridRenderer>(
                    FindObjectsInactive.Include);
            // Nothing happens when no grid renderer exists, and SetActive is only called when the
            // active state differs.
            if (grid != null && grid.gameObject.activeSelf != _gridVisible)
                grid.gameObject.SetActive(_gridVisible);
        }
    }
}
