/*
 * Holds the scene's gizmo controllers and applies one setting to all of them at once: turning them
 * off, scaling them, or choosing a snap step from paired movement and rotation tables. The chosen
 * snap step is then mirrored in two UI dropdowns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GizmoControllerManager : SingletonMonoBehaviour<GizmoControllerManager>
{
    #region Variables
    public List<IGizmoController> gizmoControllers = new List<IGizmoController>();
    public List<float> movementSnapValues = new List<float>();
    public List<float> rotationSnapValues = new List<float>(); 

    #endregion

    #region Public Methods
    
    public void DisableAllGizmos()
    {
        if(gizmoControllers.Count <= 0)
            return;
        
        foreach (var gizmoController in gizmoControllers)
        {
            gizmoController.SetActivenessOfGizmos(false);
        }
    }

    public void SetGizmoScale(float gizmoScale)
    {
        if(gizmoControllers.Count <= 0)
        {
            // The list is filled the first time a scale is set while it is empty, and inactive
            // objects are included; the other methods simply return on an empty list.
            gizmoControllers = FindObjectsOfType<MonoBehaviour>(true).OfType<IGizmoController>().ToList();
        }
        
        foreach (var gizmoController in gizmoControllers)
        {
            gizmoController.ChangeScale(gizmoScale);
        }
    }

    public void SetSnapForAllGizmos(int snapValue)
    {
        if(gizmoControllers.Count <= 0)
            return;
        
        // snapValue indexes both tables, so each table needs at least snapValue + 1 entries; for
        // example, 2 picks the third movement value and the third rotation value.
        var movementSnap = movementSnapValues[snapValue];
        var rotationSnap = rotationSnapValues[snapValue];
        
        foreach (var gizmoController in gizmoControllers)
        {
            gizmoController.ChangeMovementSnap(movementSnap, rotationSnap);
        }
        
        // SetValueWithoutNotify updates both dropdowns without firing their change callbacks.
        SingletonMonoBehaviour<NewUIController>.instance.snapDropdown.SetValueWithoutNotify(snapValue);
        SingletonMonoBehaviour<NewUIController>.instance.snapDropdownHeader.SetValueWithoutNotify(snapValue);
    }
    
    #endregion
}
