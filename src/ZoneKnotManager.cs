/*
 * Handles knot selection and creation for zones whose outlines are splines. Selection state lives
 * in selectedKnots and lastSelectedKnot. SelectKnot and DeselectKnot keep that state in step with
 * ZoneManager's zone selection and raise onKnotSelected or onKnotDeselected, which set whether the
 * delete button can be pressed. Creation paths instantiate the knot prefab under the zone's
 * transform and key the new knot in zone.zoneKnots by the knot count before adding. They then
 * mirror it into the zone's spline through AddKnotToSpline or InsertKnotToSpline, which zero the
 * tangents and rebuild the extruded mesh. Some paths hand the created object to NewCommandManager
 * commands instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;
using Unity.Mathematics;
using Random = UnityEngine.Random;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;

public class ZoneKnotManager : SingletonMonoBehaviour<ZoneKnotManager>
{
    [SerializeField]
    public GameObject knotPrefab;
    
    public Vector3 centerPointOfSelectedKnots;
    public List<ZoneKnot> selectedKnots = new List<ZoneKnot>();
    /// <summary>
    /// Most recent knot picked; SelectKnot compares its zone with a new knot's zone, and
    /// DeselectKnot resets it to the last remaining list entry.
    /// </summary>
    public ZoneKnot lastSelectedKnot;
    public Button deleteSelectedKnotButton;
    public Button addKnotToSelectedZonesButton;
    
    [HideInInspector]
    public UnityEvent onKnotSelected;
    [HideInInspector]
    public UnityEvent onKnotDeselected;
    
    /// <summary>
    /// Y value written over the incoming y by most creation paths and by both spline helpers, so
    /// knots and spline points share one height.
    /// </summary>
    public float knotHeight = .08f;
    public bool isKnotSnapActive;
    private void Start()
    {
        deleteSelectedKnotButton.onClick.AddListener(DeleteSelectedKnots);
        addKnotToSelectedZonesButton.onClick.AddListener(AddKnotsToSelectedzones);
        // Both events run the same check, so the delete button is usable exactly when at least one
        // knot is selected.
        onKnotDeselected.AddListener(CheckAddAndRemoveKnotButtonActiveness);
        onKnotSelected.AddListener(CheckAddAndRemoveKnotButtonActiveness);
        // The add-knot button is enabled on zone selection only while at most one zone is
        // selected, and disabled again once no zone remains selected.
        ZoneManager.instance.onZoneSelected.AddListener(() =>
        {
            if (ZoneManager.instance.selectedZones.Count > 1)
            {
                addKnotToSelectedZonesButton.interactable = false; return;
            }
            addKnotToSelectedZonesButton.interactable = true;
        });
        ZoneManager.instance.onZoneDeselected.AddListener(() =>
        {
            if (ZoneManager.instance.selectedZones.Count <= 0)
            {
                addKnotToSelectedZonesButton.interactable = false;
            }
        });
    }
    private void OnDisable() 
    {
        // Removes the listeners that Start put on this object's buttons and events.
        deleteSelectedKnotButton.onClick.RemoveListener(DeleteSelectedKnots);
        addKnotToSelectedZonesButton.onClick.RemoveListener(AddKnotsToSelectedzones);
        onKnotDeselected.RemoveListener(CheckAddAndRemoveKnotButtonActiveness);
        onKnotSelected.RemoveListener(CheckAddAndRemoveKnotButtonActiveness);
    }

    void CheckAddAndRemoveKnotButtonActiveness()
    {
        if (selectedKnots.Count > 0)
        {
            deleteSelectedKnotButton.interactable = true;
        }
        else
        {
            deleteSelectedKnotButton.interactable = false;
        }
    }

    /// <summary>
    /// Plain average of knot world positions: knots at (0,0,0) and (2,0,4) give (1,0,2). A null or
    /// empty list gives Vector3.zero.
    /// </summary>
    public Vector3 GetCenterPointForSelectedKnots()
    {
        if(selectedKnots == null || selectedKnots.Count == 0)
            return Vector3.zero;
        
        Vector3 center = Vector3.zero;
        foreach (var selectedKnot in selectedKnots)
        {
            center += selectedKnot.transform.position;
        }
        return center / selectedKnots.Count;
    }
    public void SelectKnot(ZoneKnot knot)
    {
        if (!selectedKnots.Contains(knot))
        {
            // A knot from a zone other than the last selected knot's zone makes that zone the only
            // selected zone; earlier selected knots stay in the list.
            if (lastSelectedKnot == null || lastSelectedKnot.assignedZone != knot.assignedZone)
            {
                ZoneManager.instance.DeselectAllZones();
                ZoneManager.instance.SelectZone(knot.assignedZone.zoneId);
            }
            selectedKnots.Add(knot);
            lastSelectedKnot = knot;
            
            KnotGizmoController.instance.OnKnotSelected();
        }
        else if (lastSelectedKnot != null)
        {
            lastSelectedKnot.assignedZone.DeSelect();
            knot.Select();
            Debug.Log("Deselected");
        }
        
        // Raised on every call, whichever branch ran.
        onKnotSelected.Invoke();
    }
    public void DeselectKnot(ZoneKnot knot)
    {
        if (selectedKnots.Contains(knot))
        {
            selectedKnots.Remove(knot);
        }

        // The remaining knot added last becomes lastSelectedKnot; when none remain, gizmos are
        // hidden and selection falls back to the knot's zone.
        if (selectedKnots.Count > 0)
        {
            lastSelectedKnot = selectedKnots[selectedKnots.Count - 1];
        }
        else
        {
            lastSelectedKnot = null;
            KnotGizmoController.instance.SetActivenessOfGizmos(false);
            knot.assignedZone.Select();
        }
        
        // Raised even when the knot was not in the list.
        onKnotDeselected.Invoke();
    }

    [CanBeNull]
    public ZoneKnot AddKnotToZoneForPredefinedCreation(Vector3 position, Zone zone, bool createWithPlusButton = false)
    {
        //İstenen positionda bir knot yaratır ve belirtilen zone'a assign eder.
        GameObject created;
        
        // The raycast treats position as a screen point against the zone's mask. On a miss nothing
        // is created and null is returned.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(position), out RaycastHit hit, Mathf.Infinity, zone.zoneMask))
        {
            int knotID;
            
            // The ID is the count before adding, so a zone with knots 0–2 gets ID 3.
            knotID = zone.zoneKnots.Count;
            if (createWithPlusButton)
            {
                created = Instantiate(knotPrefab, position, quaternion.identity, zone.transform);
            }
            else
            {
                Debug.Log("Knot pos: " + position.ToString());
                // Without the plus button, the x and y of position become world x and z: (3,5,0)
                // is placed at (3, knotHeight, 5).
                created = Instantiate(
                    knotPrefab, 
                    new Vector3(position.x, knotHeight, position.y), 
                    quaternion.identity, 
                    zone.transform);
            }
            ZoneKnot knot = created.GetComponent<ZoneKnot>();
            knot.assignedZone = zone;

            knot.SetKnotID(knotID);
            zone.zoneKnots.TryAdd(knotID, knot);
                
            // The same ID is passed as the spline index; AddKnotToSpline reads that index back
            // after appending, which only lands on the new point when the spline held exactly that
            // many knots.
            AddKnotToSpline(knot.transform.localPosition, TangentMode.Broken, zone, knotID);
            
            knotID++;
            zone.UpdateZoneEdges();
            // Scale follows camera zoom: an orthographic size of 7 gives 0.5.
            knot.SetScale(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);

            return knot;
        }
        return null;
    }
    public void AddKnotToZone(Vector2 position, Zone zone, bool createBetweenLastAndFist) 
    {
        GameObject created;

        if (Physics.Raycast(Camera.main.ScreenPointToRay(position), out RaycastHit hit, Mathf.Infinity, zone.zoneMask))
        {
            int knotID;

            knotID = zone.zoneKnots.Count;
            // Placement comes from the hit point, not the screen position, flattened to
            // knotHeight.
            var pos = new Vector3(hit.point.x, knotHeight, hit.point.z);
            if (createBetweenLastAndFist)
            {
                created = Instantiate(
                    knotPrefab, 
                    zone.GetCenterPointBetweenFirstAndLastKnot(), 
                    quaternion.identity, 
                    zone.transform);
            }
            else
            {
                created = Instantiate(knotPrefab, pos, quaternion.identity, zone.transform);
            }
            // Unlike the other paths, nothing is registered in zoneKnots or the spline here; the
            // created object is passed to KnotCreationNewICommand.
            NewCommandManager.instance.AddCommand(new KnotCreationNewICommand( created, zone, createBetweenLastAndFist));
            ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
        }
    }

    /// <summary>
    /// Places a knot at a world position without a raycast and appends it to both zoneKnots and the
    /// spline.
    /// </summary>
    public void AddKnotToZoneOnGivenPos(Vector3 position, Zone zone)
    {
        int knotID;
            
        knotID = zone.zoneKnots.Count;
        position.y = knotHeight;
        var created = Instantiate(knotPrefab, position, quaternion.identity, zone.transform);
        ZoneKnot knot = created.GetComponent<ZoneKnot>();
        knot.assignedZone = zone;

        knot.SetKnotID(knotID);
        zone.zoneKnots.TryAdd(knotID, knot);
        // The name is the count after adding, so ID 3 is named "4".
        knot.name = zone.zoneKnots.Count.ToString();
        
        AddKnotToSpline(knot.transform.localPosition, TangentMode.Continuous, zone, knotID);
        knotID++;
        zone.UpdateZoneEdges();
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
    }

    public void InsertKnotOnGivenZone(Vector3 position, Zone zone)
    {
        // The new knot is placed in the ordering at the spline index of the closest edge's left
        // knot.
        var closestZoneEdge = ZoneManager.instance.GetClosestEdge(position, zone);
        int knotID;
            
        knotID = zone.zoneKnots.Count;
        position.y = knotHeight;
        var created = Instantiate(knotPrefab, position, quaternion.identity, zone.transform);
        ZoneKnot knot = created.GetComponent<ZoneKnot>();
        knot.assignedZone = zone;

        knot.SetKnotID(knotID);
        knot.name = zone.zoneKnots.Count.ToString();
        int index = zone.GetBezierKnotIndex(closestZoneEdge.leftKnot.bezierKnot);
        // zoneKnots must hold the new knot at index before InsertKnotToSpline runs, because that
        // method writes zone.zoneKnots[insertedIndex].bezierKnot.
        knot.AddAndShift(zone.zoneKnots, index , knot);

        InsertKnotToSpline(knot.transform.localPosition, TangentMode.Broken, zone, index);
        knotID++;
        zone.UpdateZoneEdges();
        // The command is recorded only after the knot, spline and edges have been updated.
        NewCommandManager.instance.AddCommand(new InsertKnotCommand(zone, knot));
        zone.Select();

        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
    }
    
    public void InsertKnotToSpline(Vector3 position, TangentMode tangentMode, Zone zone, int insertedIndex)
    {
        position.y = knotHeight;
        // Spline.Insert puts the new point at insertedIndex and moves the point that was there up
        // by one.
        zone.zoneSplineContainer.Spline.Insert(insertedIndex, position, tangentMode);
        var tangent = float3.zero;
        // BezierKnot is a struct, so the knot is read, changed and written back. A copy is also
        // stored on the ZoneKnot.
        BezierKnot knot = zone.zoneSplineContainer.Spline[insertedIndex];
        knot.TangentIn = tangent;
        knot.TangentOut = tangent;
        zone.zoneKnots[insertedIndex].bezierKnot = knot;
        zone.zoneSplineContainer.Spline[insertedIndex] = knot;
        zone.zoneSplineExtrude.Rebuild();
        
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
    }
    /// <summary>
    /// Rebuilds a knot from saved spline data; its tangents and rotation are kept, only y is forced
    /// to knotHeight, and the spline mesh is not rebuilt here.
    /// </summary>
    public void AddKnotToSavedZone(BezierKnot bezierKnot, Zone zone)
    {
        int knotID;
            
        knotID = zone.zoneKnots.Count;
        bezierKnot.Position.y = knotHeight;
        var created = Instantiate(knotPrefab, bezierKnot.Position, quaternion.identity, zone.transform);
        ZoneKnot knot = created.GetComponent<ZoneKnot>();
        knot.assignedZone = zone;
        knot.SetKnotID(knotID);
        zone.zoneKnots.TryAdd(knotID, knot);
        knot.name = zone.zoneKnots.Count.ToString();
        knot.bezierKnot = bezierKnot;
        zone.zoneSplineContainer.Spline.Add(bezierKnot);
        knotID++;
        zone.UpdateZoneEdges();
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);

    }
    [ContextMenu("Add Knot")]
    public void AddKnotsToSelectedzones()
    {
        // Runs only with exactly one zone selected and no drawing in progress.
        if (ZoneManager.instance.selectedZones.Count != 1) return;
        
        if (ZoneManager.instance.CheckIsDrawingOrNot()) return;

        var selectedZone = ZoneManager.instance.selectedZones[0];
        NewCommandManager.instance.AddCommand(new AddKnotNewCommand(selectedZone));
    }
    public void AddKnotToSpline(Vector3 position, TangentMode tangentMode, Zone zone, int index)
    {
        position.y = knotHeight;
        // zoneSplineContainer[0] is the same first spline that .Spline returns below.
        zone.zoneSplineContainer[0].Add(position, tangentMode);
        var tangent = float3.zero;
        BezierKnot knot = zone.zoneSplineContainer.Spline[index];
        knot.TangentIn = tangent;
        knot.TangentOut = tangent;
        knot.Rotation = quaternion.identity;
        zone.zoneKnots[index].bezierKnot = knot;
        zone.zoneSplineContainer.Spline[index] = knot;
        zone.zoneSplineExtrude.Rebuild();
    }

    [ContextMenu("Deselect All Knots")]
    public void DeselectAllKnots()
    {
        if (selectedKnots.Count > 0)
        {
            // Iterates a snapshot, so the loop is not broken if DeSelect changes selectedKnots.
            foreach (var selectedKnot in selectedKnots.ToArray())
            {
                selectedKnot.DeSelect();
            }
        }
    }
    [ContextMenu("Delete Selected Knots")]
    public void DeleteSelectedKnots()
    {
        if (selectedKnots.Count > 0)
        {
            // Only the first selected knot's zone is checked. With 5 knots and 2 selected, 3
            // remain and deletion proceeds; with 3 selected, 2 would remain, so an error is logged
            // and nothing is deleted.
            var zone = selectedKnots[0].assignedZone;

            if (zone.zoneKnots.Count - selectedKnots.Count >= 3)
            {
                // Edges are removed before the knots are deleted and rebuilt afterwards from the
                // remaining knots.
                ZoneEdgeManager.instance.DeleteZoneEdges(zone);
                foreach (var knot in selectedKnots.ToArray())
                {
                    knot.Delete();
                }
                ZoneEdgeManager.instance.CreateZoneEdges(zone);
            }
            else
            {
                Debug.LogError("There should be 3 or more knots remain after deletion!");
            }
        }
    }

    [CanBeNull]
    public bool IsSelectedKnotHaveTangent()
    {
        // Checks only when exactly one knot is selected. Both tangent edges refresh their
        // activeness, and true is returned if either reports shouldHideEdge.
        if (selectedKnots.Count != 1) 
            return false;

        var selectedKnot = selectedKnots[0];
        var tangentIn = selectedKnot.tangentInEdge;
        var tangentOut = selectedKnot.tangentOutEdge;
        
        tangentIn.CheckActiveness();
        tangentOut.CheckActiveness();

        if (tangentOut.shouldHideEdge || tangentIn.shouldHideEdge)
            return true;
        return false;
    }

    public void ResetKnotTangents(ZoneKnot knot)
    {
        var tangent = float3.zero;
        // knotID is used directly as the spline index.
        BezierKnot knotBezier = knot.assignedZone.zoneSplineContainer.Spline[knot.knotID];
        knotBezier.TangentIn = tangent;
        knotBezier.TangentOut = tangent;
        knot.assignedZone.zoneSplineContainer.Spline[knot.knotID] = knotBezier;
        // The out tangent mode is set to Linear and then to Continuous, which leaves it as
        // Continuous.
        knot.assignedZone.zoneSplineContainer.Spline.SetTangentMode(knot.knotID, TangentMode.Linear, BezierTangent.Out);
        knot.assignedZone.zoneSplineContainer.Spline.SetTangentMode(knot.knotID, TangentMode.Continuous, BezierTangent.Out);
    }
}
