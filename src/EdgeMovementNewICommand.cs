/*
 * Records a drag of one outline edge. It replays the drag by shifting the edge and its end knots
 * by the offset between the drag start and the gizmo, then rebuilds the spline, mesh, gizmo and
 * distance text. A knot found in the intersect dictionary (shared by several moved edges) is set
 * from its stored start position instead, so it moves once however many of its edges replay.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class EdgeMovementNewICommand : NewICommand
{
    Vector3 startPosition;
    Vector3 gizmoCurrentPosition;
    Vector3 redoPosition;
    Vector3 diff;
    ZoneEdge movedEdge;
    Dictionary<int, Vector3> initialPositionsOfIntersectKnots = new Dictionary<int, Vector3>();

    public EdgeMovementNewICommand(Vector3 startPosition, Vector3 gizmoCurrentPosition, ZoneEdge movedEdge)
    {
        this.startPosition = startPosition;
        this.gizmoCurrentPosition = gizmoCurrentPosition;
        this.movedEdge = movedEdge;
        // diff is the start minus the gizmo position. With start (0, 0, 0) and gizmo (3, 0, 0),
        // diff is (-3, 0, 0), so Undo moves the edge from (3, 0, 0) to (0, 0, 0) and Redo moves it
        // back.
        this.diff = startPosition - gizmoCurrentPosition;
    }
    public EdgeMovementNewICommand(Vector3 startPosition, Vector3 gizmoCurrentPosition, ZoneEdge movedEdge, Dictionary<int, Vector3> intersectKnots)
    {
        this.startPosition = startPosition;
        this.gizmoCurrentPosition = gizmoCurrentPosition;
        this.movedEdge = movedEdge;
        this.initialPositionsOfIntersectKnots = intersectKnots;
        this.diff = startPosition - gizmoCurrentPosition;

    }
    /// <summary>
    /// Execute does nothing; the command acts only on Undo and Redo.
    /// </summary>
    public void Execute()
    {

    }

    public void Undo()
    {
        MoveEdge(-diff);
    }

    public void Redo()
    {
        MoveEdge(diff, true);
    }

    private void MoveEdge(Vector3 diff, bool redo = false)
    {
        if (!movedEdge.isSelected)
        {
            movedEdge.Select();
        }
        ZoneKnot leftknot = movedEdge.leftKnot;
        ZoneKnot rightKnot = movedEdge.rightKnot;
        // A knot shared by several moved edges is set from its stored start, so it moves once; the others shift.
        foreach (ZoneKnot knot in new[] { leftknot, rightKnot })
        {
            if (initialPositionsOfIntersectKnots.TryGetValue(knot.knotID, out Vector3 knotStart))
                knot.transform.position = redo ? knotStart - diff : knotStart;
            else
                knot.transform.position -= diff;
        }

        movedEdge.transform.position -= diff;
        SingletonMonoBehaviour<ZoneManager>.instance.UpdateZoneSplineAndMesh(movedEdge.assignedZone);
        movedEdge.assignedZone.zoneMesh.UpdateMesh();
        SingletonMonoBehaviour<ZoneEdgeGizmoController>.instance.UpdateGizmosPosAndAcitveness(movedEdge.transform.position);
        movedEdge.UpdateDistanceTextRotation();
        // The edge always ends deselected, even though the method selected it at the start.
        movedEdge.DeSelect();
    }
}
