/*
 * Records a single knot drag. Execute does not move the knot and only rebuilds the mesh, so the
 * knot is expected to be at its new place already. Undo and Redo swap the knot between
 * startPosition and redoPosition, fix the selection or gizmo, write the position into the spline,
 * and update the edges, tangent lines and mesh.
 */
using UnityEngine;
using UnityEngine.Splines;
public class KnotMovementNewICommand : NewICommand
{
    Vector3 startPosition;
    Vector3 redoPosition;

    Zone zone;
    ZoneKnot knot;

    public KnotMovementNewICommand(Vector3 startPosition, Zone zone, ZoneKnot knot)
    {
        this.startPosition = startPosition;
        this.zone = zone;
        this.knot = knot;
    }

    public void Execute()
    {
        knot.assignedZone.zoneMesh.UpdateMesh();
    }

    public void Undo()
    {
        // Saving the current position before moving back lets Redo return to it; Redo does the
        // same with startPosition, so repeated Undo and Redo alternate between the two.
        redoPosition = knot.transform.position;
        knot.Move(startPosition);

        // If either the knot or its zone is unselected, the zone is selected first and then the
        // knot; otherwise only the gizmo moves to the centre of the selected knots.
        if (!knot.isSelected || !knot.assignedZone.isSelected)
        {
            knot.assignedZone.Select();
            knot.Select();
        }
        else
        {
            SingletonMonoBehaviour<KnotGizmoController>.instance.UpdateGizmosPosAndAcitveness
                (SingletonMonoBehaviour<ZoneKnotManager>.instance.GetCenterPointForSelectedKnots());
        }

        UpdateZoneSplineAndEdges();
        knot.UpdateTangentLineRenderersAndPositions();
        knot.assignedZone.zoneMesh.UpdateMesh();
        knot.DeselectTangents();
    }

    public void Redo()
    {
        startPosition = knot.transform.position;
        knot.Move(redoPosition);
        if (!knot.isSelected || !knot.assignedZone.isSelected)
        {
            knot.assignedZone.Select();
            knot.Select();
        }
        else
        {
            SingletonMonoBehaviour<KnotGizmoController>.instance.UpdateGizmosPosAndAcitveness
                (SingletonMonoBehaviour<ZoneKnotManager>.instance.GetCenterPointForSelectedKnots());
        }
        UpdateZoneSplineAndEdges();
        knot.UpdateTangentLineRenderersAndPositions();
        knot.assignedZone.zoneMesh.UpdateMesh();
        knot.DeselectTangents();
    }

    private void UpdateZoneSplineAndEdges()
    {
        // Takes the BezierKnot at knotID from the first spline, replaces only its position with
        // the knot's local position, and writes it back, so the tangents are kept.
        var currentBezierKnot = knot.assignedZone.zoneSplineContainer[0].ToArray()[knot.knotID];
        currentBezierKnot.Position = knot.transform.localPosition;
        knot.assignedZone.zoneSplineContainer[0].SetKnot(knot.knotID, currentBezierKnot, BezierTangent.Out);

        knot.assignedZone.UpdateZoneSpline();
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.UpdateZoneEdgePositionOnZone(zone);
    }
}
