/*
 * Manages the edge handles of zones: one edge object per knot, placed at the midpoint between that
 * knot and the previous one, and created, repositioned, shown or deleted per zone. It also holds
 * the list of selected edges, moves their knots, and keeps the gizmo from ZoneEdgeGizmoController
 * at their average position. Selecting an edge from another zone changes the zone selection in
 * ZoneManager, and moving edges ends with ZoneManager rebuilding the zone's spline and mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZoneEdgeManager : SingletonMonoBehaviour<ZoneEdgeManager>
{
    public List<ZoneEdge> selectedEdges = new List<ZoneEdge>();
    public ZoneEdge selectedZoneEdge;

    [SerializeField] private GameObject edgePrefab;

    /// <summary>
    /// The last edge added by SelectEdge, used to tell whether a new edge belongs to a different
    /// zone.
    /// </summary>
    private ZoneEdge lastSelectedZoneEdge;
    public bool shouldShowLength;
    public void SelectEdge(ZoneEdge newEdge)
    {
        // Selecting an edge that is already selected changes no state but still refreshes the
        // gizmo below. When the last selected edge is from another zone, or there is none yet,
        // every zone is deselected and only the new edge's zone is selected.
        if (!selectedEdges.Contains(newEdge))
        {
            if(lastSelectedZoneEdge == null || lastSelectedZoneEdge.assignedZone != newEdge.assignedZone)
            {
                ZoneManager.instance.DeselectAllZones();
                ZoneManager.instance.SelectZone(newEdge.assignedZone.zoneId);
            }

            selectedEdges.Add(newEdge);
            lastSelectedZoneEdge = newEdge;
        }

        ZoneEdgeGizmoController.instance.OnEdgeSelected();

        ZoneEdgeGizmoController.instance.UpdateGizmosPosAndAcitveness(GetCenterPointOfSelectedKnots());

    }

    /// <summary>
    /// Averages the world positions of the selected edge objects: edges at (0,0,0) and (2,0,4) give
    /// (1,0,2). With none selected it returns Vector3.zero.
    /// </summary>
    public Vector3 GetCenterPointOfSelectedKnots()
    {
        if(selectedEdges.Count <= 0)
        {
            return Vector3.zero;
        }
        Vector3 center = Vector3.zero;
        foreach (ZoneEdge edge in selectedEdges)
        {
            center += edge.transform.position;
        }
        return center / selectedEdges.Count;
    }




    public void DeselectEdge(ZoneEdge zoneEdge)
    {
        if (selectedEdges.Contains(zoneEdge))
        {
            selectedEdges.Remove(zoneEdge);
        }


        // Once the last edge is removed, the gizmo is hidden and selection falls back to that
        // edge's zone.
        if (selectedEdges.Count > 0)
        {
            ZoneEdgeGizmoController.instance.UpdateGizmosPosAndAcitveness(GetCenterPointOfSelectedKnots());
        }
        else
        {
            ZoneEdgeGizmoController.instance.SetActivenessOfGizmos(false);
            zoneEdge.assignedZone.Select();
        }
    }

    public void SetActivenessOfAllEdges(bool activeness)
    {
        foreach(Zone selectedZone in ZoneManager.instance.selectedZones)
        {
            SetEdgeActivenessOfSelectedZone(activeness, selectedZone);
        }            
    }

    public void SetEdgeActivenessOfSelectedZone(bool activeness, Zone zone)
    {
        foreach (ZoneEdge zoneEdge in zone.ZoneEdges.Values)
        {
            // Edges flagged shouldHideEdge stay hidden whatever activeness is asked for.
            if(zoneEdge.shouldHideEdge)
            {
                zoneEdge.gameObject.SetActive(false);
            }
            else
            {
                zoneEdge.gameObject.SetActive(activeness);
            }
        }
    }

    public void UpdateZoneEdgePositionOnZone(Zone zone)
    {
        if(zone.ZoneEdges.Count <= 0)
        {
            return;
        }
        foreach (ZoneEdge zoneEdge in zone.ZoneEdges.Values)
        {
            zoneEdge.UpdatePosition();
        }
    }

    public void CreateZoneEdges(Zone zone)
    {
        // Does nothing if the zone already has edges; UpdateZoneEdges deletes them first when it
        // needs a rebuild.
        if(zone.ZoneEdges.Count > 0)
        {
            return;
        }
        
        // Edge IDs are given out in iteration order as 0, 1, 2 and so on. The lookups assume knots
        // keyed 0 to Count-1. Each edge joins its knot with the one keyed one lower, and knot 0
        // wraps to the last: for a triangle, edge 0 joins knots 0 and 2, edge 1 joins 1 and 0, and
        // edge 2 joins 2 and 1.
        foreach (ZoneKnot currentKnot in zone.zoneKnots.Values)
        {
            int newZoneEdgeID = zone.ZoneEdges.Count;
            Vector3 position;
            if (currentKnot.knotID == 0)
            {
                position = (currentKnot.transform.position + zone.zoneKnots[(zone.zoneKnots.Count - 1)].transform.position) / 2f;

                ZoneEdge zoneEdge = Instantiate(edgePrefab, position, edgePrefab.transform.rotation, zone.transform).GetComponent<ZoneEdge>();
                zoneEdge.Initialize(zone, currentKnot, zone.zoneKnots[(zone.zoneKnots.Count - 1)], newZoneEdgeID);
                zoneEdge.CheckActiveness();

                zone.ZoneEdges.Add(newZoneEdgeID, zoneEdge);

                // Links both knots back to this edge, and points both tangent handles of the left
                // knot at it.
                zoneEdge.leftKnot.tangentInEdge = zoneEdge;
                zoneEdge.rightKnot.tangentOutEdge = zoneEdge;

                zoneEdge.leftKnot.tangentIn.closestEdge = zoneEdge;
                zoneEdge.leftKnot.tangentOut.closestEdge = zoneEdge;
            }
            else
            {
                position = (currentKnot.transform.position + zone.zoneKnots[(currentKnot.knotID - 1)].transform.position) / 2f;

                ZoneEdge zoneEdge = Instantiate(edgePrefab, position, edgePrefab.transform.rotation, zone.transform).GetComponent<ZoneEdge>();
                zoneEdge.Initialize(zone, currentKnot, zone.zoneKnots[(currentKnot.knotID - 1)], newZoneEdgeID);
                zoneEdge.CheckActiveness();

                zone.ZoneEdges.Add(newZoneEdgeID, zoneEdge);

                zoneEdge.leftKnot.tangentInEdge = zoneEdge;
                zoneEdge.rightKnot.tangentOutEdge = zoneEdge;

                zoneEdge.leftKnot.tangentIn.closestEdge = zoneEdge;
                zoneEdge.leftKnot.tangentOut.closestEdge = zoneEdge;
            }
        }
    }

    public void UpdateZoneEdges(Zone zone)
    {
        if (zone.ZoneEdges.Count <= 0)
        {
            CreateZoneEdges(zone);
            return;
        }
        int zoneEdgeCount = 0;
        Vector3 position = Vector3.zero;
        // A changed knot count means the edges no longer match the knots, so they are rebuilt
        // rather than moved.
        if (zone.zoneKnots.Count != zone.ZoneEdges.Count)
        {
            DeleteZoneEdges(zone);
            CreateZoneEdges(zone);
            return;
        }
        // Pairs the k-th knot in iteration with edge k, the same order CreateZoneEdges used, and
        // moves each edge to the midpoint it was created at.
        foreach (ZoneKnot currentKnot in zone.zoneKnots.Values)
        {
            ZoneEdge zoneEdge = zone.ZoneEdges[zoneEdgeCount];
            if (currentKnot.knotID == 0)
            {
                position = (currentKnot.transform.position + zone.zoneKnots[(zone.zoneKnots.Count - 1)].transform.position) / 2f;
            }
            else
            {
                position = (currentKnot.transform.position + zone.zoneKnots[(currentKnot.knotID - 1)].transform.position) / 2f;
            }

            zoneEdge.transform.position = position;
            zoneEdgeCount++;

        }
    }

    public void DeleteZoneEdges(Zone zone)
    {
        if (zone.ZoneEdges.Count <= 0)
        {
            return;
        }

        // Loops over an array copy, so each Delete runs against a fixed list and not the live
        // dictionary.
        foreach(ZoneEdge zoneEdge in zone.ZoneEdges.Values.ToArray())
        {
            zoneEdge.Delete();
        }
    }
    public void MoveSelectedEdges(Vector3 moveDelta)
    {
        if (selectedEdges.Count == 0)
        {
            return;
        }
        // With several edges selected, a knot shared by two of them moves only once: adjacent
        // edges over knots 0-1 and 1-2 move knot 1 by the delta, not twice the delta. Knots move
        // by minus moveDelta.
        HashSet<ZoneKnot> movedKnots = new HashSet<ZoneKnot>();

        foreach (var edge in selectedEdges)
        {
            var leftKnot = edge.leftKnot;
            var rightKnot = edge.rightKnot;

            if (selectedEdges.Count > 1)
            {
                if (movedKnots.Add(leftKnot))
                {
                    leftKnot.transform.position -= moveDelta;
                }
                if (movedKnots.Add(rightKnot))
                {
                    rightKnot.transform.position -= moveDelta;
                }
            }
            else
            {
                leftKnot.transform.position -= moveDelta;
                rightKnot.transform.position -= moveDelta;
            }

            edge.UpdatePosition();
        }

        // Only the zone of the first selected edge is rebuilt.
        ZoneManager.instance.UpdateZoneSplineAndMesh(selectedEdges[0].assignedZone);
    }

    /// <summary>
    /// Returns the IDs of knots shared by more than one selected edge, one entry per repeat: edges
    /// joining knots (1,0) and (2,1) give [1].
    /// </summary>
    public List<int> GetIntersectKnots()
    {
        List<int> intersectKnots = new List<int>();
        List<ZoneKnot> knots = new List<ZoneKnot>();
        foreach (ZoneEdge edge in selectedEdges)
        {
            if(!knots.Contains(edge.leftKnot))
            {
                knots.Add(edge.leftKnot);
            }
            else
            {
                intersectKnots.Add(edge.leftKnot.knotID);
            }

            if (!knots.Contains(edge.rightKnot))
            {
                knots.Add(edge.rightKnot);
            }
            else
            {
                intersectKnots.Add(edge.rightKnot.knotID);
            }
        }
        return intersectKnots;
    }


    public void DeselectAllEdges()
    {
        if (selectedEdges.Count > 0)
        {
            // Loops over a copy of selectedEdges, so the loop is unaffected if DeSelect changes
            // the list.
            foreach (ZoneEdge zoneEdge in selectedEdges.ToList())
            {
                zoneEdge.DeSelect();
            }
        }
    }

    public void CalculateAllEdgeLengths(bool activeness)
    {
        // Stores the flag for later reads, then recalculates every edge length in each selected
        // zone before rescaling the knots from the camera's orthographic size.
        shouldShowLength = activeness;
        foreach (Zone zone in ZoneManager.instance.selectedZones)
        {
            foreach (ZoneEdge edge in zone.ZoneEdges.Values)
            {               
                edge.CalculateEdgeLength();
            }
        }
        ScaleManager.instance.ScaleKnots(Singleton<CameraViewController>.instance.orthographicCam.m_Lens.OrthographicSize / 14f);

    }

    #region Decrease / Increase Edge Length
    public void ChangeSelectedEdgeLength(float length, int knotMovementMode)
    {
        // A length change applies only when exactly one edge is selected.
        if(selectedEdges.Count != 1)
        {
            return;
        }
        selectedEdges[0].ChangeLength(length, GetKnotMovementMode(knotMovementMode));
    }



    private KnotMovementMode GetKnotMovementMode(int modeId)
    {
        // Unknown ids fall back to MoveBoth rather than failing.
        switch (modeId)
        {
            case 0:
                return KnotMovementMode.MoveLeftOnly;
            case 1:
                return KnotMovementMode.MoveBoth;
            case 2:
                return KnotMovementMode.MoveRightOnly;
            default:
                return KnotMovementMode.MoveBoth;
        }
    }
    #endregion
}
