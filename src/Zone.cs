/*
 * Keeps one editable polygon zone: an open spline that gains knots from pointer presses while
 * selected, then becomes a closed spline with a filled mesh, edges and a render-queue slot.
 * Selection state is mirrored into many singletons (ZoneManager.selectedZones, gizmos, edges,
 * duplication, boolean operations), so Select and DeSelect must run in pairs to keep those lists
 * consistent. Closing and opening adjust ZoneManager.nonClosedSelectedZoneCount in opposite
 * directions, and deletion only deactivates the object so Restore can bring it back under the same
 * zoneId. Duplication builds a new zone through ZoneManager and copies this zone's spline knots
 * into it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.Events;

[RequireComponent(typeof(SplineContainer), typeof(SplineExtrude))]
public class Zone : MonoBehaviour,ISelectable, IDeletable
{
    [SerializeField] private GameObject zoneButtonPrefab;

    [Header("Created Dictionaries")]
    public Dictionary<int, ZoneKnot> zoneKnots = new Dictionary<int, ZoneKnot>();
    public Dictionary<int,ZoneEdge> ZoneEdges = new Dictionary<int, ZoneEdge>();

    /// <summary>
    /// Snapshot of the spline's knots, refreshed only by UpdateZoneBeziers, so it can lag behind
    /// the live spline between refreshes.
    /// </summary>
    public List<BezierKnot> BezierKnots = new List<BezierKnot>();
    [Header("Zone Components")]
    [HideInInspector] public SplineContainer zoneSplineContainer;
    [HideInInspector] public SplineExtrude zoneSplineExtrude;
    public LayerMask zoneMask;
    public ZoneButton zoneButton;
    public ZoneButtonGroup zoneButtonGroup;
    public ZoneMesh zoneMesh;
    public ZoneMeshBound zoneMeshBound;
    private MeshFilter splineMeshFilter;
    private MeshRenderer splineMeshRenderer;

    [Header("Zone Attributes")]
    public bool isClosed = false;
    /// <summary>
    /// Key of this zone in ZoneManager.createdZones, copied from createdZoneIndex when Awake runs.
    /// </summary>
    public int zoneId;

    public int priortyIndex;

    private int knotCount = 0;
    public UnityEngine.Vector3 centerPoint;

    public string zoneName;

    public UnityAction onSelect { get; set; }
    public bool isSelected { get; private set; } = false;

    public bool isBoundsActive = false;
    

    private void Awake()
    {
        zoneSplineContainer = GetComponent<SplineContainer>();
        zoneSplineExtrude = GetComponent<SplineExtrude>();
        splineMeshFilter = GetComponent<MeshFilter>();
        splineMeshRenderer = GetComponent<MeshRenderer>();
        zoneId = ZoneManager.instance.createdZoneIndex;
        zoneName = "Zone";
    }

    private void Start()
    {
        // Outline thickness of the extruded spline comes from ZoneManager.outlineWidth once, at
        // start.
        zoneSplineExtrude.Radius = ZoneManager.instance.outlineWidth;
    }


    private void Update()
    {
        // Knots are added by pointer presses only while the zone is open, the pointer is not over
        // UI and this zone is selected.
        if (!isClosed)
        {
            if (!NewInputManager.instance.IsPointerOverUIElement())
            {
                if (isSelected)
                {
                    if (NewInputManager.instance.zoneCreationInput.UserInput.Press.WasPerformedThisFrame())
                    {
                        ZoneKnotManager.instance.AddKnotToZone(NewInputManager.instance.GetPressPosition(), this, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true on the first selected knot found; an empty knot dictionary returns false.
    /// </summary>
    public bool CheckAnyKnotSelected()
    {
        if (this.zoneKnots.Count > 0)
        {

            foreach (ZoneKnot knot in this.zoneKnots.Values)
            {
                if (knot.isSelected)
                {
                    return true;
                }
            }
        }
        else
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// Delete removes the zone from its group's zones list before the group rechecks its buttons,
    /// whereas DeleteWithoutCommand leaves that membership in place. Both only deactivate the zone
    /// and its button, which is what allows Restore to reuse the same object.
    /// </summary>
    public void Delete()
    {
        DeSelect();

        if (zoneButtonGroup != null)
        {
            zoneButtonGroup.zones.Remove(this);
            zoneButtonGroup.CheckAddZoneButtonAvailability();
            zoneButtonGroup.CheckShowOrHideButtonActiveness();
            CheckZoneGroupSelection();
        }
        else
        {
            ZoneManager.instance.CheckIsDrawingOrNot();
        }
        // When CheckIsDrawingOrNot returns true, DeSelect only clears isSelected and leaves
        // selectedZones untouched, so open zones are removed from that list here.
        if (!isClosed)
        {
            ZoneManager.instance.selectedZones.Remove(this);
        }
        ZoneManager.instance.createdZones.Remove(this.zoneId);
        this.zoneButton.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }


    public void DeleteWithoutCommand()
    {
        DeSelect();
        if (zoneButtonGroup != null)
        {
            zoneButtonGroup.CheckAddZoneButtonAvailability();
            zoneButtonGroup.CheckShowOrHideButtonActiveness();
            CheckZoneGroupSelection();
        }
        else
        {
            ZoneManager.instance.CheckIsDrawingOrNot();
        }
        if (!isClosed)
        {
            ZoneManager.instance.selectedZones.Remove(this);
        }
        ZoneManager.instance.createdZones.Remove(this.zoneId);
        this.zoneButton.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public void Restore()
    {
        this.gameObject.SetActive(true);
        // Re-registers under the unchanged zoneId, overwriting any entry already at that key.
        ZoneManager.instance.createdZones[this.zoneId] = this;
        this.zoneButton.gameObject.SetActive(true);
        ZoneManager.instance.CheckIsDrawingOrNot();
        if (!isSelected)
        {
            Select();
        }
        CheckZoneGroupSelection();
    }

    public void CloseZone()
    {
        // Closing needs at least three knots; the work is wrapped in a CloseZoneNewICommand handed
        // to NewCommandManager.
        if (!isClosed && zoneKnots.Count >= 3)
        {
            CloseZoneNewICommand closeZoneCommand = new CloseZoneNewICommand(this);
            NewCommandManager.instance.AddCommand(closeZoneCommand);
            // Knot scale follows the camera zoom: an orthographic size of 28 gives a factor of 28
            // / 14 = 2.
            ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
        }
    }

    /// <summary>
    /// The spline is marked closed before the extrude rebuild so the outline joins the last knot
    /// back to the first, and the center point is computed before ZoneMeshManager builds the mesh.
    /// </summary>
    public void CloseZoneWithoutCommand()
    {
        if (zoneKnots.Count < 3)
        {
            return;
        }

        zoneSplineContainer.Spline.Closed = true;
        this.zoneSplineExtrude.Rebuild();

        this.isClosed = true;
        UpdateCenterPoint();
        ZoneMeshManager.instance.CreateMesh(this);
        // Paired with the increment in OpenZone.
        ZoneManager.instance.nonClosedSelectedZoneCount--;
        Select();
        ZoneEdgeManager.instance.UpdateZoneEdges(this);

        // Render queue trace: queueIndex 0 gives 2050, 1 gives 2049, 2 gives 2047, 3 gives 2046,
        // and queueIndex rises by one for each closed zone.
        if (ZoneManager.instance.queueIndex >= 2)
        {
            this.zoneMesh.meshMaterial.renderQueue = 2050 - ZoneManager.instance.queueIndex - 1;
        }
        else
        {
            this.zoneMesh.meshMaterial.renderQueue = 2050 - ZoneManager.instance.queueIndex;
        }

        ZoneManager.instance.queueIndex++;

        MeshTextureManager.instance.ChangeZoneTexture(this);
        int counter = 0;
        // Iterates a copy of the knots only to count indices, setting every knot's tangent mode to
        // Broken by index.
        foreach (BezierKnot item in this.zoneSplineContainer.Spline.ToArray())
        {
            this.zoneSplineContainer.Spline.SetTangentMode(counter, TangentMode.Broken);
            counter++;
        }

        // The remove-from-group button shows only for grouped zones, and the close button is
        // hidden once the zone is closed.
        if (this.zoneButtonGroup != null)
        {
            zoneButton.removeGroupButton.gameObject.SetActive(true);
        }
        else
        {
            this.zoneButton.removeGroupButton.gameObject.SetActive(false);
        }

        this.zoneButton.closeZoneButton.gameObject.SetActive(false);

        ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
        ZoneGroupManager.instance.CheckAllGroupsForAddZoneButtonActiveness();
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
    }

    /// <summary>
    /// Reverses CloseZoneWithoutCommand: clears all selections, hides the filled mesh, reopens the
    /// spline and rebuilds the outline, then selects this zone so new presses in Update add knots.
    /// </summary>
    public void OpenZone()
    {
        GizmoControllerManager.instance.DisableAllGizmos();
        ZoneManager.instance.DeselectAllZones();
        isClosed = false;
        ActivateSplineAndKnots();
        this.zoneMesh.gameObject.SetActive(false);
        zoneSplineContainer.Spline.Closed = false;
        ZoneManager.instance.nonClosedSelectedZoneCount++;
        zoneSplineExtrude.Rebuild();
        Select();
        this.zoneButton.removeGroupButton.gameObject.SetActive(false);
        this.zoneButton.closeZoneButton.gameObject.SetActive(true);
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f);
        ZoneEdgeManager.instance.SetEdgeActivenessOfSelectedZone(false, this);
    }

    /// <summary>
    /// Shows the outline renderer and enables each knot without changing selection state.
    /// </summary>
    public void ActivateSplineAndKnots()
    {
        SetSplineActiveness(true);
        foreach (var knot in zoneKnots.Values)
        {
            knot.EnableKnot();
        }
    }

    public void UpdateZoneSpline()
    {
        zoneSplineExtrude.Rebuild();
    }

    public void Select()
    {
        if (this.zoneKnots.Count >= 0)
        {
            // Selection does nothing when CheckIsDrawingOrNot returns true.
            if (!ZoneManager.instance.CheckIsDrawingOrNot())
            {
                // Gizmos, knot and edge selections are cleared first so only this zone's state is
                // shown afterwards.
                GizmoControllerManager.instance.DisableAllGizmos();
                ZoneKnotManager.instance.DeselectAllKnots();
                ZoneEdgeManager.instance.DeselectAllEdges();
                isSelected = true;
                foreach (var knot in zoneKnots.Values)
                {
                    knot.EnableKnot();
                }
                SetSplineActiveness(true);
                this.zoneButton.SetOutlineActiveness(true);
                // Guarded so the zone appears in selectedZones only once.
                if (!ZoneManager.instance.selectedZones.Contains(this))
                {
                    ZoneManager.instance.selectedZones.Add(this);
                }
                // Only closed zones have a mesh, gizmos and visible edges; open zones keep their
                // edges hidden.
                if (this.isClosed)
                {
                    ZoneGizmoController.instance.UpdateGizmosPosAndAcitveness();
                    SelectionUIController.instance.OnZoneSelected(this);
                    this.zoneMesh.isSelected = true;
                    ZoneEdgeManager.instance.SetEdgeActivenessOfSelectedZone(true, this);
                    ZoneEdgeManager.instance.CalculateAllEdgeLengths(ZoneEdgeManager.instance.shouldShowLength);
                }
                else
                {
                    ZoneEdgeManager.instance.SetEdgeActivenessOfSelectedZone(false, this);
                }
                ZoneManager.instance.lastSelectedZone = this;
                if (zoneButtonGroup != null)
                {
                    // In a group, the button is registered as a duplicatable only when the group
                    // itself is not already registered.
                    if (!DuplicateManager.instance.SelectedMainDuplicatables.Contains(zoneButtonGroup))
                    {
                        DuplicateManager.instance.AddSelectedDuplicatable(zoneButton, zoneButton.gameObject);
                                              
                    }
                    CheckZoneGroupSelection();
                }
                else
                {
                    DuplicateManager.instance.AddSelectedDuplicatable(zoneButton, zoneButton.gameObject);
                }
                ZoneManager.instance.onZoneSelected.Invoke();
                ZoneManager.instance.lastSelectedZone = this;
                SplineBooleanManager.instance.SetContainer(this);

            }

        }
    }

    /// <summary>
    /// A zone stays selected while any of its knots is selected: in that case Select runs again
    /// instead of deselecting.
    /// </summary>
    public void DeSelect()
    {
        if (this.zoneKnots.Count >= 0)
        {
            if (!ZoneManager.instance.CheckIsDrawingOrNot())
            {
                if (!CheckAnyKnotSelected())
                {
                    isSelected = false;
                    if (zoneButtonGroup != null)
                    {
                        CheckZoneGroupSelection();
                    }
                    foreach (var knot in zoneKnots.Values)
                    {
                        knot.DisableKnot();
                    }
                    SetSplineActiveness(false);
                    this.zoneButton.SetOutlineActiveness(false);
                    if (ZoneManager.instance.selectedZones.Contains(this))
                    {
                        ZoneManager.instance.selectedZones.Remove(this);
                    }
                    if (this.isClosed)
                    {
                        ZoneGizmoController.instance.UpdateGizmosPosAndAcitveness();
                        SelectionUIController.instance.OnZoneDeselected(this);
                    }
                    // The last selected zone falls back to the newest remaining entry: with
                    // selectedZones [A, B] after removing C, it becomes B; an empty list clears it
                    // and disables all gizmos.
                    if (ZoneManager.instance.selectedZones.Count > 0)
                    {
                       ZoneManager.instance.lastSelectedZone = ZoneManager.instance.selectedZones[ZoneManager.instance.selectedZones.Count - 1];
                    }
                    else
                    {
                       ZoneManager.instance.lastSelectedZone = null;
                        GizmoControllerManager.instance.DisableAllGizmos();
                    }
                    if (this.isClosed)
                    {
                        this.zoneMesh.isSelected = false;
                    }
                    ZoneEdgeManager.instance.SetEdgeActivenessOfSelectedZone(false, this);
                    DuplicateManager.instance.RemoveSelectedDuplicatable(zoneButton, zoneButton.gameObject);
                    ZoneKnotManager.instance.DeselectAllKnots();
                    SplineBooleanManager.instance.UnsetContainer(this);
                }
                else
                {
                    Select();
                }
            }
            else
            {
                // While drawing, only the flag is cleared; lists, knots and outline are left as
                // they are.
                this.isSelected = false;
            }
            // Fires in both branches, including when Select ran instead.
            ZoneManager.instance.onZoneDeselected.Invoke();
        }
    }

    public void InitilizeZone()
    {
        // The priority index is the number of zones registered at this moment.
        priortyIndex = ZoneManager.instance.createdZones.Count;
        if (zoneButtonGroup != null)
        {
            // An existing button is removed with DeleteWithoutZone before a new one is created
            // inside the group.
            if (zoneButton != null)
            {
                zoneButton.DeleteWithoutZone();
            }
            ZoneButtonManager.instance.CreateZoneButton(this, zoneButtonGroup);
        }
        else
        {
            ZoneButtonManager.instance.CreateZoneButton(this);
        }
        // Gives the outline's mesh filter its own empty mesh before the first Select shows it.
        splineMeshFilter.sharedMesh = new Mesh();
        Select();
        if (zoneButtonGroup != null)
        {
            CheckZoneGroupSelection();
        }

    }

    /// <summary>
    /// Toggles only the outline renderer; knots are enabled or disabled separately.
    /// </summary>
    public void SetSplineActiveness(bool newValue)
    {
        if(newValue == true)
        {
            splineMeshRenderer.enabled = true;
        }
        else
        {
            splineMeshRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Averages knot world positions: knots at (0,0,0), (2,0,0) and (4,0,6) give (2,0,2). With no
    /// knots the previous centerPoint is kept.
    /// </summary>
    public void UpdateCenterPoint()
    {
        if (zoneKnots == null || zoneKnots.Count == 0) return;

        Vector3 center = Vector3.zero;
        foreach (var knot in zoneKnots.Values)
        {
            center += knot.transform.position;
        }
        centerPoint = center / zoneKnots.Count;
    }

    /// <summary>
    /// Moving the whole transform shifts every child knot, so the center is recomputed and knot and
    /// edge selections are dropped.
    /// </summary>
    public void Move(Vector3 position)
    {
        this.transform.position = position;
        UpdateCenterPoint();
        ZoneKnotManager.instance.DeselectAllKnots();
        ZoneEdgeManager.instance.DeselectAllEdges();
    }

    /// <summary>
    /// Uses the first and last entries in the dictionary's enumeration order; an empty dictionary
    /// makes knots[0] throw.
    /// </summary>
    public Vector3 GetCenterPointBetweenFirstAndLastKnot()
    {
        List<ZoneKnot> knots = zoneKnots.Values.ToList();
        return (knots[0].transform.position + knots[knots.Count - 1].transform.position) / 2;            
    }

    public Zone Duplicate()
    {
        // Each copied knot keeps position, tangents and rotation; its GameObject is placed at the
        // local position transformed by the new zone's transform, with y forced to knotHeight, and
        // is keyed by its spline index.
        Zone newZone = ZoneManager.instance.CreateAndReturnZoneForDuplicate(this);
        newZone.zoneSplineContainer.Spline.Clear();
        newZone.zoneSplineContainer.Spline.Resize(zoneSplineContainer.Spline.Count);
        for (int i = 0; i < zoneSplineContainer.Spline.Count; i++)
        {
            var knot = zoneSplineContainer.Spline[i];
            newZone.zoneSplineContainer.Spline.SetKnot(i, new BezierKnot(knot.Position, knot.TangentIn, knot.TangentOut, knot.Rotation), BezierTangent.Out);
            var position = newZone.transform.TransformPoint(knot.Position);
            position.y = ZoneKnotManager.instance.knotHeight;
            ZoneKnot newKnot = Instantiate(ZoneKnotManager.instance.knotPrefab, position, Quaternion.identity, newZone.transform).GetComponent<ZoneKnot>();
            newKnot.assignedZone = newZone;
            newKnot.SetKnotID(i);
            newKnot.bezierKnot = newZone.zoneSplineContainer.Spline[i];
            newZone.zoneKnots.TryAdd(i, newKnot);
        }
        // The bezier snapshot is taken before closing, and the source texture is applied after
        // closing because closing applies a texture of its own first.
        newZone.UpdateZoneBeziers();
        newZone.UpdateZoneSpline();
        newZone.CloseZoneWithoutCommand();
        MeshTextureManager.instance.ChangeZoneTexture(newZone,this.zoneMesh.currentTexture);
        // Links the source button to the copy's button.
        this.zoneButton.duplicatedObject = newZone.zoneButton;
        ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
        return newZone;
    }

    public Zone DuplicateWithOutCommand()
    {
        Zone newZone = ZoneManager.instance.CreateAndReturnZoneForDuplicate(this);
        // Reads zoneKnots by index, so keys must run from 0 to Count-1 or the lookup throws.
        for (int i = 0; i < zoneKnots.Count; i++)
        {
            ZoneKnotManager.instance.AddKnotToZoneOnGivenPos(zoneKnots[i].transform.position, newZone);
            
        }
        // Overwrites the knots added above with the source spline's knots so tangents and
        // rotations match the source.
        int counter = 0;
        foreach (BezierKnot item in this.zoneSplineContainer.Spline)
        {
            newZone.zoneSplineContainer.Spline.SetKnot(counter, item);
            counter++;
        }
        newZone.zoneSplineExtrude.Rebuild();
        newZone.CloseZoneWithoutCommand();
        MeshTextureManager.instance.ChangeZoneTexture(newZone, this.zoneMesh.currentTexture);
        newZone.UpdateZoneBeziers();
        return newZone;
    }

    /// <summary>
    /// Matches on x and z only with exact float equality, ignoring y; when nothing matches it
    /// returns the spline's knot count, one past the last index.
    /// </summary>
    public int GetBezierKnotIndex(BezierKnot bezierKnot)
    {
        int counter = 0;
        foreach (BezierKnot knot in this.zoneSplineContainer.Spline)
        {
            if (knot.Position.x == bezierKnot.Position.x && knot.Position.z == bezierKnot.Position.z)
            {
                return counter;
            }
            counter++;
        }
        return counter;

    }

    public void ChangeName(string newName)
    {
        zoneName = newName;
        zoneButton.ChangeNameText(zoneName);
    }

    /// <summary>
    /// Edges exist only for closed zones, so open zones are skipped.
    /// </summary>
    public void UpdateZoneEdges()
    {
        if (isClosed)
        {
            ZoneEdgeManager.instance.UpdateZoneEdges(this);
        }
    }

    public void SetActivenessOfZoneBound(bool activeness)
    {
        zoneMeshBound.SetActivenessOfBound(activeness);
        isBoundsActive = activeness;
        // The bound mesh is regenerated only when the bound is being enabled.
        if (activeness)
        {
            zoneMesh.assignedZone.zoneMeshBound.GenerateMeshBound();
        }
    }

    public void UpdateZoneBeziers()
    {
        // An empty spline leaves the previous snapshot as it is.
        if (zoneSplineContainer.Spline.Count <= 0)
        {
            return;
        }
        BezierKnots.Clear();
        foreach (BezierKnot item in zoneSplineContainer.Spline)
        {
            BezierKnots.Add(item);
        }
    }

    /// <summary>
    /// The group is deselected once all its zones are deselected; otherwise it is shown as selected
    /// without being registered for duplication.
    /// </summary>
    public void CheckZoneGroupSelection()
    {
        if (zoneButtonGroup == null) return;

        if (zoneButtonGroup.IsAllDeselected())
        {
            zoneButtonGroup.Deselect();
        }
        else
        {
            zoneButtonGroup.SelectVisuallyWithoutAddingDuplicatable();
        }
    }
}
