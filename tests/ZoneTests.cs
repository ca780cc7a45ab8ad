// The scene-based part's zone jobs, driven through ZoneScene (the part's scene as it placed its objects):
// clicks on the ground and on knots, edges and handles through the editing camera, the zone list's buttons, keys.
using System.Linq;
using UnityEngine;
using Xunit;

public class ZoneTests
{
    static ZoneManager Zones => ZoneScene.Zones;

    // The corners of an axis-aligned rectangle on the ground, counter-clockwise from (x0, z0).
    static Vector3[] Rect(float x0, float z0, float x1, float z1) =>
        new[] { new Vector3(x0, 0, z0), new Vector3(x1, 0, z0), new Vector3(x1, 0, z1), new Vector3(x0, 0, z1) };

    static Vector3[] Knots(Zone zone) => zone.zoneKnots.OrderBy(k => k.Key).Select(k => k.Value.transform.position).ToArray();

    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void ClicksOnTheGroundDrawAZoneThatClosesAndReopens()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(false, Rect(-5, -5, 5, 5).Take(3).ToArray());

        Assert.False(zone.isClosed);
        Near(new Vector3(5, 0.08f, 5), zone.zoneKnots[2].transform.position);
        Assert.Equal(3, zone.zoneSplineContainer.Spline.Count);
        Assert.True(zone.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        Assert.Contains("Button #CloseZone", ZoneScene.Ui());

        scene.Click(new Vector3(-5, 0, 5));
        Harness.Run("click CloseZone");
        Assert.True(zone.isClosed && zone.zoneSplineContainer.Spline.Closed);
        Assert.Equal(100f, zone.zoneMesh.area, 2);
        Assert.Equal(4, zone.ZoneEdges.Count);
        Assert.DoesNotContain("Button #CloseZone", ZoneScene.Ui());

        // Reopened (the close undone), it takes more knots and closes again with Enter.
        Harness.Run("key Ctrl+Z");
        Assert.False(zone.isClosed || zone.zoneMesh.gameObject.activeSelf || zone.zoneSplineContainer.Spline.Closed);
        scene.Click(new Vector3(-8, 0, 0));
        Harness.Run("key Return");
        Assert.True(zone.isClosed);
        Assert.Equal(5, zone.zoneKnots.Count);
        Assert.Equal(115f, zone.zoneMesh.area, 2);
    }

    [Fact]
    public void ClicksSelectZonesKnotsTangentsAndEdgesAndThePanelShowsTheSelectedArea()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone a = scene.Draw(true, Rect(-10, -4, -2, 4));
        Zone b = scene.Draw(true, Rect(2, -5, 12, 5));
        Assert.Contains("TextMeshProUGUI #SelectedZoneArea \"164.0 m2\"", ZoneScene.Ui());

        scene.Click(new Vector3(-6, 0, 0));
        Assert.False(a.isSelected);
        Assert.Equal(new[] { b }, Zones.selectedZones);
        Assert.Contains("\"100.0 m2\"", ZoneScene.Ui());

        // The pointer over a knot highlights it (Unity's OnMouseEnter / OnMouseExit).
        Color KnotColour() => b.zoneKnots[0].GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
        Harness.Run(ZoneScene.Line("mouse", scene.ScreenOf(new Vector3(2, 0, -5))), "frames 1");
        Assert.Equal(Color.yellow, KnotColour());
        Harness.Run(ZoneScene.Line("mouse", scene.ScreenOf(new Vector3(4, 0, -2))), "frames 1");
        Assert.Equal(Color.white, KnotColour());

        scene.Click(new Vector3(2, 0, -5));
        Assert.Equal(Color.red, KnotColour());
        Assert.Equal(b.zoneKnots[0], Assert.Single(ZoneKnotManager.instance.selectedKnots));
        Assert.Contains("GameObject #KnotSelection", ZoneScene.Ui());

        // The knot's Out handle sits above the middle of the edge to the next knot.
        scene.Click(new Vector3(7, 0, -5));
        Assert.Equal(b.zoneKnots[0].tangentOut, ZoneKnotTangentGizmoController.instance.selectedZoneTangentKnot);
        Assert.Contains("Button #ResetTangent", ZoneScene.Ui());

