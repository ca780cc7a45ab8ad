/*
 * Coordinates a boolean operation between two selected zones. Zone selection calls SetContainer
 * and UnsetContainer, which fill the main slot and then the secondary slot and show or hide the
 * operator buttons. Those buttons set operationType through ChangeOperationType. When a second
 * zone arrives and the pair is ready, a SplineBooleanOperationCommand is queued and the state is
 * reset. RunClipperOperation writes the clipped result of the two zones' first splines to the
 * output container and stores the main zone's texture, group and name for zone creation.
 */
using Clipper2Lib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;



public class SplineBooleanManager : SingletonMonoBehaviour<SplineBooleanManager>
{
    /// <summary>
    /// The main zone is the Clipper subject and the secondary zone is the clip, so Difference cuts
    /// the secondary from the main.
    /// </summary>
    public Zone mainZone, secondaryZone;
    public SplineContainer output;
    /// <summary>
    /// Passed as steps, so each spline is sampled at resolution+1 points.
    /// </summary>
    public int resolution = 10;
    CreateZoneWithBooleanController _zoneWithBooleanController;
    /// <summary>
    /// NoClip means no operator is chosen, and PerformBoolOnTwoSplines returns an empty spline for
    /// it.
    /// </summary>
    public ClipType operationType = ClipType.NoClip;

    public bool readyForBoolean;

    public Toggle deleteOriginsToggle;
    [Tooltip("Minimum distance between consecutive knots. Smaller values create more detailed splines.")]
    [Header("Knot Filtering")]
    public float minKnotDistance = 1.5f;

    /// <summary>
    /// ContextMenu lists these in the component's inspector menu. Each needs both zones and Start
    /// to have run.
    /// </summary>
    [ContextMenu("Union")]
    public void Union()
    {
        RunClipperOperation(ClipType.Union);
    }

    [ContextMenu("Intersection")]
    public void Intersect()
    {
        RunClipperOperation(ClipType.Intersection);
    }

    [ContextMenu("Difference")]
    public void Difference()
    {
        RunClipperOperation(ClipType.Difference);
    }

    [ContextMenu("XOR")]
    public void Xor()
    {
        RunClipperOperation(ClipType.Xor);
    }

    [Header("UI Elements")]
    public List<BooleanOperatorTypeButton> operatorTypeButtons;

    private void Start()
    {
        _zoneWithBooleanController = output.GetComponent<CreateZoneWithBooleanController>();
    }
    [Header("Event Section")]
    public Action<BooleanOperatorTypeButton> onBooleanOperatorTypeButtonClicked;

    public void SplineBooleanOperationWithCommand()
    {
        // The zones, operation and toggle state are passed in now, so the Reset that follows does
        // not change what the command received.
        SplineBooleanOperationCommand command = new SplineBooleanOperationCommand(mainZone, secondaryZone, operationType, deleteOriginsToggle.isOn);
        NewCommandManager.instance.AddCommand(command);
    }



    public void SetActivenessOfOperatorButtons(bool activeness)
    {
        foreach (BooleanOperatorTypeButton button in operatorTypeButtons)
        {
            button.gameObject.SetActive(activeness);
            // Every button is deselected whether shown or hidden; this clears the highlight but
            // not operationType.
            button.Deselect();
        }

        deleteOriginsToggle.gameObject.SetActive(activeness);
    }

