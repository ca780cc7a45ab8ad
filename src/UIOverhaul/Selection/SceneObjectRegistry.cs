/*
 * Keeps a static, duplicate-free set of live scene objects plus one shared, persisted visibility
 * flag for all of them. SetAllVisible pushes the flag to every registered object, and Register
 * applies it to newcomers, so objects stay in step whichever comes first. OnChanged fires only
 * when membership actually changes, and OnVisibilityChanged only when the flag changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Selection
{
    /// <summary>
    /// Central list of live scene objects — the backing data for the products panel.
    /// </summary>
    public static class SceneObjectRegistry
    {
        public static IReadOnlyCollection<SceneObject> All => _all;

        public static event Action OnChanged;

        private static readonly HashSet<SceneObject> _all = new HashSet<SceneObject>();

        // ------------------------------------------------------------------
        // All-products visibility
        // ------------------------------------------------------------------

        private const string VisibilityPrefKey = "Products.Visible";

        /// <summary>
        /// Read from PlayerPrefs when the class is first initialised. A missing key means visible.
        /// </summary>
        private static bool _productsVisible = PlayerPrefs.GetInt(VisibilityPrefKey, 1) != 0;

        /// <summary>Whether the scene's products are currently shown. Persists across sessions.</summary>
        public static bool AreProductsVisible => _productsVisible;

        /// <summary>Fired when the products' visibility changes.</summary>
        public static event Action<bool> OnVisibilityChanged;

        public static void SetAllVisible(bool visible)
        {
            // An unchanged value returns before any object is touched, saved or notified.
            if (_productsVisible == visible) return;
            _productsVisible = visible;
            PlayerPrefs.SetInt(VisibilityPrefKey, visible ? 1 : 0);
            // Only currently registered objects are updated; later arrivals are handled in
            // Register.
            foreach (var obj in _all)
                if (obj != null) obj.SetVisible(visible);
            OnVisibilityChanged?.Invoke(visible);
        }

        public static void Register(SceneObject obj)
        {
            if (obj == null) return;
            // HashSet.Add returns false for an object already registered, so re-registering
            // neither re-hides it nor raises OnChanged.
            if (_all.Add(obj))
            {
                // Newly registered objects (e.g. loaded from a saved scene)
                // inherit the persisted visibility state instead of defaulting to visible.
                if (!_productsVisible)
                    obj.SetVisible(false);
                OnChanged?.Invoke();
            }
        }

        public static void Unregister(SceneObject obj)
        {
            if (obj == null) return;
            // Removing an unregistered object is a silent no-op with no event.
            if (_all.Remove(obj))
                OnChanged?.Invoke();
        }
    }
}
