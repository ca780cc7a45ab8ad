/*
 * Represents one tangent handle of a zone knot, drawn as a small mesh joined to its knot by a
 * two-point line. Start finds the owning knot from the parent, places the handle above the tangent
 * edge for its side and draws the line. Selecting the handle also selects the owning knot, hands
 * the handle to the tangent gizmo controller and updates the selection UI. Dragging through
 * MoveTangentKnot turns world movement into a change of the spline knot's in or out tangent and
 * rebuilds the extrusion. SetScale keeps the handle's size between minScale and maxScale as the
 * camera zooms.
 */
using UnityEngine;
using UnityEngine.Splines;

[RequireComponent(typeof(LineRenderer))]
public class ZoneTangentKnot : MonoBehaviour, ISelectable
{
    #region Variables
    public Color defaultColor;
    public Color selectedColor;
    
    public Color pressedColor;
    public Transform mainParent;
    public ZoneKnot assignedZoneKnot;
    public TangentType tangentType;
    
    /// <summary>
    /// The shader property ID is looked up once and shared by all instances for colour changes.
    /// </summary>
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    public LineRenderer lineRenderer;
    public MeshRenderer meshRenderer;

    public bool isSelected { get; private set; }
    public float minScale { get; set; }
    public float maxScale { get; set; }
    public UnityEngine.Events.UnityAction onSelect { get; set; }

    public bool isChanged;
    private Vector3 initialPosition;
    #endregion

    #region Unity Methods

    private void Awake()
    {
        // This sets the default clamp range for SetScale; a scale of 2 leaves the handle at 0.75.
        minScale = 0.1f;
        maxScale = 0.75f;
    }

    private void Start()
    {
        // The handle must be a child of a ZoneKnot; Start reads the knot from the parent instead
        // of relying on the serialized field.
        assignedZoneKnot = transform.parent.GetComponent<ZoneKnot>();
        UpdatePosition();
        UpdateLineRenderer();
        
        initialPosition = transform.position;
    }

    #endregion

    public void Select()
    {
        // All knots are deselected first and the owning knot is then selected again, so only this
        // handle's knot stays selected.
        SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectAllKnots();
        if (!assignedZoneKnot.isSelected)
        {
            assignedZoneKnot.Select();
        }
        
        SingletonMonoBehaviour<ZoneKnotTangentGizmoController>.instance.selectedZoneTangentKnot = this;
        // Other gizmos are turned off before the tangent gizmo controller reacts to the new
        // selection.
        SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();
        isSelected = true;
        // The pressed colour is used here, and the hover handlers leave it in place while the
        // handle is selected.
        SetKnotColor(pressedColor);
        
        SingletonMonoBehaviour<ZoneKnotTangentGizmoController>.instance.OnTangentSelected();
        SingletonMonoBehaviour<SelectionUIController>.instance.OnTangentSelected();
    }

    public void DeSelect()
    {
        // Deselecting does not reset the colour, and the owning knot stays selected.
        isSelected = false;
        SingletonMonoBehaviour<ZoneKnotTangentGizmoController>.instance.selectedZoneTangentKnot = null;

        SingletonMonoBehaviour<ZoneKnotTangentGizmoController>.instance.OnTangentDeselected();
        SingletonMonoBehaviour<SelectionUIController>.instance.OnTangentDeselected();
    }

    private void OnMouseEnter()
    {
        // Hover highlighting is suppressed while any selected zone is still open, and for a handle
        // that is selected.
        if(SingletonMonoBehaviour<ZoneManager>.instance.nonClosedSelectedZoneCount > 0) return;
        if(isSelected) return;
        SetKnotColor(selectedColor);
    }

    private void OnMouseExit()
    {
        if(SingletonMonoBehaviour<ZoneManager>.instance.nonClosedSelectedZoneCount > 0) return;
        if(isSelected) return;
        SetKnotColor(defaultColor);
    }

