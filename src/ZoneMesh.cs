/*
 * Represents the filled surface of a zone. It caches its renderer, filter, collider and material,
 * and passes hover and selection on to its owning Zone and to the selection UI. It also applies
 * textures, sets the draw order through the render queue, and computes its area from the mesh
 * triangles. While its zone is being moved, FindClosestShape finds the nearest knot on any other
 * zone and makes an axis-locked candidate. FindCornerKnots then decides whether to snap, writes
 * the result through its ref parameters, and draws two guide lines.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]
public class ZoneMesh : MonoBehaviour, ISelectable
{
    public Zone assignedZone;

    public MeshRenderer meshRenderer;

    public MeshFilter meshFilter;

    public MeshCollider meshCollider;

    public Material meshMaterial;

    public ZoneMeshTexture currentTexture;

    public bool isSelected { get; set; }
    static readonly int MainTexturePropertyID = Shader.PropertyToID("_BaseMap");

    public Color defaultColor;
    public Color selectedColor;
    static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

    public float area;
    
    public float horizontalDistanceOffset = 15f;
    public float verticalDistanceOffset = 10f;
    
    [Header("Shape Snap Values")]
    public LineRenderer lineRenderer1;
    public LineRenderer lineRenderer2;

    public SnapPosition currentSnapPosition;

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();

        meshCollider = GetComponent<MeshCollider>();
        // Reading `.material` gives this renderer its own material instance. Colour, texture and
        // render-queue changes therefore affect only this zone.
        meshMaterial = meshRenderer.material;
    }


    public void UpdateMesh()
    {
        ZoneMeshManager.instance.UpdateMesh(this);
        assignedZone.UpdateZoneBeziers();
    }

    public void SetMeshTexture(Texture2D texture)
    {
        meshRenderer.material.mainTexture = texture;

    }
    public void MouseEnter()
    {
        // Hover highlighting is blocked while an unclosed zone is selected, while drawing, or
        // while zone selection is disabled.
        if (ZoneManager.instance.nonClosedSelectedZoneCount > 0 || ZoneManager.instance.CheckIsDrawingOrNot() ||
            !ZoneManager.instance.canZoneBeSelected)
        {
            return;
        }

        meshRenderer.material.SetColor(BaseColor, selectedColor);
    }

    public void MouseExit()
    {
        // Unlike MouseEnter, this check ignores drawing state, so a highlight can be cleared while
        // drawing.
        if (ZoneManager.instance.nonClosedSelectedZoneCount > 0 || !ZoneManager.instance.canZoneBeSelected)
        {
            return;
        }

        meshRenderer.material.SetColor(BaseColor, defaultColor);
    }

    public void Select()
    {
        if (NewInputManager.instance.IsPointerOverUIElement() || ZoneManager.instance.CheckIsDrawingOrNot() ||
            !ZoneManager.instance.canZoneBeSelected)
        {
            return;
        }

        if (assignedZone != null && !isSelected)
        {
            assignedZone.Select();
            isSelected = true;
            MeshTextureManager.instance.ChangeDropdownValueOnSelect();
            SelectionUIController.instance.OnZoneSelected(assignedZone);
            // Knot scale follows the zoom. For example, an orthographic size of 28 gives 28 / 14 =
            // 2.
            ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
        }
    }

    public void DeSelect()
    {
        if (NewInputManager.instance.IsPointerOverUIElement() || ZoneManager.instance.CheckIsDrawingOrNot())
        {
            return;
        }

        if (assignedZone != null && isSelected)
        {
            isSelected = false;
            assignedZone.DeSelect();
            MeshTextureManager.instance.ChangeDropdownValueOnSelect();
            SelectionUIController.instance.OnZoneDeselected(assignedZone);
        }

        // The snap guide lines are hidden on every call that passes the guard, even when the mesh
        // was not selected.
        lineRenderer1.gameObject.SetActive(false);
        lineRenderer2.gameObject.SetActive(false);
    }

    public void UpdateRenderQueue(ZoneButton button)
    {
        // A higher render queue is drawn later. For example, a button at sibling index 3 gives
        // 2003, so later buttons draw on top.
        meshMaterial.renderQueue = 2000 + button.transform.GetSiblingIndex();
    }

    public void UpdateRenderQueue(int queueIndex)
    {
        // This version reverses the order. For example, index 5 gives 2045, so lower indices draw
        // later and appear in front.
        meshMaterial.renderQueue = 2050 - queueIndex;
    }

    public void UpdateTexture(ZoneMeshTexture texture)
    {
        currentTexture = texture;
        meshMaterial.SetTexture(MainTexturePropertyID, texture.sprite.texture);
    }

    public void CalculateMeshArea(Mesh mesh)
    {
        float totalArea = 0;

        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;

        // Each group of three indices is one triangle. Half the magnitude of the cross product of
        // two of its sides is that triangle's area.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 vertex1 = vertices[triangles[i]];
            Vector3 vertex2 = vertices[triangles[i + 1]];
            Vector3 vertex3 = vertices[triangles[i + 2]];

            // Calculate the area of the triangle using cross product
            float triangleArea = Vector3.Cross(vertex2 - vertex1, vertex3 - vertex1).magnitude / 2.0f;
            totalArea += triangleArea;
        }

        // The summed triangle area is halved before rounding.
        area = AdjustArea(totalArea * 0.5f);
    }

    private float AdjustArea(float area)
    {
        float roundedArea = Mathf.Round(area);
        // Snaps the area to the nearest whole number when it lies within 0.4 percent. For example,
        // 99.7 is 0.30 percent from 100 and becomes 100, while 10.3 is 2.9 percent from 10 and
        // stays 10.3.
        var tolerance = Mathf.Abs(area - roundedArea) / area * 100;
        
        return tolerance <= 0.4f ? roundedArea : area;
    }

    public void FindCornerKnots(ref Vector3 snapPosition, ref float knotPosition)
    {
        var closestZoneValues = FindClosestShape();
        
        // The ref arguments are left unchanged when there is no candidate or when either knot
        // position is exactly zero.
        if(closestZoneValues.Item1 == null || closestZoneValues.Item2 == Vector3.zero || closestZoneValues.Item3 == Vector3.zero) return;
        
        // Item2 is this zone's knot, Item3 the axis-locked point and Item4 the real nearest knot.
        // For example, own knot (1,0,1) and target (4,0,9) lock x, which gives (1,0,9). That
        // yields a "vertical" distance of 8 and a "horizontal" distance of 3.
        var verticalDistance = Vector3.Distance(closestZoneValues.Item2, closestZoneValues.Item3);
        var horizontalDistance = Vector3.Distance(closestZoneValues.Item3, closestZoneValues.Item4);
        
        if (verticalDistance <= verticalDistanceOffset &&
            horizontalDistance <= horizontalDistanceOffset)
        {
            // With the example above, the snap point takes x from the other knot and y and z from
            // this knot, which gives (4,0,1).
            snapPosition = new Vector3(closestZoneValues.Item4.x , closestZoneValues.Item2.y , closestZoneValues.Item2.z);
            lineRenderer1.gameObject.SetActive(true);
            lineRenderer2.gameObject.SetActive(true);

            // In the example, the direction (3,0,8) is about 20 degrees from +Z, which is within
            // 30, so the result is Right and knotPosition = 1 - 4 = -3.
            currentSnapPosition = CheckRelativePosition(closestZoneValues.Item2 ,closestZoneValues.Item4 , 
                new Vector3(0,0,1) , new Vector3(1,0,0) , 30);

            if (currentSnapPosition == SnapPosition.Below || currentSnapPosition == SnapPosition.Up)
            {
                knotPosition = closestZoneValues.Item2.z - closestZoneValues.Item4.z;
            }
            else
            {
                knotPosition = closestZoneValues.Item2.x - snapPosition.x;
            }

            lineRenderer1.SetPosition(0 ,closestZoneValues.Item2);
            lineRenderer1.SetPosition( 1, snapPosition);
            lineRenderer2.SetPosition(0 , snapPosition);
            lineRenderer2.SetPosition(1 , closestZoneValues.Item4);
        }
        else
        {
            lineRenderer1.gameObject.SetActive(false);
            lineRenderer2.gameObject.SetActive(false);
            // Resetting to zero tells the caller that no snap applies.
            snapPosition = Vector3.zero;
            knotPosition = 0;
        }
    }

    private SnapPosition CheckRelativePosition(Vector3 posA, Vector3 posB, Vector3 forward, Vector3 up, float angleThreshold)
    {
        Vector3 dirAB = (posB - posA).normalized;
        Vector3 right = Vector3.Cross(up, forward).normalized; // Ensure correct right vector
    
        float forwardDot = Vector3.Dot(forward, dirAB);
        float rightDot = Vector3.Dot(right, dirAB);
        float upDot = Vector3.Dot(up, dirAB);

        // Each angle comes from the dot product of the direction with +Z, with the cross of the
        // two given axes, and with +X. The first test that passes decides the result.
        float forwardAngle = Mathf.Acos(forwardDot) * Mathf.Rad2Deg;
        float rightAngle = Mathf.Acos(rightDot) * Mathf.Rad2Deg;
        float upAngle = Mathf.Acos(upDot) * Mathf.Rad2Deg;

        if (forwardAngle <= angleThreshold) return SnapPosition.Right;
        if (rightAngle <= angleThreshold) return SnapPosition.Right;
        if (rightAngle >= 180 - angleThreshold) return SnapPosition.Left;
        if (upAngle <= angleThreshold) return SnapPosition.Below;
        if (upAngle >= 180 - angleThreshold) return SnapPosition.Up;

        return SnapPosition.None;
    }

    [CanBeNull]
    public (ZoneMesh , Vector3 , Vector3 , Vector3) FindClosestShape()
    {
        // Compares every knot of this zone with every knot of every other zone. Squared distances
        // are used because they order candidates the same way without square roots.
        Dictionary<int, Zone>.ValueCollection zones = ZoneManager.instance.createdZones.Values;

        // With no zones or no own knots, the all-null and all-zero tuple signals "nothing found".
        if (zones.Count == 0 || assignedZone.zoneKnots.Count == 0)
            return (null , Vector3.zero , Vector3.zero , Vector3.zero)!;

        float closestDistance = float.MaxValue;
        ZoneMesh closestZone = null;

        Vector3 gizmoPosition = Vector3.zero;
        Vector3 snapPosition = Vector3.zero;
        Vector3 originalSnapPosition = gizmoPosition;
        
        foreach (Zone zone in zones)
        {
            if(zone == assignedZone) continue;
            
            foreach (ZoneKnot assignedZoneZoneKnot in assignedZone.zoneKnots.Values)
            {
                Vector3 toMovePosition = assignedZoneZoneKnot.transform.position;
                
                foreach (ZoneKnot targetZoneKnot in zone.zoneKnots.Values)
                {
                    Vector3 targetPosition = targetZoneKnot.transform.position;
                    var distance = (toMovePosition - targetPosition).sqrMagnitude;

                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        snapPosition = targetPosition;
                        gizmoPosition = toMovePosition;
                        closestZone = zone.zoneMesh;
                    }
                }
            }
        }
        
        if (closestZone == null) return (null, Vector3.zero, Vector3.zero, Vector3.zero)!;
        
        originalSnapPosition = snapPosition;
        
        var xDifference = Mathf.Abs(gizmoPosition.x - snapPosition.x);
        var zDifference = Mathf.Abs(gizmoPosition.z - snapPosition.z);

        // Make them lock in straight lines
        if (xDifference > zDifference)
        {
            snapPosition.z = gizmoPosition.z;
        }
        else if (xDifference < zDifference)
        {
            snapPosition.x = gizmoPosition.x;
        }

        return (closestZone, gizmoPosition, snapPosition , originalSnapPosition)!;
    }
}
