/*
 * Moves a selected spline tangent handle with one runtime position handle. During a drag, the
 * handle's movement is fed to the tangent frame by frame. When the drag ends, one undoable command
 * is recorded if anything moved. Listeners are attached while the component is enabled and removed
 * when it is disabled.
 */
using NewRuntimeHandle;
using UnityEngine;
using UnityEngine.Serialization;

public class ZoneKnotTangentGizmoController : SingletonMonoBehaviour<ZoneKnotTangentGizmoController>, IGizmoController
{
    [FormerlySerializedAs("newRuntimePositionHandle")] [Header("Gizmo Properties")]
    public RuntimeTransformHandle runtimePositionHandle;

    public Vector3 startPosition { get; set; }

    public Transform movementParent;
    public ZoneTangentKnot selectedZoneTangentKnot;
    private Vector3 commandStartPosition;
    private UnityEngine.Splines.BezierKnot selectedBezierKnot;

    /// <summary>
    /// Set by any hold step that moves the tangent; release records a command only while it is set,
    /// then clears it.
    /// </summary>
    private bool changed;
    private Vector3 lastGizmoWorldPosition;

    private void OnEnable()
    {
        SubscribeFunctionsToHandleEvents();
    }

    private void OnDisable()
    {
        UnsubscribeFunctionsFromHandleEvents();
    }

    public void ChangeScale(float gizmoScale)
    {
        runtimePositionHandle.gameObject.transform.localScale =
            Vector3.one * gizmoScale;
    }

    public void OnGizmoPressed()
    {
        // startPosition advances every hold frame; commandStartPosition stays at the drag's
        // starting point until release.
        startPosition = movementParent.position;
        commandStartPosition = startPosition;
        selectedBezierKnot =
            selectedZoneTangentKnot.assignedZoneKnot.assignedZone.zoneSplineContainer.Spline[
                selectedZoneTangentKnot.assignedZoneKnot.knotID];
    }

    public void OnGizmoReleased()
    {
        if (changed)
        {
            // Start minus end gives the reverse of the total drag. Example: a drag from (0,0,0) to
            // (3,0,0) gives (-3,0,0).
            var worldMovementDelta = commandStartPosition - movementParent.position;
            NewCommandManager.instance.AddCommand(new ZoneTangentMovementNewICommand(worldMovementDelta,
                selectedZoneTangentKnot));
            changed = false;
        }
    }

    public void OnGizmoHold()
    {
        // Movements of 0.001 units or less are ignored, and startPosition is left as it was, so
        // they are not marked as changes.
        if (Vector3.Distance(movementParent.position, startPosition) > 0.001f)
        {
            // Only the movement since the last applied step goes to the tangent, and then the
            // start point moves up.
            var worldMovementDelta = movementParent.position - startPosition;
            startPosition = movementParent.position;
            selectedZoneTangentKnot.MoveTangentKnot(worldMovementDelta);
            changed = true;
        }
    }

    public void SetActivenessOfGizmos(bool newValue)
    {
        runtimePositionHandle.gameObject.SetActive(newValue);
    }

    public void OnTangentSelected()
    {
        // Other gizmos are turned off before this one is shown, and it is moved to the tangent
        // when one is set.
        GizmoControllerManager.instance.DisableAllGizmos();
        SetActivenessOfGizmos(true);

        if (selectedZoneTangentKnot != null) movementParent.position = selectedZoneTangentKnot.transform.position;
    }

    public void OnTangentDeselected()
    {
        SetActivenessOfGizmos(false);
    }

    private void SubscribeFunctionsToHandleEvents()
    {
        runtimePositionHandle.startedDraggingHandle.AddListener(OnGizmoPressed);
        runtimePositionHandle.isDraggingHandle.AddListener(OnGizmoHold);
        runtimePositionHandle.endedDraggingHandle.AddListener(OnGizmoReleased);
    }

    private void UnsubscribeFunctionsFromHandleEvents()
    {
        runtimePositionHandle.startedDraggingHandle.RemoveListener(OnGizmoPressed);
        runtimePositionHandle.isDraggingHandle.RemoveListener(OnGizmoHold);
        runtimePositionHandle.endedDraggingHandle.RemoveListener(OnGizmoReleased);
    }

    public void ChangeMovementSnap(float snapValue, float rotationSnapValue = 0)
    {
        // The y component is zero, so tangent dragging snaps only along x and z; the rotation step
        // is ignored.
        runtimePositionHandle.positionSnap = new Vector3(snapValue, 0, snapValue);
    }
}
