/*
 * Deletes one outline point from a zone. It removes the knot from the zone's dictionary and
 * spline, refreshes the edges, tangent edges, angle label, mesh and edge lengths, and deactivates
 * the knot object. The spline knot and both tangents are saved first so Undo can pass them to the
 * knot's Restore.
 */
using UnityEngine;
using UnityEngine.Splines;
using Unity.Mathematics;

public class KnotDeletionNewICommand : NewICommand
{
    Zone assignedZone;
    ZoneKnot deletedKnot;
    BezierKnot deletedBezierKnot;
    float3 tangentInValue = float3.zero;
    float3 tangentOutValue = float3.zero;

    public KnotDeletionNewICommand(Zone assignedZone, ZoneKnot deletedKnot)
    {
        this.assignedZone = assignedZone;
        this.deletedKnot = deletedKnot;
    }

    public void Execute()
    {
        assignedZone.SetSplineActiveness(true);

        if (deletedKnot.isSelected)
        {
            SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectKnot(deletedKnot);
        }
        // These reads must come before RemoveAt, because afterwards that index holds the next knot
        // or nothing.
        tangentInValue = assignedZone.zoneSplineContainer.Spline[deletedKnot.knotID].TangentIn;
        tangentOutValue = assignedZone.zoneSplineContainer.Spline[deletedKnot.knotID].TangentOut;
        deletedBezierKnot = assignedZone.zoneSplineContainer.Spline[deletedKnot.knotID];

        deletedKnot.RemoveAndShift(assignedZone.zoneKnots, deletedKnot.knotID);

        assignedZone.zoneSplineContainer.Spline.RemoveAt(deletedKnot.knotID);
        assignedZone.UpdateZoneSpline();

        assignedZone.UpdateZoneEdges();

        deletedKnot.tangentInEdge.CheckActiveness();
        deletedKnot.tangentOutEdge.CheckActiveness();

        // Deactivated rather than destroyed, so Undo calls Restore on this same object.
        deletedKnot.gameObject.SetActive(false);

        // The angle label is shown only when exactly one knot is still selected and angle text is
        // enabled; otherwise it is hidden.
        if (SingletonMonoBehaviour<ZoneKnotManager>.instance.selectedKnots.Count == 1
        && SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.showAngleText)
        {
            SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
        }
        else
        {
            SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.DeactivateTextActiveness();
        }
        assignedZone.zoneMesh.UpdateMesh();
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.CalculateAllEdgeLengths(SingletonMonoBehaviour<ZoneEdgeManager>.instance.shouldShowLength);
    }

    public void Undo()
    {
        deletedKnot.Restore(deletedBezierKnot, tangentInValue, tangentOutValue);
    }

    public void Redo()
    {
        // Redo reruns Execute, which reads the tangents again from the restored spline knot.
        Execute();
    }
}
