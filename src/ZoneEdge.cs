/*
 * Represents one edge between two neighbouring knots of a zone's spline. It sits midway between
 * its knots, lies flat along the line joining them, shows the curve length in a label, and tints
 * and outlines itself on hover and selection. While enabled it is registered with ScaleManager,
 * which resizes it through SetScale. Initialize must run before the position, rotation and length
 * methods, because they read the zone and the knots it stores. Length changes are not applied
 * directly; they are queued as commands on NewCommandManager.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;
using File = System.IO.File;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class ZoneEdge : MonoBehaviour, ISelectable , IScaleableKnot
{
    [NonSerialized] public bool selected;

    [NonSerialized] public Zone assignedZone;

    MeshRenderer meshRenderer;

    public ZoneKnot leftKnot;
    public ZoneKnot rightKnot;

    public Color defaultColor;
    public Color selectedColor;
    public Color pressedColor;

    public int edgeID;

    public TextMeshProUGUI distanceText;

    public float length;

    public bool isSelected { get; set; }
    public float minScale { get; set; }
    public float maxScale { get; set; }

    public BezierCurve OldBezierCurveBetweenKnots;
    [SerializeField] public Outline selectionOutline;
    public bool shouldHideEdge;
    public float outlineWidthConstant = 5f;
    void Awake()
    {
        minScale = 0.75f;
        maxScale = 4f;
    }


    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    private void OnEnable()
    {
        ScaleManager.instance.AddScaleableKnot(this);
    }

    private void OnDisable()
    {
        ScaleManager.instance.RemoveScaleableKnot(this);
    }

    void Update()
    {
        // Copies the property into the serialized-looking field every frame, so `selected` can lag
        // `isSelected` by up to one frame.
        selected = isSelected;
    }

    public void Initialize(Zone zone, ZoneKnot leftKnot, ZoneKnot rightKnot, int edgeID)
    {
        this.assignedZone = zone;
        this.leftKnot = leftKnot;
        this.rightKnot = rightKnot;
        this.edgeID = edgeID;
        UpdateBezierCurveBetweenTwoKnots();
        UpdateRotation();
    }

    private void UpdateBezierCurveBetweenTwoKnots()
    {
        // The knots are looked up in the zone's spline by their knotID. The curve runs from the
        // right knot to the left one and is cached for CalculateEdgeLength.
        BezierKnot leftBezierKnot = assignedZone.zoneSplineContainer.Spline[leftKnot.knotID];
        BezierKnot rightBezierKnot = assignedZone.zoneSplineContainer.Spline[rightKnot.knotID];

        OldBezierCurveBetweenKnots = new BezierCurve(rightBezierKnot, leftBezierKnot);
    }

    private void OnMouseEnter()
    {
        if (isSelected)
        {
            return;
        }

        SetEdgeColor(selectedColor);
    }

    private void OnMouseExit()
    {
        if (isSelected)
        {
            return;
        }

        SetEdgeColor(defaultColor);
    }

    public void Select()
    {
        // Gizmos and knot selections are cleared before the edge registers itself with the edge
        // manager, so only this edge stays selected.
        SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();
        SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectAllKnots();

        SingletonMonoBehaviour<ZoneEdgeManager>.instance.SelectEdge(this);

        SetEdgeColor(pressedColor);

        selectionOutline.enabled = true;
        isSelected = true;
        SingletonMonoBehaviour<SelectionUIController>.instance.OnEdgeSelected();
    }

    public void DeSelect()
    {
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.DeselectEdge(this);

        SetEdgeColor(defaultColor);
        isSelected = false;
        selectionOutline.enabled = false;
        
        SingletonMonoBehaviour<SelectionUIController>.instance.OnEdgeDeselected();

    }

    static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

    public void SetEdgeColor(Color color)
    {
        meshRenderer.material.SetColor(BaseColor, color);
    }

    public void UpdatePosition()
    {
        transform.position = (leftKnot.transform.position + rightKnot.transform.position) / 2;
        UpdateRotation();
        CalculateEdgeLength();
    }

    public void UpdateRotation()
    {
        // The look direction points from the right knot to the left knot. X is then forced to 90
        // degrees so the edge lies flat.
        Quaternion quaternion = Quaternion.LookRotation((leftKnot.transform.position - rightKnot.transform.position).normalized);

        transform.rotation = transform.rotation = Quaternion.Euler(90, quaternion.eulerAngles.y, quaternion.eulerAngles.z);

        // DeltaAngle maps z into the range -180 to 180. For example, z = 200 gives -160, which
        // meets the test, so z becomes 380 (the same as 20).
        float signedZ = Mathf.DeltaAngle(0, transform.rotation.eulerAngles.z);

        if (signedZ <= 0 && Mathf.Abs(signedZ) > 90)
        {
            transform.rotation = Quaternion.Euler(90, quaternion.eulerAngles.y, quaternion.eulerAngles.z + 180);
        }

        UpdateDistanceTextRotation();
    }

    /// <summary>
    /// Does nothing when the edge has no label. Otherwise it rebuilds the curve first, so the
    /// length reflects the knots' current positions and tangents.
    /// </summary>
    public void CalculateEdgeLength()
    {
        if (distanceText == null)
        {
            return;
        }

        distanceText.gameObject.SetActive(ZoneEdgeManager.instance.shouldShowLength);
        UpdateBezierCurveBetweenTwoKnots();

        length = CurveUtility.CalculateLength(OldBezierCurveBetweenKnots);

        distanceText.text = length.ToString("0.00");
    }

    public void Delete()
    {
        if (isSelected)
        {
            DeSelect();
        }

        // The edge is removed from the zone's dictionary by edgeID. SetActive(false) runs
        // OnDisable at once, which unregisters it from ScaleManager, and Destroy then removes the
        // object at the end of the frame.
        assignedZone.ZoneEdges.Remove(edgeID);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void UpdateDistanceTextRotation()
    {
        Vector3 eulerAngles = transform.localEulerAngles;

        Vector3 angle360 = new Vector3(NormalizeAngle(eulerAngles.x), NormalizeAngle(eulerAngles.y), NormalizeAngle(eulerAngles.z));

        if (Mathf.Abs(angle360.y) < 90)
        {
            distanceText.transform.localRotation = Quaternion.Euler(0, 0, -90);
        }
        else
        {
            distanceText.transform.localRotation = Quaternion.Euler(0, 0, 90);
        }
    }

    /// <summary>
    /// Returns how far an angle in 0 to 360 lies from 0, in 0 to 180. For example, 270 becomes -90
    /// and then 90, and 30 stays 30.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        angle = angle > 180 ? angle - 360 : angle;

        if (angle < 0)
        {
            angle *= -1;
        }

        return angle;
    }

    public void SetScale(float scaleAmount)
    {
        // Halves the input and clamps it between the limits set in Awake. For example, 10 becomes
        // 5 and is clamped to 4, and 1 becomes 0.5 and is raised to 0.75.
        float scale = Mathf.Clamp(scaleAmount / 2, minScale, maxScale);
        transform.localScale = Vector3.one * scale;
    }

    public void ChangeLength(float targetLength , KnotMovementMode mode)
    {
        // Lengths of 0.01 or less are ignored. The command receives the `length` stored by the
        // last CalculateEdgeLength as the old value.
        if (targetLength <= 0.01f)
        {
            return;
        }

        ChangeEdgeLengthCommand command = new ChangeEdgeLengthCommand(this, leftKnot, rightKnot, targetLength , length , mode);
        NewCommandManager.instance.AddCommand(command);
    }
    
    public void CheckActiveness()
    {
        // The curve between the two knots is bent by the left knot's In handle and the right knot's Out handle.
        if (leftKnot.tangentIn.isChanged || rightKnot.tangentOut.isChanged)
        {
            // shouldHideEdge records why the edge was hidden, so an inactive edge can be told
            // apart from one that is simply off.
            shouldHideEdge = true;
            gameObject.SetActive(false);
            return;
        }
        
        shouldHideEdge = false;
        gameObject.SetActive(true);
    }

    // Make the Outline more stable
    public void UpdateOutline()
    {
        // The width follows the zoom. For example, an orthographic size of 20 with the constant 5
        // gives an outline width of 4.
        selectionOutline.OutlineWidth = CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize /
                                        outlineWidthConstant;
    }
}
