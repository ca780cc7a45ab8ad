/*
 * Registers an already placed knot object as the next point of a zone and adds the matching spline
 * knot. It keeps a copy of that spline knot, so Redo can restore the same point with its tangents
 * after Undo deleted it. Knot sizes are rescaled from the camera zoom.
 */
using UnityEngine.Splines;
using UnityEngine;

public class KnotCreationNewICommand : NewICommand
{
    GameObject createdKnotPrefab;
    ZoneKnot createdKnot;
    BezierKnot createdBezierKnot;

    bool createBetweenLastAndFirst;
    Zone assignedZone;
    public KnotCreationNewICommand(GameObject createdKnotPrefab, Zone assignedZone, bool createBetweenLastAndFirst)
    {
        this.createdKnotPrefab = createdKnotPrefab;
        this.assignedZone = assignedZone;
        this.createBetweenLastAndFirst = createBetweenLastAndFirst;
    }
    public void Execute()
    {
        // The new ID equals the knot count before adding, so a zone with 3 knots gives ID 3;
        // TryAdd leaves any existing entry with that key untouched.
        int knotID = assignedZone.zoneKnots.Count;
        createdKnot = createdKnotPrefab.GetComponent<ZoneKnot>();
        createdKnot.assignedZone = assignedZone;
        createdKnot.SetKnotID(knotID);
        assignedZone.zoneKnots.TryAdd(knotID, createdKnot);
        // The name uses the count after adding, so ID 3 gets the name "4".
        createdKnot.name = assignedZone.zoneKnots.Count.ToString();

        SingletonMonoBehaviour<ZoneKnotManager>.instance.AddKnotToSpline(
            createdKnot.transform.localPosition, TangentMode.Continuous, assignedZone, knotID);

        knotID++;

        assignedZone.UpdateZoneEdges();

        // Read after AddKnotToSpline, so the stored copy holds the new knot's position and
        // tangents.
        createdBezierKnot = assignedZone.zoneSplineContainer.Spline[createdKnot.knotID];

        // The scale factor is the orthographic size divided by 14; for example, a size of 28 gives
        // 2.
        SingletonMonoBehaviour<ScaleManager>.instance.ScaleKnots(Singleton<CameraViewController>.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
    }

    public void Undo()
    {
        createdKnot.DeleteWithoutCommand();
        SingletonMonoBehaviour<ZoneManager>.instance.CheckCloseZoneButtonActiveness(assignedZone);
    }

    public void Redo()
    {
        createdKnot.Restore(createdBezierKnot, createdBezierKnot.TangentIn, createdBezierKnot.TangentOut);
        SingletonMonoBehaviour<ScaleManager>.instance.ScaleKnots(Singleton<CameraViewController>.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
        SingletonMonoBehaviour<ZoneManager>.instance.CheckCloseZoneButtonActiveness(assignedZone);
    }
}
