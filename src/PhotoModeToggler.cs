/*
 * Switches photo mode on or off and updates the UI, camera panels and zone selection to match.
 * Leaving photo mode in orthographic view restores panels and zone selection. Entering photo mode,
 * or leaving it in any other camera type, hides panels and blocks zone selection. In that branch
 * it also clears gizmos, knot selections and zone selections.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PhotoModeToggler : SingletonMonoBehaviour<PhotoModeToggler>
{
    public bool isInPhotoMode;
    public GameObject screenshotPanel;
    
    public void TogglePhotoMode()
    {
        isInPhotoMode = !isInPhotoMode;
        
        // Gizmos are disabled on every toggle before either branch runs.
        SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();

        if (!isInPhotoMode && Singleton<CameraViewController>.instance.currentType==CameraMovementType.Orthographic)
        {
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
            Singleton<CameraViewController>.instance.SetOldPanelActiveness(true);
            SingletonMonoBehaviour<ZoneManager>.instance.canZoneBeSelected = true;
        }
        else
        {
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
            Singleton<CameraViewController>.instance.SetOldPanelActiveness(false);

            SingletonMonoBehaviour<ZoneManager>.instance.canZoneBeSelected = false;
            SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();
            SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectAllKnots();
            SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
        }
    }
    
}