    public void SetKnotColor(Color color)
    {
        // Reading .material gives this renderer its own material instance, so only this handle
        // changes colour.
        meshRenderer.material.SetColor(BaseColor, color);
    }

    #region Update Methods
    public void UpdateLineRenderer()
    {
        if(lineRenderer == null || assignedZoneKnot == null) return;
        
        lineRenderer.widthMultiplier = SingletonMonoBehaviour<ZoneManager>.instance.outlineWidth;
        lineRenderer.SetPosition(0, transform.position);
        // The line's second point is raised 0.9 above the knot, while the handle itself sits 2
        // units above its edge.
        lineRenderer.SetPosition(1, assignedZoneKnot.transform.position + Vector3.up * 0.9f);

    }
    
    public Vector3 GetCurrentPosition()
    {
        return transform.localPosition;
    }

    public ZoneEdge closestEdge = new ZoneEdge();
    public void UpdatePosition()
    {
        // Update position based on the position of the knot and the tangent type
        if(tangentType == TangentType.In)
        {
            closestEdge = assignedZoneKnot.tangentInEdge;
        }
        else
        {
            closestEdge = assignedZoneKnot.tangentOutEdge;
        }
        // The handle is placed 2 units above the tangent edge for its side, which replaces any
        // position it had before.
        transform.position = closestEdge.transform.position + Vector3.up * 2f;

    }

    public void SetScale(float scaleAmount)
    {
        lineRenderer.widthMultiplier = SingletonMonoBehaviour<ZoneManager>.instance.outlineWidth;
        // For example, a zoom scale of 0.05 becomes 0.1, and a zoom scale of 1.2 becomes 0.75.
        var localScale = Mathf.Clamp(scaleAmount, minScale, maxScale);
        transform.localScale = Vector3.one * localScale;
    }
    
    public void MoveTangentKnot(Vector3 movementDelta)
    {
        transform.position += movementDelta;
        
        // Move the knot based on the tangent type
        UpdateLineRenderer();
        var container = assignedZoneKnot.assignedZone.zoneSplineContainer;
        var knot = container.Spline[assignedZoneKnot.knotID];
        // The world delta is converted into the container's local space and then into the knot's
        // own rotation frame, because Bezier tangents are stored relative to the knot.
        Vector3 localMovementDelta = container.transform.InverseTransformVector(movementDelta);
        var rotatedDelta = Quaternion.Inverse(knot.Rotation) * localMovementDelta;
        // Doubling makes the tangent move twice as far as the handle, so a 0.5 drag changes the
        // tangent by 1.
        rotatedDelta *= 2;
        
        switch (tangentType)
        {
            case TangentType.In:
                knot.TangentIn += (Unity.Mathematics.float3)rotatedDelta;
                break;
            
            case TangentType.Out:
                knot.TangentOut += (Unity.Mathematics.float3)rotatedDelta;
                break;
        }
        
        // The edited side is passed as the main tangent, so that side keeps the edit when the
        // knot's tangent mode links the two tangents.
        container.Spline.SetKnot(assignedZoneKnot.knotID, knot, tangentType == TangentType.In ? BezierTangent.In : BezierTangent.Out);
        assignedZoneKnot.assignedZone.zoneSplineExtrude.Rebuild();

        // Only the edge on this handle's side, as set by UpdatePosition, has its length
        // recalculated.
        if(closestEdge != null)
        {
            closestEdge.CalculateEdgeLength();
        }
        
        
    }
    
    #endregion

    public void ResetTangents()
    {
        var knot = assignedZoneKnot.assignedZone.zoneSplineContainer.Spline[assignedZoneKnot.knotID];
        // The reset goes to the command manager as a command holding the knot value read before
        // the reset.
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new ZoneTangentResetCommand(knot, this));

        
        // The gizmo controller is refreshed afterwards, as if the tangent had just been selected.
        SingletonMonoBehaviour<ZoneKnotTangentGizmoController>.instance.OnTangentSelected();
    }
    
}
