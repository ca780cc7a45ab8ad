/*
 * Sets an edge to a given length by moving one or both end knots along the line between them, then
 * updates the edge, its selection, the spline and the mesh. Undo applies the length recorded at
 * construction.
 */
using UnityEngine;

public class ChangeEdgeLengthCommand : NewICommand
{
    KnotMovementMode knotMovementMode;
    ZoneKnot rightKnot;
    ZoneKnot leftKnot;
    float targetEdgeLength;
    Vector3 direction;
    ZoneEdge zoneEdge;
    float currentEdgeLength;

    public ChangeEdgeLengthCommand(ZoneEdge zoneEdge, ZoneKnot leftKnot, ZoneKnot rightKnot, float targetEdgeLength, float currentLength, KnotMovementMode knotMovementMode)
    {
        this.zoneEdge = zoneEdge;
        this.leftKnot = leftKnot;
        this.rightKnot = rightKnot;
        this.targetEdgeLength = targetEdgeLength;
        this.knotMovementMode = knotMovementMode;
        currentEdgeLength = currentLength;
    }
    public void Execute()
    {
        ChangeLegth(targetEdgeLength);
    }

    public void Undo()
    {
        ChangeLegth(currentEdgeLength);
    }
    public void Redo()
    {
        ChangeLegth(targetEdgeLength);
    }

    private void ChangeLegth(float length)
    {
        // Direction is recomputed from the current knot positions on every call, so the edge keeps
        // its orientation. If the knots coincide, normalized yields zero and they stay together.
        direction = (rightKnot.transform.position - leftKnot.transform.position).normalized;

        // With the left knot at (0, 0, 0), the right at (4, 0, 0) and length 6: MoveLeftOnly puts
        // left at (-2, 0, 0); MoveBoth puts them at (-1, 0, 0) and (5, 0, 0) around (2, 0, 0);
        // MoveRightOnly puts right at (6, 0, 0).
        switch (knotMovementMode)
        {
            case KnotMovementMode.MoveLeftOnly:
                leftKnot.Move(rightKnot.transform.position - direction * length);
                break;
            case KnotMovementMode.MoveBoth:
                Vector3 middlePoint = (leftKnot.transform.position + rightKnot.transform.position) / 2f;
                Vector3 distanceFromMiddlePoint = (direction * (length / 2f));
                leftKnot.Move(middlePoint - distanceFromMiddlePoint);
                rightKnot.Move(middlePoint + distanceFromMiddlePoint);
                break;
            case KnotMovementMode.MoveRightOnly:
                rightKnot.Move(leftKnot.transform.position + direction * length);
                break;
        }
        zoneEdge.UpdatePosition();
        zoneEdge.Select();

        SingletonMonoBehaviour<ZoneManager>.instance.UpdateZoneSplineAndMesh(zoneEdge.assignedZone);
        zoneEdge.assignedZone.zoneMesh.UpdateMesh();
    }
}
