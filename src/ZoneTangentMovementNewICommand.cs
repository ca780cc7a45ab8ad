/*
 * Records a move of a curve handle by its offset. Execute only refreshes the mesh and state. Undo
 * and Redo move the handle by the offset and its negation, refresh the zone mesh, select the
 * handle, and call CheckActiveness on closestEdge.
 */
using UnityEngine;
using UnityEngine.Splines;
using Unity.Mathematics;

public class ZoneTangentMovementNewICommand : NewICommand
{
    UnityEngine.Vector3 moveDelta;
    ZoneTangentKnot movedTangentKnot;
    Zone assignedZone;

    public ZoneTangentMovementNewICommand(Vector3 moveDelta, ZoneTangentKnot movedTangentKnot)
    {
        this.moveDelta = moveDelta;
        this.movedTangentKnot = movedTangentKnot;
        this.assignedZone = movedTangentKnot.assignedZoneKnot.assignedZone;
    }

    public void Execute()
    {
        movedTangentKnot.assignedZoneKnot.assignedZone.zoneMesh.UpdateMesh();
        // isChanged is stored after every move, so the flag matches the tangents now in the
        // spline.
        movedTangentKnot.isChanged = isChanged();
        // Without a closestEdge, the error is logged and the method returns before
        // CheckActiveness; the mesh update has already run.
        if (movedTangentKnot.closestEdge == null)
        {
            Debug.LogError("Closest Edge is null! Shoud be attached!");
            return;
        }
        movedTangentKnot.closestEdge.CheckActiveness();
    }

    public void Undo()
    {
        // Undo passes moveDelta and Redo passes its negation to MoveTangentKnot, so the two are
        // inverses as long as that method shifts by the given offset.
        movedTangentKnot.MoveTangentKnot(moveDelta);
        movedTangentKnot.isChanged = isChanged();
        movedTangentKnot.assignedZoneKnot.assignedZone.zoneMesh.UpdateMesh();
        if (!movedTangentKnot.isSelected)
        {
            movedTangentKnot.Select();
        }
        if (movedTangentKnot.closestEdge == null)
        {
            Debug.LogError("Closest Edge is null! Shoud be attached!");
            return;
        }
        movedTangentKnot.closestEdge.CheckActiveness();

    }

    public void Redo()
    {
        movedTangentKnot.MoveTangentKnot(-moveDelta);
        movedTangentKnot.isChanged = isChanged();
        if (!movedTangentKnot.isSelected)
        {
            movedTangentKnot.Select();
        }
        movedTangentKnot.assignedZoneKnot.assignedZone.zoneMesh.UpdateMesh();
        if (movedTangentKnot.closestEdge == null)
        {
            Debug.LogError("Closest Edge is null! Shoud be attached!");
            return;
        }
        movedTangentKnot.closestEdge.CheckActiveness();
    }
    public bool isChanged()
    {
        var bezierKnot = assignedZone.zoneSplineContainer.Spline[movedTangentKnot.assignedZoneKnot.knotID];
        // Only the moved handle's tangent counts: it returns false when that tangent is exactly zero.
        float3 tangent = movedTangentKnot.tangentType == TangentType.In ? bezierKnot.TangentIn : bezierKnot.TangentOut;
        if (tangent.x == 0 && tangent.y == 0 && tangent.z == 0)
        {
            return false;
        }
        return true;
    }
}
