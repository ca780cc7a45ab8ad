/*
 * Shows or hides the scene's origin marker according to the ShowOriginMarker setting. The marker
 * is found once by GameObject name. After that, two events keep it current: setting changes
 * re-apply visibility, and when the registry has objects, the setting is switched off.
 */
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Settings
{
    public static class OriginMarkerController
    {
        private const string MarkerName = "Sphere";
        private static GameObject _marker;
        private static bool _initialized;

        public static void Init()
        {
            // Init is one-shot: the flag is set before the lookup, so if the marker is missing
            // now, later calls will not retry.
            if (_initialized) return;
            _initialized = true;

            _marker = GameObject.Find(MarkerName);
            if (_marker == null) return;

            ApplyVisibility();
            // The handlers are attached only when the marker was found.
            SettingsService.Instance.OnShowOriginMarkerChanged += OnSettingChanged;
            SceneObjectRegistry.OnChanged += OnRegistryChanged;
        }

        private static void OnSettingChanged(bool _) => ApplyVisibility();

        private static void OnRegistryChanged()
        {
            // The setting is turned off only while it is on, so registry changes with objects
            // present do not set it again.
            if (SceneObjectRegistry.All.Count > 0 && SettingsService.Instance.ShowOriginMarker)
                SettingsService.Instance.SetShowOriginMarker(false);
        }

        private static void ApplyVisibility()
        {
            // This guard returns early if the marker object has been destroyed since Init.
            if (_marker == null) return;
            _marker.SetActive(SettingsService.Instance.ShowOriginMarker);
        }
    }
}
