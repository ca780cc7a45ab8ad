/*
 * Records a drag of one outline edge. It replays the drag by shifting the edge and its end knots
 * by the offset between the drag start and the gizmo, then rebuilds the spline, mesh, gizmo and
 * distance text. For knots found in the intersect dictionary, Undo puts them back at their stored
 * positions and remembers which end matched. Redo then shifts only the matching ends.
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
    intersectionType intersectionType;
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
        int intersectCount = 0;
        // Only during Undo with stored intersect knots: an end whose knotID matches a key jumps to
        // the stored position instead of shifting, and an end that doesn't match is not moved.
        // Matching uses knotID alone.
        if (initialPositionsOfIntersectKnots.Count > 0 && !redo)
        {
            foreach (var item in initialPositionsOfIntersectKnots)
            {
                if (leftknot.knotID == item.Key)
                {
                    leftknot.transform.position = item.Value;
                    intersectionType = intersectionType.left;
                    intersectCount++;
                }
                else if (rightKnot.knotID == item.Key)
                {
                    rightKnot.transform.position = item.Value;
                    intersectionType = intersectionType.right;

                    intersectCount++;
                }
            }
            if (intersectCount == 2)
            {
                intersectionType = intersectionType.both;
            }
        }
        else if (intersectionType == intersectionType.none)
        {
            // Reached on Redo or when there are no intersect knots; which ends shift depends on
            // intersectionType as last set by an Undo.
            leftknot.transform.position -= diff;
            rightKnot.transform.position -= diff;
        }
        else if (intersectionType == intersectionType.left)
        {
            leftknot.transform.position -= diff;
        }
        else if (intersectionType == intersectionType.right)
        {
            rightKnot.transform.position -= diff;

        }
        else if (intersectionType == intersectionType.both)
        {
            leftknot.transform.position -= diff;
            rightKnot.transform.position -= diff;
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
