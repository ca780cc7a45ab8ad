/*
 * Lets the user move or rotate every selected zone at once with two runtime transform handles that
 * sit on a shared movement parent at the selection's center. Each handle's drag start, drag and
 * drag end events are routed through OnGizmoPressed, OnGizmoHold and OnGizmoReleased, which act
 * only when the dragged handle matches the handle last picked by the ray in Update. A position
 * drag shifts each zone by the parent's per-frame displacement. A rotation drag temporarily
 * parents the zones to the movement parent. Releasing a handle records an undoable command built
 * from the positions or rotations saved when the drag began.
 */
using System.Collections.Generic;
using NewRuntimeHandle;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ZoneGizmoController : SingletonMonoBehaviour<ZoneGizmoController>, IGizmoController
{
    [Header("Gizmo Properties")] public RuntimeTransformHandle runtimePositionHandle;

    public RuntimeTransformHandle runtimeRotationHandle;
    /// <summary>
    /// Gizmo position from the previous hold frame, so each hold step applies only the movement
    /// since the last frame.
    /// </summary>
    public Vector3 startPosition { get; set; }
    /// <summary>
    /// Gizmo position when the current drag began, used on release to rebuild every zone's pre-drag
    /// position.
    /// </summary>
    public Vector3 commandStartPosition { get; set; }

    /// <summary>
    /// Both handles move this transform, which sits at the center of the selected zones; during a
    /// rotation drag the zones become its children.
    /// </summary>
    public Transform movementParent;
    /// <summary>
    /// Handle found by the last press raycast; the press, hold and release handlers do nothing
    /// unless the dragged handle's type matches this one's.
    /// </summary>
    public RuntimeTransformHandle selectedHandle;
    public List<Vector3> initialPositions = new List<Vector3>();
    /// <summary>
    /// These snapshots are filled in the same order as the selected zones when a rotation drag
    /// starts, so index i in each list refers to the same zone.
    /// </summary>
    private List<Quaternion> initialRotationsForMultipleZones = new List<Quaternion>();
    private List<Vector3> initialPositionsForMultipleZones = new List<Vector3>();
    private Quaternion initialRotationForSingleZone;

    private Vector3 initialPositionForSingleZone;

    private List<Transform> selectedZoneTransforms = new List<Transform>();

    /// <summary>
    /// Passed by ref to FindCornerKnots on each single-zone snap hold frame; knotPosition, filled
    /// the same way, is the offset applied when the drag is released.
    /// </summary>
    [Header("Zone Snap")] private Vector3 snapPosition = Vector3.zero;
    /// <summary>
    /// True from drag start until the release handler finishes; while it is set, a new press does
    /// not change selectedHandle.
    /// </summary>
    public bool holding = false;
    private float knotPosition;

    private void Start()
    {
        SubscribeFunctionsToHandleEvents();
    }

    private void Update()
    {
        // A press in zone creation input runs the raycast that decides which handle the next drag
        // events belong to.
        if (NewInputManager.instance.zoneCreationInput.UserInput.Press.WasPerformedThisFrame())
            FindSelectedHandleWithRay();
    }

    private void OnDisable()
    {
        UnsubscribeFunctionsFromHandleEvents();
    }

    public void ChangeScale(float gizmoScale)
    {
        runtimePositionHandle.gameObject.transform.localScale =
            Vector3.one * gizmoScale;
        runtimeRotationHandle.gameObject.transform.localScale = Vector3.one * gizmoScale;
    }

    public void OnGizmoPressed()
    {
    }

    public void OnGizmoReleased()
    {
    }

    public void OnGizmoHold()
    {
    }

    public void OnGizmoPressed(RuntimeTransformHandle currentHandle)
    {
        holding = true;
        // The event reports the handle that fired it, and this dispatch only proceeds when that
        // handle's type equals the raycast-picked handle's type.
        if (selectedHandle.type == HandleType.POSITION && currentHandle.type == selectedHandle.type)
            OnPositionHandlePressed();
        else if (selectedHandle.type == HandleType.ROTATION && currentHandle.type == selectedHandle.type)
            OnRotationHandlePressed();
    }

    public void OnGizmoReleased(RuntimeTransformHandle currentHandle)
    {
        if (selectedHandle.type == HandleType.POSITION && currentHandle.type == selectedHandle.type)
            OnPositionHandleReleased();
        else if (selectedHandle.type == HandleType.ROTATION && currentHandle.type == selectedHandle.type)
            OnRotationHandleReleased();
        // Cleared last, so the release handlers still run while holding is true.
        holding = false;
    }

    public void OnGizmoHold(RuntimeTransformHandle currentHandle)
    {
        if (selectedHandle.type == HandleType.POSITION && currentHandle.type == selectedHandle.type)
            OnPositionHandleHold();
        else if (selectedHandle.type == HandleType.ROTATION && currentHandle.type == selectedHandle.type)
            OnRotationHandleHold();
    }

    public void SetActivenessOfGizmos(bool newValue)
    {
        runtimePositionHandle.gameObject.SetActive(newValue);
        runtimeRotationHandle.gameObject.SetActive(newValue);
    }

    public void UpdateGizmosPosAndAcitveness()
    {
        // The gizmos stay hidden while any selected zone is not closed, so handles appear only for
        // closed selections.
        if (ZoneManager.instance.CheckIfAnyNonClosedZonesInSelectedZones())
        {
            SetActivenessOfGizmos(false);
            return;
        }

        var centerPointForSelectedZones = ZoneManager.instance.GetCenterPointForSelectedZones();
        SetActivenessOfGizmos(true);
        // Moving the parent moves both handles, since they follow it.
        movementParent.position = centerPointForSelectedZones;
    }

    private void FindSelectedHandleWithRay()
    {
        // Handles are only picked while the position gizmo is visible and no drag is in progress,
        // so a press during a drag keeps the current handle.
        if (runtimePositionHandle.gameObject.activeSelf)
            if (!holding)
            {
                var raycastHit = new RaycastHit();
                // A handle counts as hit when any ancestor of the hit collider has a
                // RuntimeTransformHandle; a miss or a hit on anything else clears the selection.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(NewInputManager.instance.GetPressPosition()),
                        out raycastHit) && raycastHit.collider.GetComponentInParent<RuntimeTransformHandle>())
                {
                    selectedHandle = raycastHit.collider.GetComponentInParent<RuntimeTransformHandle>();
                }
                else
                {
                    selectedHandle = null;
                }
            }
    }

    private void OnRotationHandlePressed()
    {
        // Index 0 serves as the reference zone: its rotation is compared on release to decide
        // whether the drag rotated anything.
        initialRotationForSingleZone = ZoneManager.instance.selectedZones[0].transform.rotation;
        initialPositionForSingleZone = ZoneManager.instance.selectedZones[0].transform.position;
        initialRotationsForMultipleZones.Clear();
        initialPositionsForMultipleZones.Clear();
        selectedZoneTransforms.Clear();

        foreach (var zone in ZoneManager.instance.selectedZones)
        {
            initialRotationsForMultipleZones.Add(zone.transform.rotation);
            initialPositionsForMultipleZones.Add(zone.transform.position);
            selectedZoneTransforms.Add(zone.transform);
            // Making each zone a child of the movement parent lets rotating the parent rotate
            // every selected zone around the shared center.
            zone.transform.SetParent(movementParent);
        }
    }

    private void OnRotationHandleHold()
    {
    }

    private void OnRotationHandleReleased()
    {
        // The zones found are the ones parented to the movement parent when the drag started.
        var zoneComponents = movementParent.transform.GetComponentsInChildren<Zone>();
        if (zoneComponents != null && zoneComponents.Length > 0)
        {
            // Example: if the reference zone turns by 0.05 degrees, the angle is under the 0.1
            // threshold and no command is recorded, although the zones are still unparented.
            var rotationAngle = Quaternion.Angle(initialRotationForSingleZone,
                ZoneManager.instance.selectedZones[0].transform.rotation);

            // One child records a single-zone rotation command; more than one records a multi-zone
            // command using the lists saved at press time.
            if (zoneComponents.Length == 1 && rotationAngle > 0.1f)
            {
                var command = new ZoneRotationNewICommand(initialRotationForSingleZone, initialPositionForSingleZone,
                    zoneComponents[0].transform);
                NewCommandManager.instance.AddCommand(command);
            }
            else if (zoneComponents.Length > 1 && rotationAngle > 0.1f)
            {
                var command = new ZoneMultipleRotationNewICommand(initialPositionsForMultipleZones,
                    initialRotationsForMultipleZones, selectedZoneTransforms);
                NewCommandManager.instance.AddCommand(command);
            }

            // SetParent(null) keeps each zone's world pose, so the rotated placement remains after
            // detaching.
            foreach (var zone in zoneComponents)
                zone.transform.SetParent(null);
        }
    }

    private void OnPositionHandlePressed()
    {
        // Both fields start at the gizmo's press position: startPosition advances on every hold
        // frame, commandStartPosition stays fixed for the whole drag.
        startPosition = movementParent.position;
        commandStartPosition = movementParent.position;
    }

    private void OnPositionHandleHold()
    {
        foreach (var zone in ZoneManager.instance.selectedZones)
        {
            // Subtracting start minus current adds the gizmo's movement to each zone. Example:
            // start (0,0,0), gizmo now at (2,0,1) gives delta (-2,0,-1), so each zone moves by
            // (2,0,1).
            var worldMovementDelta = startPosition - movementParent.position;
            zone.transform.position -= worldMovementDelta;
        }

        // Resetting the start point makes the next frame apply only new movement instead of adding
        // the whole offset again.
        startPosition = movementParent.position;
        UpdateGizmosPosAndAcitveness();

        // Corner snapping runs only for a single selected zone with snapping on, and it fills
        // snapPosition and knotPosition for the release step.
        if (ZoneManager.instance.isZoneSnapActive && ZoneManager.instance.selectedZones.Count == 1)
            ZoneManager.instance.lastSelectedZone.zoneMesh.FindCornerKnots(ref snapPosition, ref knotPosition);
    }

    private void OnPositionHandleReleased()
    {
        if (ZoneManager.instance.selectedZones.Count == 1)
        {
            AddMovementCommandForSingleZone();
        }
        else if (ZoneManager.instance.selectedZones.Count > 1)
        {
            // The zones already sit at their new positions, so adding the reverse of the total
            // drag rebuilds where each one was. Example: drag from (0,0,0) to (4,0,0) with a zone
            // now at (5,0,0) gives a previous position of (1,0,0).
            var previousPositions = new Vector3[ZoneManager.instance.selectedZones.Count];
            var counter = 0;
            foreach (var zone in ZoneManager.instance.selectedZones)
            {
                var cumulativeWorldMovementDelta = commandStartPosition - movementParent.position;
                previousPositions[counter] = zone.transform.position + cumulativeWorldMovementDelta;
                counter++;
            }

            NewCommandManager.instance.AddCommand(new
                ZoneMultipleMovementNewICommand(previousPositions,
                    ZoneManager.instance.selectedZones.ToArray()));
        }

        // Both snap guide line renderers on the last selected zone are hidden after every position
        // release, whatever the selection count.
        ZoneManager.instance.lastSelectedZone.zoneMesh.lineRenderer1.gameObject.SetActive(false);
        ZoneManager.instance.lastSelectedZone.zoneMesh.lineRenderer2.gameObject.SetActive(false);

        if (ZoneManager.instance.isZoneSnapActive && ZoneManager.instance.selectedZones.Count == 1)
        {
            // For Below or Up snaps the recorded offset is removed along z; for other snap
            // positions it is removed along x.
            if (
                ZoneManager.instance.lastSelectedZone.zoneMesh.currentSnapPosition == SnapPosition.Below
                || ZoneManager.instance.lastSelectedZone.zoneMesh.currentSnapPosition == SnapPosition.Up
            )
                ZoneManager.instance.MoveZone(ZoneManager.instance.lastSelectedZone.zoneId,
                    ZoneManager.instance.lastSelectedZone.transform.position - new Vector3(0, 0, knotPosition));
            else
                ZoneManager.instance.MoveZone(ZoneManager.instance.lastSelectedZone.zoneId,
                    ZoneManager.instance.lastSelectedZone.transform.position - new Vector3(knotPosition, 0, 0));

            // After the snap move the gizmo is moved back to the center of the selection.
            ZoneGizmoController.instance.UpdateGizmosPosAndAcitveness();
        }
    }

    private void AddMovementCommandForSingleZone()
    {
        var zone = ZoneManager.instance.selectedZones[0];

        // The movement command gets the zone's pre-drag position, found by adding the reverse of
        // the total drag to its current position.
        var cumulativeWorldMovementDelta = commandStartPosition - movementParent.position;
        NewCommandManager.instance.AddCommand(new ZoneMovementNewICommand(
            zone.transform.position + cumulativeWorldMovementDelta,
            zone));

        // Both positions are re-based to the gizmo's current position so a later drag starts from
        // here.
        startPosition = movementParent.position;
        commandStartPosition = movementParent.position;
    }

    private void SubscribeFunctionsToHandleEvents()
    {
        // Each lambda passes its own handle, so the shared press, hold and release methods can
        // tell which handle fired.
        runtimePositionHandle.startedDraggingHandle.AddListener(() => OnGizmoPressed(runtimePositionHandle));
        runtimePositionHandle.isDraggingHandle.AddListener(() => OnGizmoHold(runtimePositionHandle));
        runtimePositionHandle.endedDraggingHandle.AddListener(() => OnGizmoReleased(runtimePositionHandle));

        runtimeRotationHandle.startedDraggingHandle.AddListener(() => OnGizmoPressed(runtimeRotationHandle));
        runtimeRotationHandle.isDraggingHandle.AddListener(() => OnGizmoHold(runtimeRotationHandle));
        runtimeRotationHandle.endedDraggingHandle.AddListener(() => OnGizmoReleased(runtimeRotationHandle));
    }

    private void UnsubscribeFunctionsFromHandleEvents()
    {
        runtimePositionHandle.startedDraggingHandle.RemoveListener(() => OnGizmoPressed(runtimePositionHandle));
        runtimePositionHandle.isDraggingHandle.RemoveListener(() => OnGizmoHold(runtimePositionHandle));
        runtimePositionHandle.endedDraggingHandle.RemoveListener(() => OnGizmoReleased(runtimePositionHandle));

        runtimeRotationHandle.startedDraggingHandle.RemoveListener(() => OnGizmoPressed(runtimeRotationHandle));
        runtimeRotationHandle.isDraggingHandle.RemoveListener(() => OnGizmoHold(runtimeRotationHandle));
        runtimeRotationHandle.endedDraggingHandle.RemoveListener(() => OnGizmoReleased(runtimeRotationHandle));
    }

    public void ChangeMovementSnap(float snapValue, float rotationSnapValue)
    {
        // The y component is zero, so the position handle snaps only along x and z; the rotation
        // handle gets its own step.
        runtimePositionHandle.positionSnap = new Vector3(snapValue, 0, snapValue);
        runtimeRotationHandle.rotationSnap = rotationSnapValue;
    }
}
