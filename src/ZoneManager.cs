// Creates the zones (the only place that does) and keeps the zone lists: every created zone by id, the
// selected zones, the zone being drawn, the outline width and the render order of the zone meshes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

public class ZoneManager : SingletonMonoBehaviour<ZoneManager>
{
    [SerializeField] private GameObject zonePrefab;
    // Layers the drawing click may hit, for zones built without a prefab.
    public LayerMask zoneMask = ~0;

    public Dictionary<int, Zone> createdZones = new Dictionary<int, Zone>();
    public List<Zone> selectedZones = new List<Zone>();
    public Zone lastSelectedZone;

    public int createdZoneIndex;
    public int queueIndex;
    public int nonClosedSelectedZoneCount;
    public float outlineWidth = 0.1f;
    public bool canZoneBeSelected = true;
    public bool isZoneSnapActive;

    public UnityEvent onZoneSelected = new UnityEvent();
    public UnityEvent onZoneDeselected = new UnityEvent();

    #region Creation
    public Zone CreateAndReturnZone()
    {
        return SpawnZone(null, null);
    }

    public void CreateZoneWithoutReturn()
    {
        SpawnZone(null, null);
    }

    public void CreateZoneWithGroup(ZoneButtonGroup zoneButtonGroup)
    {
        SpawnZone(zoneButtonGroup, null);
    }

    // The copy takes the source's place (its spline is copied in the source's local space) and its group.
    public Zone CreateAndReturnZoneForDuplicate(Zone sourceZone)
    {
        Zone zone = SpawnZone(sourceZone.zoneButtonGroup, sourceZone.transform);
        zone.ChangeName(sourceZone.zoneName);
        return zone;
    }

    private Zone SpawnZone(ZoneButtonGroup zoneButtonGroup, Transform placeOf)
    {
        // Zone.Awake takes createdZoneIndex as its id.
        Zone zone = zonePrefab != null ? Instantiate(zonePrefab).GetComponent<Zone>() : BuildZone();
        createdZoneIndex++;
        zone.gameObject.name = "Zone" + zone.zoneId;
        if (placeOf != null)
        {
            zone.transform.position = placeOf.position;
            zone.transform.rotation = placeOf.rotation;
        }

        zone.zoneButtonGroup = zoneButtonGroup;
        // InitilizeZone runs before the zone is listed: its priority is the count of the zones before it, and
        // it selects the new (open) zone, which a listed open zone would refuse as drawing.
        zone.InitilizeZone();
        createdZones[zone.zoneId] = zone;
        if (zoneButtonGroup != null)
        {
            // Joins the group the way a dropped zone does, so its list button knows the group too.
            zoneButtonGroup.AddZoneToGroup(zone);
        }
        CheckIsDrawingOrNot();
        return zone;
    }

    private Zone BuildZone()
    {
        GameObject zoneObject = new GameObject("Zone");
        SplineContainer container = zoneObject.AddComponent<SplineContainer>();
        // The outline tube's mesh and renderer (SplineExtrude requires them: added first, so it finds them).
        zoneObject.AddComponent<MeshFilter>();
        zoneObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        zoneObject.AddComponent<SplineExtrude>().Container = container;

        GameObject boundObject = new GameObject("ZoneBound");
        boundObject.tag = "ZoneBound";
        boundObject.transform.SetParent(zoneObject.transform, false);
        boundObject.AddComponent<MeshFilter>();
        boundObject.AddComponent<MeshCollider>().enabled = false;
        ZoneMeshBound meshBound = boundObject.AddComponent<ZoneMeshBound>();
        meshBound.splineContainer = container;

        Zone zone = zoneObject.AddComponent<Zone>();
        zone.zoneMask = zoneMask;
        zone.zoneMeshBound = meshBound;
        // The outline follows the zoom while the zone is selected.
        ZoneSplineScaleableObject scaleable = zoneObject.AddComponent<ZoneSplineScaleableObject>();
        scaleable.extruder = zone.GetComponent<SplineExtrude>();
        scaleable.zone = zone;
        return zone;
    }
    #endregion

    #region Selection
    // Drawing: a selected zone is still open. Zones, knots and list entries ignore clicks until it is closed
    // or deleted. The count of such zones is kept in nonClosedSelectedZoneCount.
    public bool CheckIsDrawingOrNot()
    {
        nonClosedSelectedZoneCount = selectedZones.Count(zone => zone != null && !zone.isClosed);
        return nonClosedSelectedZoneCount > 0;
    }

    public bool CheckIfAnyNonClosedZonesInSelectedZones()
    {
        return selectedZones.Any(zone => !zone.isClosed);
    }

    public void SelectZone(int zoneId)
    {
        if (createdZones.TryGetValue(zoneId, out Zone zone))
        {
            zone.Select();
        }
    }

