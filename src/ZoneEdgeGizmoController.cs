/*
 * Drags the selected zone edges with a position handle and records each drag as an undoable edge
 * movement command. On press it stores the handle position. It also stores the current positions
 * of those edge end knots found in the edge manager's intersect knot list. On hold it passes the
 * handle's per-step movement to the edge manager. On release it builds a single- or multi-edge
 * command and refreshes the zone mesh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class ZoneEdgeGizmoController : SingletonMonoBehaviour<ZoneEdgeGizmoController>, IGizmoController
{
    [FormerlySerializedAs("newRuntimePositionHandle")] public NewRuntimeHandle.RuntimeTransformHandle runtimePositionHandle;

    public Transform movementParent;

    private List<ZoneEdge> initialZoneEdges = new List<ZoneEdge>();
    /// <summary>
    /// Positions at press of the selected edges' end knots that are intersect knots, keyed by
    /// knotID; handed to the multi-edge command.
    /// </summary>
    private Dictionary<int, Vector3> intersectKnots = new Dictionary<int, Vector3>();

    /// <summary>
    /// Handle position at press, kept fixed for the whole drag and used by the command on release.
    /// </summary>
    private Vector3 commandStartPosition;

    public Vector3 startPosition { get; set; }

    private void OnEnable()
    {
        SubscribeFunctionsToHandleEvents();
    }

    private void OnDisable()
    {
        UnsubscribeFunctionsFromHandleEvents();
    }

    public void OnGizmoPressed()
    {
        startPosition = movementParent.position;
        commandStartPosition = startPosition;
        // A set, so each membership check below is a single hash lookup.
        HashSet<int> intersectKnotInt = new HashSet<int>(ZoneEdgeManager.instance.GetIntersectKnots());
        intersectKnots.Clear();

        foreach (ZoneEdge edge in ZoneEdgeManager.instance.selectedEdges)
        {
            ZoneKnot leftKnot = edge.leftKnot;
            ZoneKnot rightKnot = edge.rightKnot;

            if (intersectKnotInt.Contains(leftKnot.knotID))
            {
                // TryAdd keeps the first position for a knot shared by two selected edges instead
                // of throwing on the duplicate key.
                intersectKnots.TryAdd(leftKnot.knotID, leftKnot.transform.position);
            }
            // Skipped when both ends are the same knot, which was already checked.
            if (rightKnot.knotID != leftKnot.knotID)
            {
                if (intersectKnotInt.Contains(rightKnot.knotID))
                {
                    intersectKnots.TryAdd(rightKnot.knotID, rightKnot.transform.position);
                }
            }

           
        }
    }

    public void OnGizmoReleased()
    {
        //send command edge movemenet
        ZoneEdgeManager z_Edge_Manager = ZoneEdgeManager.instance;

        // With no selected edges, neither branch runs and no command is added.
        if (z_Edge_Manager.selectedEdges.Count == 1)
        {
            ZoneEdge tempEdge = z_Edge_Manager.selectedEdges[0];
            NewCommandManager.instance.AddCommand(new EdgeMovementNewICommand(commandStartPosition, movementParent.position, tempEdge));
            SingletonMonoBehaviour<ZoneManager>.instance.UpdateZoneSplineAndMesh(tempEdge.assignedZone);
            z_Edge_Manager.selectedEdges[0].assignedZone.zoneMesh.UpdateMesh();
        }
        else if (z_Edge_Manager.selectedEdges.Count > 1)
        {
            NewCommandManager.instance.AddCommand(new MultipleEdgeMovementCommand(commandStartPosition,
                                                                                  ZoneEdgeManager.instance.selectedEdges,
                                                                                  movementParent.position,intersectKnots));
            z_Edge_Manager.selectedEdges[0].assignedZone.zoneMesh.UpdateMesh();
            // With several edges, the handle is placed again at the selection's centre.
            ZoneEdgeGizmoController.instance.UpdateGizmosPosAndAcitveness(ZoneEdgeManager.instance.GetCenterPointOfSelectedKnots());
        }
    }

    public void OnGizmoHold()
    {
        // Movement since the last step, as previous handle position minus current; zero steps are
        // not passed on.
        Vector3 move = startPosition - movementParent.position;

        if (move != Vector3.zero)
        {
            ZoneEdgeManager.instance.MoveSelectedEdges(move);
        }
        
        
        // Reset so the next step sends only new movement.
        startPosition = movementParent.position;
    }

    public void SetActivenessOfGizmos(bool newValue)
    {
        runtimePositionHandle.gameObject.SetActive(newValue);
    }

    public void ChangeScale(float gizmoScale)
    {
        runtimePositionHandle.gameObject.transform.localScale = Vector3.one * gizmoScale;
    }

    public void UpdateGizmosPosAndAcitveness(Vector3 centerPos)
    {
        runtimePositionHandle.gameObject.SetActive(true);
        movementParent.position = centerPos;
    }

    public void OnEdgeSelected() //we deactivate all other gizmos, because when using the zone or knot gizmo by mistake, the edge will act weird
    {
        ZoneGizmoController.instance.SetActivenessOfGizmos(false);
        KnotGizmoController.instance.SetActivenessOfGizmos(false);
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
        runtimePositionHandle.positionSnap = new Vector3(snapValue, 0, snapValue);
    }
}
