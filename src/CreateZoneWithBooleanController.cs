/*
 * Turns the boolean result held in its spline container into a new zone. It passes along the
 * texture index, button group and name that SplineBooleanManager stored earlier.
 * CreateZoneWithBooleanAndReturn copies the knots of the first spline and hands them to
 * PredefinedZoneCreator. It then resets the boolean manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

public class CreateZoneWithBooleanController : SingletonMonoBehaviour<CreateZoneWithBooleanController>
{
    public GameObject knot;
    public SplineContainer container;
    public SplineExtrude extrude;
    private List<BezierKnot> bezierKnots = new List<BezierKnot>();
    public ZoneButtonGroup createdZoneButtonGroup;
    public int createdZoneTextureIndex;
    public string createdZoneName; 

    public Zone CreateZoneWithBooleanAndReturn()
    {
        // The list is a reused field, so it is cleared before each copy.
        bezierKnots.Clear();

        foreach (BezierKnot knot in container.Spline)
        {
            bezierKnots.Add(knot);
        }

        Zone createdZone = CreateZoneWithBeziers(bezierKnots, createdZoneTextureIndex, false);
        if (createdZoneButtonGroup != null)
        {
            createdZoneButtonGroup.AddZoneToGroup(createdZone);
        }

        // Only a name other than the empty string replaces the zone's own name.
        if (createdZoneName != string.Empty) 
        {
            createdZone.ChangeName(createdZoneName);
        }

        SplineBooleanManager.instance.Reset();
        // Only the group is cleared, so a later call adds nothing to the old group; the texture
        // index and name keep their last values.
        createdZoneButtonGroup = null;
        return createdZone;
    }

    public Zone CreateZoneWithBeziers(List<BezierKnot> bezierKnots, int textureIndex, bool isBoundActive)
    {
        return PredefinedZoneCreator.instance.CreateSavedZone(bezierKnots, textureIndex, isBoundActive);
    }
    /// <summary>
    /// Spawns a copy of the knot prefab at each knot of the first spline, then builds a mesh from
    /// the container.
    /// </summary>
    public void VisualTest()
    {
        foreach (BezierKnot knot in container.Splines[0])
        {
            GameObject gameObject = Instantiate(this.knot, Vector3.zero, Quaternion.identity);
            gameObject.transform.position = knot.Position;
        }

        ZoneMeshManager.instance.CreateMesh(container, extrude, gameObject);
    }



}
