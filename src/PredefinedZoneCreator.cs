/*
 * Builds closed zones of a chosen shape and area, centred on zoneCreatePosition at a fixed spline
 * height, and rebuilds zones from saved knot data. The selected shape picks one of four builders.
 * Square, triangle and polygon compute corner positions and pass them to
 * CreateZoneWithKnotPosition, while the circle copies and offsets knots from a spline factory
 * circle. Each builder registers a PredefinedZoneCreationCommand, and the button path refreshes
 * zone mesh render priority afterwards. CreateSavedZone restores knots, the bounds flag and the
 * texture; it discards the new zone on empty input, or on an exception if no mesh was made.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Splines;

public class PredefinedZoneCreator : SingletonMonoBehaviour<PredefinedZoneCreator>
{
    public float area;
    public Vector3 zoneCreatePosition;
    public int nGonCount;
    public float createdZoneSplineHeight = 0.08f;
    ZoneShape selectedShape;
    public void CreatePredefinedZoneWithButton()
    {
        // An unrecognised shape creates nothing, but render priority is still refreshed.
        if(selectedShape == ZoneShape.Triangle)
            CreateTriangleWithArea();
        else if(selectedShape == ZoneShape.Square)
            CreateSquareWithArea();
        else if(selectedShape == ZoneShape.Polygon)
            CreatePolygonWithArea();
        else if(selectedShape == ZoneShape.Circle)
            CreateCircleWithArea();
        
        SingletonMonoBehaviour<ZoneManager>.instance.UpdateAllZoneMeshRenderPriority();
    }
    
    /// <summary>
    /// Only the x and z of each position are passed on, as 2D points. textureIndex is tested only
    /// for null, so with the default of 0 the texture manager is asked to change the zone's
    /// texture, and the index value itself is not passed.
    /// </summary>
    [CanBeNull] public Zone CreateZoneWithKnotPosition(List<Vector3> knotPosition, int? textureIndex = 0)
    {
        var zone = SingletonMonoBehaviour<ZoneManager>.instance.CreateAndReturnZone();

        foreach (var knot in knotPosition)
        {
            SingletonMonoBehaviour<ZoneKnotManager>.instance.AddKnotToZoneForPredefinedCreation(new Vector2(knot.x, knot.z), zone);
            
        }

        // The zone is closed only after every knot has been added.
        zone.CloseZoneWithoutCommand();
        
        if (textureIndex != null)
        {
            SingletonMonoBehaviour<MeshTextureManager>.instance.ChangeZoneTexture(zone);
        }
        
        zone.UpdateZoneBeziers();

        return zone;
    }
    
    public Zone CreateSavedZone(List<BezierKnot> knotPosition,int textureIndex, bool isBoundActive)
    {
        // The zone is created before the input is checked, so the empty-input path has to delete
        // it again before returning null.
        var zone = SingletonMonoBehaviour<ZoneManager>.instance.CreateAndReturnZone();
        try
        {
            if (knotPosition == null || knotPosition.Count == 0)
            {
                Debug.LogWarning("Attempted to create a zone with no knots. Skipping zone creation.");
                zone.DeleteWithoutCommand();
                return null;
            }

            zone.isBoundsActive = isBoundActive;
            int i = 0;
            
            foreach (var knot in knotPosition)
            {
                
                // Each saved knot goes both to the knot manager and to the zone's own BezierKnots
                // list.
                SingletonMonoBehaviour<ZoneKnotManager>.instance.AddKnotToSavedZone(knot, zone);

                zone.BezierKnots.Add(knot);
                i++;
            }

            // The spline is updated from the collected knots before the zone is closed and before
            // the Bezier refresh.
            zone.UpdateZoneSpline();
            zone.CloseZoneWithoutCommand();
            zone.UpdateZoneBeziers();

            // A negative index keeps the current texture; a non-negative index must fall inside
            // the texture manager's list.
            if (textureIndex >= 0 && zone.zoneMesh != null)
                zone.zoneMesh.UpdateTexture(
                        SingletonMonoBehaviour<MeshTextureManager>.instance.textures[textureIndex]);

            return zone;
        }
        catch (Exception e)
        {
            // The exception is written to the console, the zone is deleted only if its mesh was
            // never created, and the exception is then rethrown to the caller.
            Console.WriteLine(e);

            if(zone.zoneMesh == null)
                zone.DeleteWithoutCommand();
            
            throw;
        }
        
        
    }

    [ContextMenu("Create Square")]
    public void CreateSquareWithArea()
    {
        var knotPositions = new List<Vector3>();
        // For example, an area of 16 gives a side of 4, so the corners sit 2 units either side of
        // the centre in both x and z.
        float sideLength = Mathf.Sqrt(area);
        
        
        // Corners are added top-left, top-right, bottom-right, bottom-left, with +z as top.
        knotPositions.Add(new Vector3(zoneCreatePosition.x - sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z + sideLength / 2));
        knotPositions.Add(new Vector3(zoneCreatePosition.x + sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z + sideLength / 2));
        knotPositions.Add(new Vector3(zoneCreatePosition.x + sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z - sideLength / 2));
        knotPositions.Add(new Vector3(zoneCreatePosition.x - sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z - sideLength / 2));
        
        
        
        var createdZone = CreateZoneWithKnotPosition(knotPositions);
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new PredefinedZoneCreationCommand(createdZone));
        
        
        
    }

    [ContextMenu("Create Triangle")]
    public void CreateTriangleWithArea()
    {
        var knotPositions = new List<Vector3>();
        // An equilateral triangle's area is sqrt(3)/4 times the side squared, solved here for the
        // side; an area of sqrt(3) gives a side of 2 and a height of sqrt(3).
        float sideLength = Mathf.Sqrt(4 * area / Mathf.Sqrt(3));
        float height = sideLength * Mathf.Sqrt(3) / 2; // Height of the equilateral triangle
        
        
        // The centroid lies a third of the height above the base, so relative to the centre the
        // base sits at -height/3 and the apex at +2·height/3.
        var v1 = new Vector3(zoneCreatePosition.x - sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z - height / 3);
        var v2 = new Vector3(zoneCreatePosition.x + sideLength / 2, createdZoneSplineHeight, zoneCreatePosition.z - height / 3);
        var v3 = new Vector3(zoneCreatePosition.x, createdZoneSplineHeight, zoneCreatePosition.z + 2 * height / 3);
        // The corners are added as base-left, apex, base-right, which turns in the same direction
        // as the square's corner order.
        knotPositions.Add(v1);
        knotPositions.Add(v3);
        knotPositions.Add(v2);
        
        
        
        var zone = CreateZoneWithKnotPosition(knotPositions);


        // This runs UpdateZoneBeziers a second time, after the call inside
        // CreateZoneWithKnotPosition.
        zone.UpdateZoneBeziers();
        
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new PredefinedZoneCreationCommand(zone));
        
    }
    
    [ContextMenu("Create Polygon")]
    public void CreatePolygonWithArea()
    {
        // Fewer than three sides cannot form a polygon, so nothing is created and the division
        // below is never reached with zero.
        if(nGonCount < 3)
            return;
        var knotPositions = new List<Vector3>();
        float angle = 360f / nGonCount; // Central angle of each sector
        float angleInRadians = Mathf.Deg2Rad * angle;
        // A regular n-gon is n triangles each of area r²·sin(angle)/2, solved here for r; with 4
        // sides and an area of 2, the angle is 90° and r is 1.
        float radius = Mathf.Sqrt(2 * area / (nGonCount * Mathf.Sin(angleInRadians)));

        for (int i = 0; i < nGonCount; i++)
        {
            // Starting at 90° puts the first vertex on +z, and subtracting i·angle steps the
            // vertices towards +x, in the same turning direction as the square.
            float currentAngle = (90 - i * angle) * Mathf.Deg2Rad;
            float x = zoneCreatePosition.x + radius * Mathf.Cos(currentAngle);
            float z = zoneCreatePosition.z + radius * Mathf.Sin(currentAngle);
            knotPositions.Add(new Vector3(x, createdZoneSplineHeight, z));
        }

        var createdZone = CreateZoneWithKnotPosition(knotPositions);

        createdZone.UpdateZoneBeziers();
        
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new PredefinedZoneCreationCommand(createdZone));
    }
    
    [ContextMenu("Create Circle")]
    public void CreateCircleWithArea()
    {
        // The radius comes from area = π·r², so an area of π gives a radius of 1.
        var circle = SplineFactory.CreateCircle(Mathf.Sqrt(area/Mathf.PI));
        var zone = SingletonMonoBehaviour<ZoneManager>.instance.CreateAndReturnZone();
        int i = 0;
        foreach (var knot in circle.ToArray())
        {
            // Each factory knot is offset by the create position in x and z and registered as a 2D
            // point, then spline slot i is overwritten at the fixed height, keeping the factory
            // tangents and rotation.
            SingletonMonoBehaviour<ZoneKnotManager>.instance.AddKnotToZoneForPredefinedCreation(new Vector2(knot.Position.x + zoneCreatePosition.x, knot.Position.z + zoneCreatePosition.z), zone);
            var offsetKnot = new BezierKnot(
                new Unity.Mathematics.float3(knot.Position.x + zoneCreatePosition.x, createdZoneSplineHeight,
                    knot.Position.z + zoneCreatePosition.z), knot.TangentIn, knot.TangentOut,
                knot.Rotation);
            zone.zoneSplineContainer.Spline[i] = offsetKnot;
            zone.BezierKnots.Add(offsetKnot);
            i++;
        }

        // The extrusion is rebuilt after the knots are replaced and before the zone is closed.
        zone.zoneSplineExtrude.Rebuild();
        zone.CloseZoneWithoutCommand();
        // Unlike the other shapes, the command here is added before the final Bezier refresh.
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new PredefinedZoneCreationCommand(zone));
        zone.UpdateZoneBeziers();
        
    }
    
    
    
    public void setSelectedShape(ZoneShape shape)
    {
        selectedShape = shape;
    }
    
    public void SetArea(float area)
    {
        this.area = area;
    }
    
    public void SetNGonCount(int nGonCount)
    {
        this.nGonCount = nGonCount;
    }

    public ZoneShape GetSelectedShape()
    {
        return selectedShape;
    }
    
}
