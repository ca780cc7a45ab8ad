/*
 * Moves selected spline knots with a runtime position handle and turns each finished drag into an
 * undoable command. The handle's start, drag and end events call OnGizmoPressed, OnGizmoHold and
 * OnGizmoReleased in that order. Press records the handle position. Each hold step shifts every
 * selected knot by the handle's movement since the last step and writes the new positions into the
 * zone spline. Release rebuilds the mesh and adds a single- or multi-knot movement command. While
 * knot snap is on, a coroutine started on press box-casts in four directions every 0.1 s to show
 * ghost points, and release snaps a single knot along one axis.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Splines;

public class KnotGizmoController : SingletonMonoBehaviour<KnotGizmoController>, IGizmoController
{
    [FormerlySerializedAs("newRuntimePositionHandle")] public NewRuntimeHandle.RuntimeTransformHandle runtimePositionHandle;
    public Transform movementParent;
    private Zone selectedZone;
    /// <summary>
    /// Handle position when the drag began. It stays fixed for the whole drag while startPosition
    /// advances each step, so their difference at release is the total drag.
    /// </summary>
    private Vector3 commandStartPosition;

    public NewRuntimeHandle.RuntimeTransformHandle positionHandle { get; set; }
    /// <summary>
    /// Handle position at the previous hold step. OnGizmoHold moves knots by the change since this
    /// value and then resets it.
    /// </summary>
    public Vector3 startPosition { get; set; }

    public int castCount = 0;

    /// <summary>
    /// Running ghost-point coroutine, kept so a new press can stop the earlier one before starting
    /// another.
    /// </summary>
    public Coroutine sendRayCoroutine;
    /// <summary>
    /// Layers the snap box casts test; a hit is used only if its collider carries a ZoneKnot.
    /// </summary>
    public LayerMask raycastLayers;

    /// <summary>
    /// Last knot hit by a ghost-point cast in each direction, keyed by the direction vector, so it
    /// holds at most four entries. The coroutine hides their ghost points before each new round of
    /// casts.
    /// </summary>
    public Dictionary<Vector3, ZoneKnot> points = new Dictionary<Vector3, ZoneKnot>();

    /// <summary>
    /// True from press to release. The ghost-point coroutine loops only while it stays true.
    /// </summary>
    public bool snapping;

    private AngleAnnotationPrefab angleAnnotationPrefab;
    /// <summary>
    /// Listeners are added on enable and removed on disable, so a disabled controller ignores
    /// handle events.
    /// </summary>
    private void OnEnable()
    {
        SubscribeFunctionsToHandleEvents();
    }

    private void Start()
    {
        // Cached once here; press hides this annotation's angle text and release can show it
        // again.
        angleAnnotationPrefab = ShowDistanceBetweenPoints.instance.angleAnnotationPrefab;
    }

    private void OnDisable()
    {
        UnsubscribeFunctionsFromHandleEvents();
    }

    public void OnGizmoPressed()
    {
        selectedZone = ZoneManager.instance.lastSelectedZone;
        startPosition = movementParent.position;
        // Both values start equal. Hold advances startPosition, while commandStartPosition stays
        // fixed until the next press.
        commandStartPosition = startPosition;

        // Stops a leftover coroutine from an earlier drag so two loops do not run from this field
        // at once.
        if (sendRayCoroutine != null)
        {
            StopCoroutine(sendRayCoroutine);
        }
        // Set before the coroutine starts, because its loop checks this flag at once and would
        // exit if it were false.
        snapping = true;
        

        if (ZoneKnotManager.instance.isKnotSnapActive)
        {
            // The knot passed here is fixed for the coroutine's life, even if lastSelectedKnot
            // changes during the drag.
            sendRayCoroutine = StartCoroutine(SendRayFromFourCornersForGhostPoint(ZoneKnotManager.instance.lastSelectedKnot));
        }
        

        // The angle text is hidden while dragging and shown again on release only if exactly one
        // knot is selected.
        if (angleAnnotationPrefab.showAngleText)
        {
            angleAnnotationPrefab.DeactivateTextActiveness();
        }
    }

    public void OnGizmoReleased()
    {
        // Clearing the flag ends the ghost-point loop at its next check, at most 0.1 s later.
        snapping = false;
        List<ZoneKnot> tempSelectedKnots = ZoneKnotManager.instance.selectedKnots;
        Debug.Log("RELEASED!");
        if (tempSelectedKnots!=null)
        {
            if (tempSelectedKnots.Count > 0)
            {
                tempSelectedKnots[0].assignedZone.zoneMesh.UpdateMesh();
                // Total drag on the ground plane: handle x and z at press minus those at the last
                // hold step. E.g. a press at (1,0,1) and a last step at (3,0,1) give (-2,0). A
                // zero offset means nothing moved, and no command is added.
                Vector2 dragOffset = new Vector2(commandStartPosition.x - startPosition.x, commandStartPosition.z - startPosition.z);

                if (tempSelectedKnots.Count == 1 && !dragOffset.Equals(Vector2.zero))
                {
                    ZoneKnot tempKnot = tempSelectedKnots[0];

                    // The snap runs before the spline update, so the spline receives the snapped
                    // position rather than the dragged one.
                    SendRayFromFourCorners(ZoneKnotManager.instance.lastSelectedKnot);
                    UpdateSplineAndEdgePositionOnKnotMovement();
                    tempKnot.UpdateTangentLineRenderersAndPositions();

                    //we don't update tangent sliders because they stay in same place, even tho the knot's position is changed

                    NewCommandManager.instance.AddCommand(new KnotMovementNewICommand(commandStartPosition, tempKnot.assignedZone, tempKnot));
                }

                else if (tempSelectedKnots.Count > 1 && !dragOffset.Equals(Vector2.zero))
                {
                    // Positions are read after the drag, one per selected knot in selection order,
                    // and passed with the handle's start and end positions.
                    List<Vector3> initialKnotPoints = new List<Vector3>();

                    foreach (ZoneKnot k in tempSelectedKnots)
                    {
                        initialKnotPoints.Add(k.transform.position);

                        k.UpdateTangentLineRenderersAndPositions();


                        //we don't update tangent sliders because they stay in same place, even tho the knot's position is changed
                    }

                    NewCommandManager.instance.AddCommand(new MultipleKnotMovementNewICommand(initialKnotPoints, tempSelectedKnots, commandStartPosition, movementParent.transform.position));
                }
                if (ZoneKnotManager.instance.selectedKnots.Count == 1)
                {
                    if (angleAnnotationPrefab.showAngleText)
                    {
                        angleAnnotationPrefab.ShowAngleForSelectedKnot();
                    }
                }
            }
        }

        // Hides the ghost point of every knot in the first selected zone, covering those the
        // coroutine showed for that zone.
        if (ZoneManager.instance.selectedZones.Count>0)
        {
            foreach (var knot in ZoneManager.instance.selectedZones[0].zoneKnots.Values)
            {
                knot.ghostPoint.SetActive(false);
            }
            //and also we disable ghost points 
        }
        
    }

    public void OnGizmoHold()
    {
        // Each step moves every knot by the same handle delta. E.g. the handle goes from (0,0,0)
        // to (0.5,0,0), so move is (-0.5,0,0) and each knot gains +0.5 on x.
        foreach (ZoneKnot tempKnot in ZoneKnotManager.instance.selectedKnots)
        {
            Vector3 move = startPosition - movementParent.position;
            tempKnot.transform.position = tempKnot.transform.position - move;

            //we update the tangents
            tempKnot.UpdateTangentLineRenderers(); //update tangents also
        }

        

        // Reset so the next step applies only new movement. Without it, the cumulative offset
        // would be added again every frame.
        startPosition = movementParent.position;

        //we update the knot position
        UpdateSplineAndEdgePositionOnKnotMovement();
    }

    public void SetActivenessOfGizmos(bool newValue)
    {
        runtimePositionHandle.gameObject.SetActive(newValue);
    }

    public void ChangeScale(float gizmoScale)
    {
        runtimePositionHandle.gameObject.transform.localScale = Vector3.one * gizmoScale;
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

    /// <summary>
    /// Copies each selected knot's local transform position into its BezierKnot in the first spline
    /// of its zone's container, keeping the knot's tangents. It then rebuilds the extrusion and
    /// edge positions of every selected zone.
    /// </summary>
    public void UpdateSplineAndEdgePositionOnKnotMovement()
    {
        foreach (ZoneKnot z in ZoneKnotManager.instance.selectedKnots)
        {
            // The knot is looked up by knotID in the first spline's knot array, so knotID must be
            // a valid index there.
            BezierKnot tempKnot = z.assignedZone.zoneSplineContainer[0].ToArray()[z.knotID];

            //Changing only the positions of the knots
            tempKnot.Position = z.transform.localPosition;

            //but not changing the mode of the selected knots
            z.assignedZone.zoneSplineContainer[0].SetKnot(z.knotID, tempKnot, BezierTangent.Out);
        }

        foreach (Zone zone in ZoneManager.instance.selectedZones)
        {
            zone.zoneSplineExtrude.Rebuild();
            ZoneEdgeManager.instance.UpdateZoneEdgePositionOnZone(zone);
        }
    }

    /// <summary>
    /// Hides the handle first and shows it at centerPos only when a knot is selected, so an empty
    /// selection leaves it hidden.
    /// </summary>
    public void UpdateGizmosPosAndAcitveness(Vector3 centerPos)
    {
        SetActivenessOfGizmos(false);

        if (ZoneKnotManager.instance.selectedKnots.Count <= 0)
        {
            return;
        }

        runtimePositionHandle.gameObject.SetActive(true);
        movementParent.position = centerPos;
    }

    public void OnKnotSelected()
    {
        // The zone handle is hidden so only the knot handle can move the selection.
        SingletonMonoBehaviour<ZoneGizmoController>.instance.SetActivenessOfGizmos(false);
        UpdateGizmosPosAndAcitveness(ZoneKnotManager.instance.GetCenterPointForSelectedKnots());
    }

    public void OnKnotDeselected()
    {
        UpdateGizmosPosAndAcitveness(ZoneKnotManager.instance.GetCenterPointForSelectedKnots());
    }

    /// <summary>
    /// Casts left, right, forward and back, each with a box of size 2 (half extents 1) reaching 100
    /// units. Every hit can shift the origin, so later directions cast from an already snapped
    /// position.
    /// </summary>
    public void SendRayFromFourCorners(ZoneKnot origin)
    {
        if (!ZoneKnotManager.instance.isKnotSnapActive)
        {
            return;
        }

        SendRay(origin, Vector3.left, Vector3.one * 2, 100);
        SendRay(origin, Vector3.right, Vector3.one * 2, 100);
        SendRay(origin, Vector3.forward, Vector3.one * 2, 100);
        SendRay(origin, Vector3.back, Vector3.one * 2, 100);

    }

    /// <summary>
    /// Repeats every 0.1 s while snapping. With exactly one knot selected, it hides the ghost
    /// points from the previous round and casts again; with any other count it only waits.
    /// </summary>
    public IEnumerator SendRayFromFourCornersForGhostPoint(ZoneKnot origin)
    {
        while (snapping)
        {

            if (ZoneKnotManager.instance.selectedKnots.Count==1)
            {
                if (points.Count>0)
                {
                    foreach (var point in points.Values)
                    {
                        point.ghostPoint.SetActive(false);
                    }
                }

                SendRayForGhosPoint(origin, Vector3.left, Vector3.one * 2, 100);
                SendRayForGhosPoint(origin, Vector3.right, Vector3.one * 2, 100);
                SendRayForGhosPoint(origin, Vector3.forward, Vector3.one * 2, 100);
                SendRayForGhosPoint(origin, Vector3.back, Vector3.one * 2, 100);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }


    /// <summary>
    /// On a ZoneKnot hit, aligns the origin with that knot on one axis and keeps the origin's y. If
    /// the hit is farther away on x than on z, the origin takes the hit's z; otherwise, ties
    /// included, it takes the hit's x. E.g. origin (0,0,0) and hit (5,0,0.3): 5 &gt; 0.3, so the
    /// origin becomes (0,0,0.3).
    /// </summary>
    private void SendRay(ZoneKnot origin, Vector3 direction, Vector3 boxSize, float castDistance) //this works closest point knots
    {

        if (Physics.BoxCast(origin.transform.position, boxSize / 2, direction, out RaycastHit hit, Quaternion.identity,
             castDistance, raycastLayers) && hit.collider.TryGetComponent(out ZoneKnot knot)) // if the selected knot is connected to a knot on any non zero axis
        {

            float zDistance = Mathf.Abs(knot.transform.position.z - origin.transform.position.z);

            if (Mathf.Abs(knot.transform.position.x - origin.transform.position.x) > zDistance) // if axis located most far away from origin knot is x axis, move on z axis on the same direction with knot
            {
                origin.transform.position = new Vector3(origin.transform.position.x, origin.transform.position.y, knot.transform.position.z);
                origin.Move(origin.transform.position);
            }
            else
            {
                origin.transform.position = new Vector3(knot.transform.position.x, origin.transform.position.y, origin.transform.position.z);
                origin.Move(origin.transform.position);
            }

            // The handle follows the snapped knot so the gizmo stays on it.
            movementParent.transform.position = origin.transform.position;
        }
    }

    /// <summary>
    /// Uses the same cast and axis choice as SendRay, but leaves the origin in place. It gives the
    /// aligned position and the hit knot's position to that knot's UpdateGhostPoint.
    /// </summary>
    private void SendRayForGhosPoint(ZoneKnot origin, Vector3 direction, Vector3 boxSize, float castDistance)
    {
        if (Physics.BoxCast(origin.transform.position, boxSize/2, direction, out RaycastHit hit, Quaternion.identity,
            castDistance, raycastLayers) && hit.collider.TryGetComponent(out ZoneKnot knot))
        {
            float zDistance = Mathf.Abs(knot.transform.position.z - origin.transform.position.z);

            if (Mathf.Abs(knot.transform.position.x - origin.transform.position.x) > zDistance) // if axis located most far away from origin knot is x axis, move on z axis on the same direction with knot
            {
                knot.UpdateGhostPoint(new Vector3(origin.transform.position.x, origin.transform.position.y, knot.transform.position.z),knot.transform.position);
            }
            else
            {
                knot.UpdateGhostPoint(new Vector3(knot.transform.position.x, origin.transform.position.y, origin.transform.position.z),knot.transform.position);
            }

            // Assignment replaces any earlier entry for this direction, so the map keeps only the
            // latest hit per direction.
            points[direction] = knot;
        }

    }

    /// <summary>
    /// Snap applies on x and z only; y is 0. rotationSnapValue is not used here.
    /// </summary>
    public void ChangeMovementSnap(float snapValue, float rotationSnapValue = 0)
    {
        runtimePositionHandle.positionSnap = new Vector3(snapValue, 0, snapValue);
    }

   
}
