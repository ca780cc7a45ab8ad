/*
 * Holds the edit-mode flag and switches the UI and scene helpers between editing and viewing. Both
 * ToggleEditMode overloads set the flag and refresh the functional buttons. The old panel is shown
 * only when leaving edit mode in the orthographic camera. The first child object is enabled to
 * match the flag. Both overloads then clear the command history in NewCommandManager and raise
 * OnEditModeChanged with the new value.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LandaDex
{
    public class EditModeToggler : SingletonMonoBehaviour<EditModeToggler>
    {
        public bool isInEditMode;
        [Header("Event that's invoked after user toggles edit mode")]
        public UnityEvent<bool> OnEditModeChanged;

        void Start()
        {
            isInEditMode = false;
            DisableEditModeInputsChildObject();
            
        }

        public void ToggleEditMode()
        {
            isInEditMode = !isInEditMode;
            // Leaving edit mode in orthographic view also re-enables zone selection; every other
            // case, including entering edit mode, disables it.
            if(!isInEditMode && Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
            {
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                Singleton<CameraViewController>.instance.SetOldPanelActiveness(true);
                ZoneManager.instance.canZoneBeSelected = true;
            }
            else
            {
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                Singleton<CameraViewController>.instance.SetOldPanelActiveness(false);
                ZoneManager.instance.canZoneBeSelected = false;
            }
            
            DisableEditModeInputsChildObject();
            GizmoControllerManager.instance.DisableAllGizmos();
            ZoneKnotManager.instance.DeselectAllKnots();
            ZoneManager.instance.DeselectAllZones();
            // Clearing the history means no undo can reach commands recorded in the other mode.
            NewCommandManager.instance.ResetCommands();
            OnEditModeChanged.Invoke(isInEditMode);
            ObjectSelectionCommander.instance.HideOrShowAllOutlines(true);
        }
        /// <summary>
        /// Sets an explicit mode instead of flipping it. Unlike the parameterless version, it
        /// drives the photo mode button's interactability and deselects all objects, and it leaves
        /// gizmos, knots, zones and outlines untouched.
        /// </summary>
        public void ToggleEditMode(bool wantedMode)
        {
            isInEditMode = wantedMode;
            if (!isInEditMode && Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
            {
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                Singleton<CameraViewController>.instance.SetOldPanelActiveness(true);
                NewUIController.instance.photoModeButton.interactable = true;
            }
            else
            {
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                Singleton<CameraViewController>.instance.SetOldPanelActiveness(false);
                NewUIController.instance.photoModeButton.interactable = false;
            }
            Debug.LogError("Interactable: " + NewUIController.instance.photoModeButton.interactable.ToString());
            DisableEditModeInputsChildObject();
            ObjectSelectionCommander.instance.DeselectAllObjects();
            NewCommandManager.instance.ResetCommands();
            OnEditModeChanged.Invoke(isInEditMode);
        }

        public void DisableEditModeInputsChildObject()
        {
            // Requires at least one child; the first child is active exactly when edit mode is on.
            transform.GetChild(0).gameObject.SetActive(isInEditMode);
        }

    }
}
