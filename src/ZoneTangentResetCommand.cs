/*
 * Resets one curve handle of an outline point to zero, keeps the other handle, and writes the knot
 * back into the zone's spline. Undo restores the saved tangent and the handle's old position.
 */
using UnityEngine.Splines;
using UnityEngine;
using Unity.Mathematics;

public class ZoneTangentResetCommand : NewICommand
{
    /// <summary>
    /// BezierKnot is a struct, so this field is the command's own copy; changes reach the spline
    /// only through SetKnot.
    /// </summary>
    BezierKnot knotToBeReset;
    float3 oldTangentIn = float3.zero;
    float3 oldTangentOut = float3.zero;
    ZoneTangentKnot zoneTangentKnot;
    ZoneKnot assignedZoneKnot;
    Vector3 tangentPositionBeforeResetting;
    public ZoneTangentResetCommand(BezierKnot knotToBeReset, ZoneTangentKnot zoneTangentKnot)
    {
        this.knotToBeReset = knotToBeReset;
        this.zoneTangentKnot = zoneTangentKnot;
        assignedZoneKnot = zoneTangentKnot.assignedZoneKnot;
    }
    public void Execute()
    {
        // Both tangents are saved on every Execute, so a Redo after Undo saves the values that
        // Undo just restored.
        oldTangentIn = knotToBeReset.TangentIn;
        oldTangentOut = knotToBeReset.TangentOut;
        tangentPositionBeforeResetting = zoneTangentKnot.transform.position;
        if (zoneTangentKnot.tangentType == TangentType.In)
        {
            knotToBeReset.TangentIn = float3.zero;
        }
        else
        {
            knotToBeReset.TangentOut = float3.zero;
        }
        // SetKnot writes the whole stored copy, so the knot's position and rotation are those it
        // held when the command was made.
        assignedZoneKnot.assignedZone.zoneSplineContainer.Spline.SetKnot(assignedZoneKnot.knotID, knotToBeReset, BezierTangent.Out);
        assignedZoneKnot.assignedZone.zoneMesh.UpdateMesh();

        zoneTangentKnot.UpdatePosition();
        zoneTangentKnot.UpdateLineRenderer();
        zoneTangentKnot.isChanged = false;
        zoneTangentKnot.closestEdge.CheckActiveness();
    }

    public void Undo()
    {
        if (zoneTangentKnot.tangentType == TangentType.In)
        {
            knotToBeReset.TangentIn = oldTangentIn;
        }
        else
        {
            knotToBeReset.TangentOut = oldTangentOut;
        }
        zoneTangentKnot.transform.position = tangentPositionBeforeResetting;

        assignedZoneKnot.assignedZone.zoneSplineContainer.Spline.SetKnot(assignedZoneKnot.knotID, knotToBeReset, BezierTangent.Out);
        assignedZoneKnot.assignedZone.zoneMesh.UpdateMesh();

        zoneTangentKnot.UpdateLineRenderer();
        // Only this handle's old tangent is checked, so the flag is true if it was non-zero; for example,
        // TangentIn (1, 0, 0) gives true for the In handle.
        zoneTangentKnot.isChanged = zoneTangentKnot.tangentType == TangentType.In
            ? isChanged(oldTangentIn, oldTangentIn)
            : isChanged(oldTangentOut, oldTangentOut);
        zoneTangentKnot.closestEdge.CheckActiveness();
    }

    public void Redo()
    {
        Execute();
    }

    public bool isChanged(float3 tangent1, float3 tangent2)
    {
        if (tangent1.x == 0 && tangent1.y == 0 && tangent1.z == 0 && tangent2.x == 0 && tangent2.y == 0 && tangent2.z == 0)
        {
            return false;
        }
        return true;
    }
}