        scene.Click(new Vector3(12, 0, 0));
        scene.Click(new Vector3(7, 0, 5));
        Assert.Equal(2, ZoneEdgeManager.instance.selectedEdges.Count);
        Assert.Empty(ZoneKnotManager.instance.selectedKnots);

        Harness.Run("click Zone0");
        Assert.True(a.isSelected);
        Assert.Empty(ZoneEdgeManager.instance.selectedEdges);

        // A mouse press on a zone's list button acts on the button alone, not also on the knot drawn behind it
        // (the list grows downwards, so after d the Zone0 button covers c's first knot).
        Zone c = scene.Draw(true, new Vector3(-25.5f, 0, 13.5f), new Vector3(-18, 0, 13.5f), new Vector3(-18, 0, 8));
        Zone d = scene.Draw(true, Rect(2, 8, 6, 12));
        scene.Click(new Vector3(-25.5f, 0, 13.5f));
        Assert.False(a.isSelected);
        Assert.True(b.isSelected && c.isSelected && d.isSelected);
    }

    [Fact]
    public void TheGizmoMovesAndTurnsZonesAndSnapsThemToANeighbourEachAsOneUndoStep()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone a = scene.Draw(true, Rect(-10, -4, -2, 3));
        Zone b = scene.Draw(true, Rect(2, -5, 12, 5));
        scene.Click(new Vector3(-6, 0, 0));
        int steps = ZoneScene.Commands.UndoCount;

        // The position handle's X arrow (handle scale 3) runs from the zone's centre.
        scene.Drag(new Vector3(9, 0.1f, 0), new Vector3(12, 0.1f, 0));
        Near(new Vector3(15, 0.08f, -5), Knots(b)[1]);
        Assert.Equal(steps + 1, ZoneScene.Commands.UndoCount);

        // The rotation ring (radius 3 about the centre), a quarter turn.
        scene.Drag(new Vector3(10 + 2.12f, 0, 2.12f), new Vector3(10 - 2.12f, 0, 2.12f));
        Near(new Vector3(15, 0.08f, -5), Knots(b)[0]);
        Assert.Equal(steps + 2, ZoneScene.Commands.UndoCount);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(5, 0.08f, -5), Knots(b)[0]);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(2, 0.08f, -5), Knots(b)[0]);

        // With snapping on, A dragged towards B lines up with B's nearest corner when released.
        Harness.Run("click ZoneSnap");
        scene.Click(new Vector3(4, 0, -3));
        scene.Click(new Vector3(-9, 0, -3));
        scene.Drag(new Vector3(-4, 0.1f, -0.5f), new Vector3(-3, 0.1f, -0.5f));
        Near(new Vector3(-1, 0.08f, -5), Knots(a)[1]);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(-2, 0.08f, -4), Knots(a)[1]);
    }

    [Fact]
    public void KnotsMoveWithTheirGizmoAndAreDeletedAddedAndInserted()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(true, Rect(2, -5, 12, 5));
        scene.Click(new Vector3(12, 0, 5));
        scene.Drag(new Vector3(14, 0.1f, 5), new Vector3(16, 0.1f, 5));
        Near(new Vector3(14, 0.08f, 5), Knots(zone)[2]);
        Near(new Vector3(14, 0.08f, 5), zone.zoneSplineContainer.Spline[2].Position);
        Assert.Equal(110f, zone.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(12, 0.08f, 5), Knots(zone)[2]);
        Harness.Run("key Ctrl+Y");

        Harness.Run("click DeleteKnots");
        Assert.Equal(3, zone.zoneSplineContainer.Spline.Count);
        Assert.Equal(50f, zone.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(110f, zone.zoneMesh.area, 2);

        // Add Knot appends a knot six units along +Z from the last one.
        Harness.Run("click AddKnot");
        Near(new Vector3(2, 0.08f, 11), Knots(zone)[4]);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(4, zone.zoneKnots.Count);

        // With the insert-knot toggle on, a click on an edge inserts a knot at the clicked point.
        Harness.Run("click InsertKnot");
        scene.Click(new Vector3(7, 0, -5.2f));
        Near(new Vector3(7, 0.08f, -5.2f), Knots(zone)[1]);
        Assert.Equal(111f, zone.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(110f, zone.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Y");
        Assert.Equal(5, zone.zoneSplineContainer.Spline.Count);
    }

    [Fact]
    public void EdgesMoveWithTheirGizmoTakeATypedLengthAndShowTheirLengths()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(true, Rect(2, -5, 12, 5));
        Harness.Run("click DisplayLength");
        Assert.All(zone.ZoneEdges.Values, e => Assert.True(e.distanceText.gameObject.activeSelf && e.distanceText.text == "10.00"));

        scene.Click(new Vector3(12, 0, 0));
        scene.Drag(new Vector3(14, 0.1f, 0), new Vector3(16, 0.1f, 0));
        Near(new Vector3(14, 0.08f, -5), Knots(zone)[1]);
        Near(new Vector3(14, 0.08f, 5), Knots(zone)[2]);
        Assert.Equal(new[] { "10.00", "10.00", "12.00", "12.00" }, zone.ZoneEdges.Values.Select(e => e.distanceText.text).OrderBy(t => t));
        Harness.Run("key Ctrl+Z");
        Assert.Equal(100f, zone.zoneMesh.area, 2);

        // The edge is deselected by the undo: picked again, it gets 6 m, both ends moving (mode "Both").
        scene.Click(new Vector3(12, 0, 0));
        Harness.Run("type EdgeLength 6", "type KnotMovementType Both", "click ChangeLength");
        Near(new Vector3(12, 0.08f, -3), Knots(zone)[1]);
        Near(new Vector3(12, 0.08f, 3), Knots(zone)[2]);
        Assert.Equal(80f, zone.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(12, 0.08f, -5), Knots(zone)[1]);

        // With the top edge added to the selection, the two edges (sharing a corner) are dragged together from
        // the gizmo at their middle: each of their three knots moves once.
        scene.Click(new Vector3(7, 0, 5));
        scene.Drag(new Vector3(11.5f, 0.1f, 2.5f), new Vector3(13.5f, 0.1f, 2.5f));
        Near(new Vector3(14, 0.08f, -5), Knots(zone)[1]);
        Near(new Vector3(14, 0.08f, 5), Knots(zone)[2]);
        Near(new Vector3(4, 0.08f, 5), Knots(zone)[3]);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(12, 0.08f, -5), Knots(zone)[1]);
        Near(new Vector3(12, 0.08f, 5), Knots(zone)[2]);
        Near(new Vector3(2, 0.08f, 5), Knots(zone)[3]);
        Harness.Run("key Ctrl+Y");
        Near(new Vector3(14, 0.08f, 5), Knots(zone)[2]);
        Near(new Vector3(4, 0.08f, 5), Knots(zone)[3]);
    }

    [Fact]
    public void ACurveHandleDraggedBendsTheOutlineAndResetStraightensIt()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(true, Rect(2, -5, 12, 5));
        scene.Click(new Vector3(2, 0, -5));
        scene.Click(new Vector3(7, 0, -5));
        ZoneEdge bent = zone.zoneKnots[0].tangentOutEdge;

        // The handle's gizmo Z arrow, dragged 3 m outwards: the knot's Out tangent grows twice that.
        scene.Drag(new Vector3(7, 2.1f, -3), new Vector3(7, 2.1f, -6));
        Near(new Vector3(0, 0, -6), zone.zoneSplineContainer.Spline[0].TangentOut);
        Assert.True(zone.zoneMesh.area > 110f);
        Assert.False(bent.gameObject.activeSelf);
        Harness.Run("key Ctrl+Z");
        Near(Vector3.zero, zone.zoneSplineContainer.Spline[0].TangentOut);
        Assert.True(bent.gameObject.activeSelf);
        Harness.Run("key Ctrl+Y");

        Harness.Run("click ResetTangent");
        Near(Vector3.zero, zone.zoneSplineContainer.Spline[0].TangentOut);
        Assert.Equal(100f, zone.zoneMesh.area, 2);
        Assert.True(bent.gameObject.activeSelf);
        Harness.Run("key Ctrl+Z");
        Near(new Vector3(0, 0, -6), zone.zoneSplineContainer.Spline[0].TangentOut);
    }

    // A left-button drag of a uGUI element to a point the callback gives once the drag has begun (the list re-stacks).
    static void DragUi(GameObject item, System.Func<Vector2> to)
    {
        Vector2 from = ZoneScene.ScreenOf(item);
        Harness.Run(ZoneScene.Line("mouse", from), "down", ZoneScene.Line("mouse", from + new Vector2(0, 20)));
        Harness.Run(ZoneScene.Line("mouse", to()), "up", "frames 1");
    }

    static string[] ListOrder(Transform list) =>
        Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i)).Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

    [Fact]
    public void TheZoneListKeepsAButtonPerZoneInGroupsRenamedAndOrderedByDragging()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone a = scene.Draw(true, Rect(-10, -4, -2, 4));
        Zone b = scene.Draw(true, Rect(2, -5, 12, 5));
        Zone c = scene.Draw(true, Rect(2, 8, 12, 12));
        Assert.Equal(new[] { "Zone2", "Zone1", "Zone0" }, ListOrder(scene.List));

        // Rename (the bottom entry's button is drawn on top, so its Rename is the one clicked).
        Harness.Run("click RenameZone", "type ZoneNameInput Sandpit", "click ApplyZoneName");
        Assert.Equal("Sandpit", a.zoneName);
        Assert.Contains("Button #Zone0 \"Sandpit\"", ZoneScene.Ui());

        // Dragged to the top of the list, A's zone mesh is drawn first.
        DragUi(a.zoneButton.gameObject, () => ZoneScene.ScreenOf(c.zoneButton.gameObject) + new Vector2(0, 5));
        Assert.Equal(new[] { "Zone0", "Zone2", "Zone1" }, ListOrder(scene.List));
        Assert.True(a.zoneMesh.meshMaterial.renderQueue < b.zoneMesh.meshMaterial.renderQueue);

        // Ctrl+G groups the selected zones (A clicked off first); the group's + Zone draws a new zone in it.
        scene.Click(new Vector3(-8, 0, -2));
        Harness.Run("key Ctrl+G");
        ZoneButtonGroup group = Assert.Single(ZoneGroupManager.instance.zoneButtonGroups);
        Assert.Equal(new[] { b, c }, group.zones.OrderBy(z => z.zoneId));
        Harness.Run("click AddZoneToGroup");
        Zone d = Zones.lastSelectedZone;
        scene.Click(new Vector3(-10, 0, 8)); scene.Click(new Vector3(-4, 0, 8)); scene.Click(new Vector3(-4, 0, 12));
        Harness.Run("key Return");
        Assert.Contains(d, group.zones);
        Assert.True(d.isClosed);

        // A dropped on the group's header joins it; Ungroup takes a zone out again.
        DragUi(a.zoneButton.gameObject, () => ZoneScene.ScreenOf(group.gameObject));
        Assert.Equal(4, group.zones.Count);
        Assert.Equal(group.groupParent, a.zoneButton.transform.parent);
        Harness.Run("click RemoveFromGroup");
        Assert.Equal(3, group.zones.Count);

        Harness.Run("click RenameGroup", "type GroupNameInput Play", "click ApplyGroupName");
        Assert.Contains("Button #GroupButton \"Play\"", ZoneScene.Ui());

        Harness.Run("click DeleteGroup");
        Assert.Empty(ZoneGroupManager.instance.zoneButtonGroups);
        Assert.Single(Zones.createdZones);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(4, Zones.createdZones.Count);
        Assert.Equal(3, group.zones.Count);
    }

    [Fact]
    public void DeleteRemovesAndCtrlDDuplicatesTheSelectedZonesAndGroupsUndoably()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone a = scene.Draw(true, Rect(-10, -4, -2, 4));
        Zone b = scene.Draw(true, Rect(2, -5, 12, 5));
        scene.Click(new Vector3(4, 0, -3));

        // Ctrl+D: a copy of A on the same spot, listed as a new zone; undo takes it away, redo brings it back.
        Harness.Run("key Ctrl+D", "frames 1");
        Zone copy = Zones.createdZones.Values.Single(z => z != a && z != b);
        Assert.Equal(Knots(a), Knots(copy));
        Assert.True(copy.isClosed);
        Assert.Equal(64f, copy.zoneMesh.area, 2);
        Harness.Run("key Ctrl+Z");
        Assert.False(copy.gameObject.activeSelf || copy.zoneButton.gameObject.activeSelf);
        Harness.Run("key Ctrl+Y");
        Assert.True(copy.gameObject.activeSelf && copy.zoneButton.gameObject.activeSelf);

        // Delete: the selected zone (the restored copy) and its list button go; undo restores both.
        Harness.Run("key Delete");
        Assert.False(Zones.createdZones.ContainsValue(copy) || copy.zoneButton.gameObject.activeSelf);
        Harness.Run("key Ctrl+Z");
        Assert.True(Zones.createdZones.ContainsValue(copy) && copy.zoneButton.gameObject.activeSelf);

        // The three zones grouped and the group selected through its button: Ctrl+D copies it with its zones,
        // Delete removes the copy (selected after copying) with them.
        Harness.Run("click Zone0", "click Zone1", "key Ctrl+G", "click GroupButton");
        ZoneButtonGroup group = Assert.Single(ZoneGroupManager.instance.zoneButtonGroups);
        Harness.Run("key Ctrl+D", "frames 1");
        ZoneButtonGroup groupCopy = ZoneGroupManager.instance.zoneButtonGroups.Single(g => g != group);
        Assert.Equal(3, group.zones.Count);
        Assert.Equal(3, groupCopy.zones.Count);
        Assert.Equal(6, Zones.createdZones.Count);
        Harness.Run("key Delete");
        Assert.Equal(new[] { group }, ZoneGroupManager.instance.zoneButtonGroups);
        Assert.Equal(3, Zones.createdZones.Count);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(6, Zones.createdZones.Count);
    }

    [Fact]
    public void UndoAndRedoStepThroughTheCommandsAndTheUndoButtonFollows()
    {
        ZoneScene scene = ZoneScene.Start();
        Assert.Contains("Button #Undo \"Undo\" (disabled)", ZoneScene.Ui());
        Zone zone = scene.Draw(false, Rect(-5, -5, 5, 5).Take(3).ToArray());
        Assert.Contains("Button #Undo \"Undo\"\n", ZoneScene.Ui());

        Harness.Run("click Undo");
        Assert.Equal(2, zone.zoneSplineContainer.Spline.Count);
        Harness.Run("key Ctrl+Z");
        Assert.Single(zone.zoneKnots);
        Harness.Run("key Ctrl+Y", "key Ctrl+Y");
        Assert.Equal(3, zone.zoneKnots.Count);
        Near(new Vector3(5, 0.08f, 5), Knots(zone)[2]);

        Harness.Run("key Ctrl+Z", "key Ctrl+Z", "key Ctrl+Z");
        Assert.Empty(zone.zoneKnots);
        Assert.Contains("Button #Undo \"Undo\" (disabled)", ZoneScene.Ui());
        Harness.Run("key Ctrl+Y");
        Assert.Single(zone.zoneKnots);

        // A new step drops what could still be redone.
        scene.Click(new Vector3(0, 0, 8));
        Harness.Run("key Ctrl+Y");
        Assert.Equal(2, zone.zoneKnots.Count);
        Assert.Equal(0, ZoneScene.Commands.RedoCount);
    }

    [Fact]
    public void BoundsToggleBuildsTheWallsAndZoomingResizesKnotsEdgesAndTheOutline()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(true, Rect(-5, -5, 5, 5));
        Harness.Run("click ZoneBounds");
        MeshCollider wall = zone.zoneMeshBound.GetComponent<MeshCollider>();
        Assert.True(zone.isBoundsActive && wall.enabled);
        Bounds walls = zone.zoneMeshBound.GetComponent<MeshFilter>().sharedMesh.bounds;
        Assert.Equal(1.08f, walls.max.y, 3);
        Assert.Equal(10.2f, walls.size.x, 1);
        Harness.Run("click ZoneBounds");
        Assert.False(zone.isBoundsActive || wall.enabled);

        // Zooming out with the wheel (the camera samples it every 0.1 s): sizes follow the lens.
        Harness.Run("mouse 960 540");
        for (int i = 0; i < 14; i++)
            Harness.Run("scroll -0.5");
        float size = scene.OrthoCam.m_Lens.OrthographicSize;
        Assert.True(size > 20f);
        Assert.Equal(size / 14f, zone.zoneKnots[0].transform.localScale.x, 3);
        Assert.Equal(size / 28f, zone.ZoneEdges[0].transform.localScale.x, 3);
        Assert.Equal(size / 75f, zone.zoneSplineExtrude.Radius, 3);
        Assert.Equal(size / 5f, zone.zoneKnots[0].selectionOutline.OutlineWidth, 3);
        Assert.Equal(size, scene.Camera.orthographicSize, 3);
    }

    [Fact]
    public void EachShapeButtonMakesAClosedZoneOfTheTypedArea()
    {
        ZoneScene scene = ZoneScene.Start();
        foreach ((string shape, float area, int knots) in new[] { ("Square", 64f, 4), ("Triangle", 30f, 3), ("Polygon", 50f, 6), ("Circle", 78.54f, 4) })
        {
            string field = shape == "Polygon" ? "PolygonArea" : "ShapeArea";
            string areaText = area.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Harness.Run($"click {shape}", $"type {field} {areaText}", "type PolygonSides 6", shape == "Polygon" ? "click CreatePolygon" : "click CreateShape");

            Zone zone = Assert.Single(Zones.createdZones.Values);
            Assert.True(zone.isClosed);
            Assert.Equal(knots, zone.zoneSplineContainer.Spline.Count);
            // The circle's curves are filled through 12 points each: its area comes out 0.3% short.
            Assert.InRange(zone.zoneMesh.area, area * 0.996f, area * 1.0001f);
            Assert.Equal(0f, zone.zoneMesh.meshFilter.sharedMesh.bounds.center.x, 2);
            Harness.Run("key Ctrl+Z");
            Assert.Empty(Zones.createdZones);
        }
    }

    [Fact]
    public void BooleanButtonsJoinCutOrIntersectTheTwoSelectedZonesUndoably()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone a = scene.Draw(true, Rect(-6, -4, 2, 4));
        Zone b = scene.Draw(true, Rect(-2, -2, 6, 2));
        Vector3 onA = new Vector3(-5, 0, 3), onB = new Vector3(5, 0, 1.5f);
        scene.Click(onA);
        scene.Click(onB);

        // The first zone selected is the main one, the operation runs when the second is selected; it replaces the
        // main zone (and the second too with "Delete Originals" on). Both ways round it is one undo step.
        float Run(string operation, bool deleteBoth)
        {
            scene.Click(onA);
            Harness.Run($"click {operation}");
            if (deleteBoth)
                Harness.Run("click DeleteOrigins");
            scene.Click(onB);
            Zone result = Zones.createdZones.Values.Single(z => z != a && z != b);
            Assert.True(result.isClosed);
            Assert.False(Zones.createdZones.ContainsValue(a));
            Assert.Equal(!deleteBoth, Zones.createdZones.ContainsValue(b));
            Harness.Run("key Ctrl+Z");
            Assert.False(result.gameObject.activeSelf);
            Assert.True(Zones.createdZones.ContainsValue(a) && Zones.createdZones.ContainsValue(b));
            scene.Click(onA);
            scene.Click(onB);
            return result.zoneMesh.area;
        }

        // Each outline goes to Clipper as 11 evenly spaced points, which cut off corners the samples miss.
        Assert.InRange(Run("Union", false), 75f, 80f);
        Assert.InRange(Run("Difference", false), 44f, 48f);
        Assert.InRange(Run("Intersection", true), 15f, 16f);

        // The stand-alone tool (SplineBooleanOperations, through its extension methods) samples the outlines curve by
        // curve, so the corners are kept; its result container stands between the two, the knots in its local space.
        var joined = a.zoneSplineContainer.Union(b.zoneSplineContainer);
        Vector3[] union = joined.Spline.Select(k => joined.transform.TransformPoint(k.Position)).ToArray();
        Assert.Equal(8, union.Length);
        foreach (Vector3 corner in Rect(-6, -4, 2, 4).Where(p => p.x < 0).Concat(Rect(-2, -2, 6, 2).Where(p => p.x > 0)).Concat(new[] { new Vector3(2, 0, -2), new Vector3(2, 0, 2), new Vector3(2, 0, -4), new Vector3(2, 0, 4) }))
            Assert.Contains(union, k => Vector3.Distance(k, corner + new Vector3(0, 0.08f, 0)) < 1e-3f);
        var offset = new GameObject("Offset").AddComponent<UnityEngine.Splines.SplineContainer>();
        new GameObject("Tool").AddComponent<SplineBooleanOperations>().OffsetSpline(b.zoneSplineContainer, 1f, offset);
        Assert.All(offset.Spline, k => Assert.InRange(new Vector2(Mathf.Max(-2 - k.Position.x, 0, k.Position.x - 6), Mathf.Max(-2 - k.Position.z, 0, k.Position.z - 2)).magnitude, 0.95f, 1.05f));
    }

    [Fact]
    public void TheTextureDropdownDressesTheSelectedZoneAndAnImportedPdfPageBecomesATexture()
    {
        ZoneScene scene = ZoneScene.Start();
        Zone zone = scene.Draw(true, Rect(-5, -5, 5, 5));
        Texture BaseMap() => zone.zoneMesh.meshMaterial.GetTexture("_BaseMap");
        Assert.Equal("Grass", zone.zoneMesh.currentTexture.textureName);
        Assert.Equal("Grass", BaseMap().name);

        Harness.Run("type ZoneTexture Rubber");
        Assert.Equal("Rubber", BaseMap().name);

        // Outside WebGL the import takes the code's editor path: a 512x512 test page joins the dropdown.
        Harness.Run("click ImportPDF");
        Assert.Contains("TMP_Dropdown #ZoneTexture = \"Rubber\" [1/3]", ZoneScene.Ui());
        Assert.DoesNotContain("#PdfProgress", ZoneScene.Ui());
        Harness.Run("type ZoneTexture Test_PDF_Texture");
        Assert.Equal("Test_PDF_Texture", zone.zoneMesh.currentTexture.textureName);
        Assert.Equal(512, BaseMap().width);
    }

    [Fact]
    public void TheAngleToggleAnnotatesTheSelectedKnotsCornerWithAnArcThatGrowsWhenHovered()
    {
        ZoneScene scene = ZoneScene.Start();
        scene.Draw(true, new Vector3(-4, 0, -3), new Vector3(4, 0, -3), new Vector3(-4, 0, 3));
        AngleAnnotationPrefab annotation = ShowDistanceBetweenPoints.instance.angleAnnotationPrefab;
        LineRenderer arc = annotation.angleArcLineRenderer;
        scene.Click(new Vector3(4, 0, -3));
        Harness.Run("click ShowAngle");
        Assert.True(arc.enabled && annotation.angleTextParent.activeSelf);
        Assert.Equal(" 36.87\u00b0", annotation.angleText.text);
        // The arc (radius 15 at this zoom) runs from the arm towards one neighbour to the arm towards the other.
        Near(new Vector3(-11, 0.09f, -3), arc.GetPosition(0));
        Near(new Vector3(-8, 0.09f, 6), arc.GetPosition(20));

        scene.Click(new Vector3(4, 0, -3));
        scene.Click(new Vector3(-4, 0, 3));
        Assert.Equal(" 53.13\u00b0", annotation.angleText.text);

        // Zoomed in to half the lens size, the arc is half as wide.
        Harness.Run("mouse 960 540");
        for (int i = 0; i < 14; i++)
            Harness.Run("scroll 0.5");
        Assert.Equal(10f, scene.OrthoCam.m_Lens.OrthographicSize);
        Near(new Vector3(2, 0.09f, -1.5f), arc.GetPosition(0));

        Harness.Run(ZoneScene.Line("mouse", scene.ScreenOf(annotation.angleTextCanvas.transform.position)), "wait 0.6");
        Assert.Equal(3f, arc.startWidth);
        Harness.Run("mouse 960 540", "wait 0.6");
        Assert.Equal(1f, arc.startWidth);

        Harness.Run("click ShowAngle");
        Assert.False(arc.enabled || annotation.angleTextParent.activeSelf);
    }
}