    public void RunClipperOperation(ClipType operation)
    {

        // Only the first spline is removed, so repeated runs replace the previous result instead
        // of stacking.
        if (output.Splines.Count > 0)
        {
            output.RemoveSplineAt(0);
        }

        var resultSpline = ClipperSplineUtils.PerformBoolOnTwoSplines(
            mainZone.zoneSplineContainer,
            0,
            secondaryZone.zoneSplineContainer,
            0,
            operation,
            steps: resolution,
            minKnotDistance: minKnotDistance
        );

        output.AddSpline(resultSpline);
        // Stored for CreateZoneWithBooleanAndReturn, so the new zone takes the main zone's
        // texture, group and name.
        _zoneWithBooleanController.createdZoneTextureIndex = mainZone.zoneMesh.currentTexture.GetTextureIndex();
        _zoneWithBooleanController.createdZoneButtonGroup = mainZone.zoneButtonGroup;
        _zoneWithBooleanController.createdZoneName = mainZone.zoneName;

        Debug.Log($"Boolean operation {operation} completed. Result has {resultSpline.Count} knots.");

    }
    public bool CheckIsReadyForBoolean()
    {
        // Ready only with one or two selected zones, both slots filled and an operation chosen.
        // Three selected zones always give false.
        if(ZoneManager.instance.selectedZones.Count > 2 || ZoneManager.instance.selectedZones.Count <= 0)
        {
            readyForBoolean = false;
        }
        else if(mainZone != null && secondaryZone != null && operationType != ClipType.NoClip)
        {
            readyForBoolean = true; 
        }
        else
        {
            readyForBoolean = false; 
        }

        return readyForBoolean; 
        
    }
    public void SetContainer(Zone assignedZone)
    {   
        // Buttons are shown while no more than one zone is counted as selected, and hidden
        // otherwise. Hiding also deselects them.
        if(ZoneManager.instance.selectedZones.Count > 1)
        {
            // More than one zone is selected.
            SetActivenessOfOperatorButtons(false);
        }
        else
        {
            SetActivenessOfOperatorButtons(true);
        }

        // The empty main slot is filled first. The secondary slot is filled only by a zone other
        // than main. When both slots are taken, nothing changes.
        if (mainZone == null && mainZone != assignedZone)
        {
            // If main zone is not assigned and the given zone is not the main zone, assign it.
            mainZone = assignedZone;
        }
        else if (secondaryZone == null && secondaryZone != assignedZone)
        {
            if (mainZone != assignedZone) 
            {
                // If main zone is assigned and given zone is not the main zone, it is the secondary zone.
                secondaryZone = assignedZone;

                // When ready, the command is queued at once and Reset clears both slots, so the
                // next zone starts a new pair.
                if (CheckIsReadyForBoolean())
                {
                    SplineBooleanOperationWithCommand();
                    Reset();
                }

            }

        }
        
    }
    /// <summary>
    /// Called after a command is queued and by CreateZoneWithBooleanAndReturn. It leaves
    /// ZoneManager's selection untouched.
    /// </summary>
    public void Reset()
    {
        // Clear the output spline
        if (output.Splines.Count > 0)
        {
            output.RemoveSplineAt(0);
        }

        // Reset zones
        mainZone = null;
        secondaryZone = null;

        // Clear the operation type
        operationType = ClipType.NoClip; 

        // Deactivate the buttons
        SetActivenessOfOperatorButtons(false);
    }

    public void UnsetContainer(Zone assignedZone)
    {
        // With none left the buttons hide, and with one left they show. With two or more, their
        // visibility is not changed here.
        if(ZoneManager.instance.selectedZones.Count <= 0)
        {
            // No zones are selected
            SetActivenessOfOperatorButtons(false);
        }
        else if(ZoneManager.instance.selectedZones.Count <= 1)
        {
            // There is one zone selected 
            SetActivenessOfOperatorButtons(true);
        }

        // Removing main keeps any secondary zone, so the next SetContainer call fills only the
        // main slot and runs no readiness check.
        if (mainZone == assignedZone)
        {
            // If main zone is assigned set it to null 
            mainZone = null;
        }
        else if(secondaryZone == assignedZone) 
        {
            // Else if the given zone is the secondary one, unassign it but leave the main one so that it can be changed.
            secondaryZone = null;
        }

       
    }

    /// <summary>
    /// Called by BooleanOperatorTypeButton.Select, with NoClip when the chosen button is clicked
    /// again.
    /// </summary>
    public void ChangeOperationType(ClipType clipType)
    {
        operationType = clipType;
    }


}
