/*
 * Records a knot inserted on an edge of a zone; ZoneKnotManager has already inserted it when the command is
 * added, so Execute keeps a copy of its spline knot and refreshes the mesh and edge lengths. Undo deletes the
 * knot; Redo puts the same knot back with its tangents.
 */
using UnityEngine.Splines;

public class InsertKnotCommand : NewICommand
{
    Zone zone;
    ZoneKnot insertedKnot;
    BezierKnot insertedBezierKnot;

    public InsertKnotCommand(Zone zone, ZoneKnot insertedKnot)
    {
        this.zone = zone;
        this.insertedKnot = insertedKnot;
    }

    public void Execute()
    {
        insertedBezierKnot = zone.zoneSplineContainer.Spline[insertedKnot.knotID];
        Refresh();
    }

    public void Undo()
    {
        insertedKnot.DeleteWithoutCommand();
        Refresh();
    }

    public void Redo()
    {
        insertedKnot.Restore(insertedBezierKnot, insertedBezierKnot.TangentIn, insertedBezierKnot.TangentOut);
        Refresh();
    }

    private void Refresh()
    {
        if (zone.isClosed)
        {
            zone.zoneMesh.UpdateMesh();
        }
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.CalculateAllEdgeLengths(SingletonMonoBehaviour<ZoneEdgeManager>.instance.shouldShowLength);
    }
}