    public void DeselectAllZones()
    {
        foreach (Zone zone in selectedZones.ToList())
        {
            zone.DeSelect();
        }
    }

    public void CloseSelectedZones()
    {
        foreach (Zone zone in selectedZones.ToList())
        {
            if (!zone.isClosed)
            {
                zone.CloseZone();
            }
        }
    }

    public Vector3 GetCenterPointForSelectedZones()
    {
        if (selectedZones.Count == 0)
        {
            return Vector3.zero;
        }

        Vector3 center = Vector3.zero;
        foreach (Zone zone in selectedZones)
        {
            zone.UpdateCenterPoint();
            center += zone.centerPoint;
        }
        return center / selectedZones.Count;
    }

    public float GetTotalAreaOfSelectedZones()
    {
        return selectedZones.Where(zone => zone.zoneMesh != null).Sum(zone => zone.zoneMesh.area);
    }

    public bool CheckSelectedZonesHaveActiveBounds()
    {
        return selectedZones.Count > 0 && selectedZones.All(zone => zone.isBoundsActive);
    }

    public void SetZoneMeshBoundActiveness(bool activeness)
    {
        foreach (Zone zone in selectedZones)
        {
            if (zone.isClosed)
            {
                zone.SetActivenessOfZoneBound(activeness);
            }
        }
    }
    #endregion

    #region Editing
    public void MoveZone(int zoneId, Vector3 position)
    {
        if (!createdZones.TryGetValue(zoneId, out Zone zone))
        {
            return;
        }

        zone.Move(position);
        if (zone.isSelected)
        {
            ZoneGizmoController.instance.UpdateGizmosPosAndAcitveness();
        }
    }

    // Writes the knots' current places into the spline (keeping the tangents), then follows with the outline,
    // the edges and the mesh.
    public void UpdateZoneSplineAndMesh(Zone zone)
    {
        Spline spline = zone.zoneSplineContainer.Spline;
        foreach (ZoneKnot knot in zone.zoneKnots.Values)
        {
            BezierKnot bezierKnot = spline[knot.knotID];
            bezierKnot.Position = knot.transform.localPosition;
            spline.SetKnot(knot.knotID, bezierKnot, BezierTangent.Out);
            knot.bezierKnot = bezierKnot;
            knot.UpdateTangentLineRenderers();
        }

        zone.UpdateZoneSpline();
        ZoneEdgeManager.instance.UpdateZoneEdgePositionOnZone(zone);
        if (zone.isClosed && zone.zoneMesh != null)
        {
            zone.zoneMesh.UpdateMesh();
        }
        zone.UpdateCenterPoint();
    }

    // The edge whose segment (between its two knots, on the ground plane) passes closest to the position.
    public ZoneEdge GetClosestEdge(Vector3 position, Zone zone)
    {
        ZoneEdge closestEdge = null;
        float closestDistance = float.MaxValue;
        Vector2 point = new Vector2(position.x, position.z);
        foreach (ZoneEdge edge in zone.ZoneEdges.Values)
        {
            Vector2 a = new Vector2(edge.leftKnot.transform.position.x, edge.leftKnot.transform.position.z);
            Vector2 b = new Vector2(edge.rightKnot.transform.position.x, edge.rightKnot.transform.position.z);
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
            float distance = Vector2.Distance(point, a + ab * t);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestEdge = edge;
            }
        }
        return closestEdge;
    }

    public void CheckCloseZoneButtonActiveness(Zone zone)
    {
        zone.zoneButton.closeZoneButton.gameObject.SetActive(!zone.isClosed);
        zone.zoneButton.closeZoneButton.interactable = zone.zoneKnots.Count >= 3;
    }

    public void SetZoneOutlineWidth(float width)
    {
        outlineWidth = width;
        foreach (Zone zone in createdZones.Values)
        {
            zone.zoneSplineExtrude.Radius = width;
            zone.UpdateZoneSpline();
        }
    }

    // A zone mesh draws in the order of its list button (ZoneMesh.UpdateRenderQueue).
    public void UpdateAllZoneMeshRenderPriority()
    {
        foreach (Zone zone in createdZones.Values)
        {
            if (zone.zoneMesh != null && zone.zoneButton != null)
            {
                zone.zoneMesh.UpdateRenderQueue(zone.zoneButton);
            }
        }
    }

    // Removes every zone for good (loading a project), with the ones deleted earlier and kept for undo.
    public void DeleteAllZones()
    {
        foreach (Zone zone in FindObjectsOfType<Zone>(true))
        {
            ZoneButtonManager.instance.createdZoneButtons.Remove(zone);
            if (zone.zoneButton != null)
            {
                Destroy(zone.zoneButton.gameObject);
            }
            Destroy(zone.gameObject);
        }

        createdZones.Clear();
        selectedZones.Clear();
        lastSelectedZone = null;
        nonClosedSelectedZoneCount = 0;
    }
    #endregion
}
