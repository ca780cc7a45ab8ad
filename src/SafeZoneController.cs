/*
 * Toggles whether safe zones are drawn by swapping the main camera's culling mask between two
 * layer masks, and does nothing while no models are loaded.
 */
using DATA.DataManager;
using UnityEngine;

public class SafeZoneController : SingletonMonoBehaviour<SafeZoneController>
{
    public Color notCollideColor;
    public Color collideColor;
    public bool showSafeZones = true;
    public LayerMask activeSafeZoneLayer;
    public LayerMask deActiveSafeZoneLayer;

    public void UpdateAllSafeZonesActiveness()
    {
        if (ProductManager.instance.loadedModels.Count <= 0)
            return;

        // The flag flips only after the guard passes; starting from true, the first call sets it
        // to false and applies deActiveSafeZoneLayer.
        showSafeZones = !showSafeZones;
        ChangeActivenessOfAllSafeZones(showSafeZones);
    }

    void ChangeActivenessOfAllSafeZones(bool status)
    {
        if (ProductManager.instance.loadedModels.Count <= 0)
            return;

        Camera camera = Camera.main;
        if (status)
            camera.cullingMask = activeSafeZoneLayer;
        else
            camera.cullingMask = deActiveSafeZoneLayer;
    }
}
