/*
 * Marks one control point of a zone's spline that can be selected, dragged, deleted and restored.
 * It keeps the point's scene object, its entry in the zone's knot dictionary and its index in the
 * zone's spline in step. knotID is both the dictionary key and the spline index, so removal and
 * restore shift the other knots' keys and IDs to keep them matching. Selection shows the knot's
 * two tangent handles and an outline. The knot, tangent and outline sizes follow the orthographic
 * camera size, via the scale manager and the camera zoom event.
 */
using System.Collections.Generic;
using System.Linq;
using NewRuntimeHandle;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

[RequireComponent(typeof(MeshRenderer))]
public class ZoneKnot : MonoBehaviour, ISelectable, IDeletable, IScaleableKnot
{
    public Zone assignedZone;
    public Color defaultColor;
    public Color selectedColor;
    public Color pressedColor;

    [HideInInspector] public Transform mainParent;

    private MeshRenderer meshRenderer;

    public ZoneTangentKnot tangentIn;
    public ZoneTangentKnot tangentOut;
    public ZoneEdge tangentInEdge;
    public ZoneEdge tangentOutEdge;


    /// <summary>
    /// Spline knot data held for this point.
    /// </summary>
    public BezierKnot bezierKnot;
    public Outline selectionOutline;

    /// <summary>
    /// Marker object with a line renderer that UpdateGhostPoint places between two points.
    /// </summary>
    public GameObject ghostPoint;
    private LineRenderer ghostPointLineRenderer;
    /// <summary>
    /// Divisor applied to the orthographic size to get the outline width.
    /// </summary>
    public float outlineWidthConstant = 5f;


    /// <summary>
    /// Shader property ID cached once, so SetKnotColor does not look up the color property by name
    /// on each call.
    /// </summary>
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    public bool isSelected { get; private set; }
    /// <summary>
    /// Doubles as this knot's key in the zone's knot dictionary and its index in the zone's spline.
    /// </summary>
    public int knotID { get; private set; }
    public float minScale { get; set; }
    public float maxScale { get; set; }
    public UnityAction onSelect { get; set; }


    private void Awake()
    {
        // Limits used by SetScale to clamp the requested knot scale.
        minScale = 0.75f;
        maxScale = 10f;
        ghostPointLineRenderer = ghostPoint.GetComponent<LineRenderer>();
        UpdateLineRendererScale();
    }

    private void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        // The parent at Start is kept as the knot's main parent.
        mainParent = transform.parent;
    }

    private void OnEnable()
    {
        // Registration lasts only while the knot is enabled, so disabled knots get no scale
        // updates or zoom outline updates.
        SingletonMonoBehaviour<ScaleManager>.instance.AddScaleableKnot(this);
        CameraViewController.instance.onOrthographicZooming += UpdateOutline;
    }

    private void OnDisable()
    {
        SingletonMonoBehaviour<ScaleManager>.instance.RemoveScaleableKnot(this);
        CameraViewController.instance.onOrthographicZooming -= UpdateOutline;
    }

    public void SetKnotID(int newID)
    {
        knotID = newID;
    }

    public void Select()
    {
        // While a zone is being drawn, selection is refused and nothing changes.
        if (ZoneManager.instance.CheckIsDrawingOrNot())
            return;
        GizmoControllerManager.instance.DisableAllGizmos();
        ZoneEdgeManager.instance.DeselectAllEdges();
        isSelected = true;
        ZoneKnotManager.instance.SelectKnot(this);
        SetKnotColor(pressedColor);
        SetActivenessOfTangents(true);
        UpdateTangentLineRenderersAndPositions();

        selectionOutline.enabled = true;
        SingletonMonoBehaviour<SelectionUIController>.instance.OnKnotSelected();

        // The tangents are shown but start deselected, so only the knot itself is active after
        // selection.
        DeselectTangents();
    }

    public void DeselectTangents()
    {
        tangentIn.DeSelect();
        tangentOut.DeSelect();
    }

    public void Move(Vector3 newPosition)
    {
        transform.position = newPosition;
        UpdateTangentLineRenderers();
        // Moving the transform alone does not change the zone, so the spline and mesh are rebuilt
        // from the knots afterward.
        assignedZone.UpdateZoneSpline();
        assignedZone.zoneMesh.UpdateMesh();

        // The angle annotation is refreshed only when this is the sole selected knot and angle
        // text is turned on.
        if (ZoneKnotManager.instance.selectedKnots.Count == 1 &&
            ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.showAngleText)
            ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
    }

    public void DeSelect()
    {
        isSelected = false;
        ZoneKnotManager.instance.DeselectKnot(this);
        KnotGizmoController.instance.OnKnotDeselected();
        SetKnotColor(defaultColor);
        SetActivenessOfTangents(false);

        tangentOut.DeSelect();
        tangentIn.DeSelect();

        selectionOutline.enabled = false;
        SingletonMonoBehaviour<SelectionUIController>.instance.OnKnotDeselected();
    }

    public void DisableKnot()
    {
        gameObject.SetActive(false);
        selectionOutline.enabled = false;
    }

    public void EnableKnot()
    {
        gameObject.SetActive(true);
    }

    private void OnMouseEnter()
    {
        // Hover coloring is skipped while a selected zone is still open or this knot is selected,
        // so the pressed color is not overwritten.
        if (ZoneManager.instance.nonClosedSelectedZoneCount > 0 || isSelected)
            return;
        SetKnotColor(selectedColor);
    }

    private void OnMouseExit()
    {
        if (ZoneManager.instance.nonClosedSelectedZoneCount > 0 || isSelected)
            return;
        SetKnotColor(defaultColor);
    }

    public void SetKnotColor(Color color)
    {
        meshRenderer.material.SetColor(BaseColor, color);
    }

    public void Delete()
    {
        // Deletion made through this method goes through the command manager as a knot deletion
        // command.
        NewCommandManager.instance.AddCommand(new KnotDeletionNewICommand(assignedZone, this));
    }

    public void DeleteWithoutCommand()
    {
        if (isSelected)
            ZoneKnotManager.instance.DeselectKnot(this);

        // The dictionary entry and the spline point at the same index are removed together, so the
        // keys of later knots keep matching their spline indices.
        RemoveAndShift(assignedZone.zoneKnots, knotID);
        assignedZone.zoneSplineContainer.Spline.RemoveAt(knotID);
        assignedZone.UpdateZoneSpline();
        assignedZone.UpdateZoneEdges();

        // The mesh is rebuilt only for closed splines.
        if (assignedZone.zoneSplineContainer.Spline.Closed) assignedZone.zoneMesh.UpdateMesh();


        gameObject.SetActive(false);

        // After deletion the owning zone is selected and the knot is hidden.
        assignedZone.Select();
    }

    public void Restore()
    {
        gameObject.SetActive(true);
        if (isSelected)
            ZoneKnotManager.instance.DeselectKnot(this);

        AddAndShift(assignedZone.zoneKnots, knotID, this);
        // This overload rebuilds the spline point from the knot's local position with continuous
        // tangents, not its earlier tangents.
        assignedZone.zoneSplineContainer.Spline.Insert(knotID, transform.localPosition, TangentMode.Continuous);
        assignedZone.UpdateZoneSpline();

        if (assignedZone.zoneSplineContainer.Spline.Closed) assignedZone.zoneMesh.UpdateMesh();
    }

    public void Restore(BezierKnot deletedKnot, float3 tangentIn, float3 tangentOut)
    {
        assignedZone.SetSplineActiveness(true);
        gameObject.SetActive(true);

        if (isSelected)
            ZoneKnotManager.instance.DeselectKnot(this);

        AddAndShift(assignedZone.zoneKnots, knotID, this);

        // The passed tangents overwrite the saved knot's own before it is put back at its old
        // index.
        deletedKnot.TangentIn = tangentIn;
        deletedKnot.TangentOut = tangentOut;

        assignedZone.zoneSplineContainer.Spline.Insert(knotID, deletedKnot);
        assignedZone.UpdateZoneSpline();

        // Edges, selection, mesh and edge lengths are refreshed only for closed splines; the
        // restored knot is selected in both cases.
        if (assignedZone.zoneSplineContainer.Spline.Closed)
        {
            assignedZone.UpdateZoneEdges();
            assignedZone.Select();
            assignedZone.zoneMesh.UpdateMesh();
            ZoneEdgeManager.instance.CalculateAllEdgeLengths(ZoneEdgeManager.instance.shouldShowLength);
        }

        Select();
    }


    public void RemoveAndShift(Dictionary<int, ZoneKnot> knots, int removeKey)
    {
        if (!knots.ContainsKey(removeKey))
            return;

        knots.Remove(removeKey);

        // Keys above the removed one move down one in ascending order, so each slot is free before
        // it is filled. Example: keys 0–3 with 1 removed: 2 becomes 1, then 3 becomes 2.
        var sortedKeys = knots.Keys.Where(k => k > removeKey)
            .OrderBy(k => k)
            .ToList();

        foreach (var k in sortedKeys)
        {
            knots[k - 1] = knots[k];
            knots[k - 1].SetKnotID(k - 1);
            knots.Remove(k);
        }
    }


    public void AddAndShift(Dictionary<int, ZoneKnot> knots, int insertKey, ZoneKnot newKnot)
    {
        // Keys at or above the insert point move up one in descending order, so nothing is
        // overwritten. Example: keys 0–2 with insert at 1: 2 becomes 3, 1 becomes 2, then the new
        // knot takes 1.
        var sortedKeys = knots.Keys.Where(k => k >= insertKey)
            .OrderByDescending(k => k)
            .ToList();

        foreach (var k in sortedKeys)
        {
            knots[k + 1] = knots[k];
            knots[k + 1].SetKnotID(k + 1);
            knots.Remove(k);
        }

        knots[insertKey] = newKnot;
        newKnot.SetKnotID(insertKey);
    }

    public void UpdateTangentLineRenderersAndPositions()
    {
        // A tangent whose isChanged flag is set keeps its position; both line renderers are
        // redrawn either way.
        if (!tangentIn.isChanged) tangentIn.UpdatePosition();
        if (!tangentOut.isChanged) tangentOut.UpdatePosition();
        tangentIn.UpdateLineRenderer();
        tangentOut.UpdateLineRenderer();
    }

    public void UpdateTangentLineRenderers()
    {
        tangentIn.UpdateLineRenderer();
        tangentOut.UpdateLineRenderer();
    }

    public void SetActivenessOfTangents(bool activeness)
    {
        tangentIn.gameObject.SetActive(activeness);
        tangentOut.gameObject.SetActive(activeness);
        if (activeness)
            UpdateTangetsScale();
    }

    public void SetScale(float scaleAmount)
    {
        // Example: a request of 0.5 is clamped to 0.75. The tangents are detached during scaling
        // so the knot's new scale does not change their size, then attached again.
        var scaleValue = Mathf.Clamp(scaleAmount, minScale, maxScale);
        tangentIn.transform.SetParent(null);
        tangentOut.transform.SetParent(null);
        transform.localScale = Vector3.one * scaleValue;
        tangentIn.transform.SetParent(transform);
        tangentOut.transform.SetParent(transform);
        if (tangentIn.gameObject.activeSelf)
            UpdateTangetsScale();
        UpdateLineRendererScale();
    }

    public void UpdateGhostPoint(Vector3 point1, Vector3 point2)
    {
        var newPositions = new Vector3[2];
        // Both line ends are lifted 20 units on y above the given points.
        newPositions[0] = point1 + Vector3.up * 20;
        newPositions[1] = point2 + Vector3.up * 20;
        ghostPointLineRenderer.SetPositions(newPositions);
        ghostPoint.gameObject.SetActive(true);
        ghostPoint.transform.position = point1;
    }

    public void UpdateLineRendererScale()
    {
        // Line width follows the knot's x scale. Example: a scale of 2 gives a width of 1.2.
        ghostPointLineRenderer.startWidth = gameObject.transform.localScale.x * 0.6f;
        ghostPointLineRenderer.endWidth = gameObject.transform.localScale.x * 0.6f;
    }

    public void UpdateTangetsScale()
    {
        // Example: an orthographic size of 28 gives 2, then it is clamped to the in-tangent's
        // limits; both tangents get the same value.
        var newValue = CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14f;
        newValue = Mathf.Clamp(newValue, tangentIn.minScale, tangentIn.maxScale);
        tangentIn.SetScale(newValue);
        tangentOut.SetScale(newValue);
    }

    public void UpdateOutline()
    {
        // Example: an orthographic size of 20 with the default constant of 5 gives an outline
        // width of 4.
        selectionOutline.OutlineWidth =
            CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / outlineWidthConstant;
    }
}
