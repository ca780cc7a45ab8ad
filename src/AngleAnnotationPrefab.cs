/*
 * Draws an arc and a degree label at the single selected knot of a closed shape, between the
 * directions to its two neighbouring knots. InitializeAngleAnnotation computes the arms and the
 * angle, DrawAngleArc samples the arc points and stores the middle one, and SetAngleText then
 * places and rotates the label from that point. Camera zoom events go to
 * UpdateAngleAnnotationScale, which rescales the arc radius, line width and label, then redraws
 * through ShowAngleForSelectedKnot. Highlight and ResetColor recolor a per-instance copy of the
 * arc material.
 */
using TMPro;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class AngleAnnotationPrefab : MonoBehaviour
{
    /// <summary>
    /// Highlight applies highlightColor and ResetColor applies defaultColor to the arc material.
    /// </summary>
    private Color highlightColor = new Color(0.01179245f, 0.4373424f, 0.6f, 1f);
    private Color defaultColor = new Color(0.04705874f, 0.6862744f, 0.7803922f, 1f);
    public LineRenderer angleArcLineRenderer;
    private Material instanceMaterial;
    private float angleAnnotationLineWidth = 1.5f;

    public Vector3 centralPointPosition;
    public float angle;
    public Vector3 midArcPoint;

    private Vector3 startVectors;
    private Vector3 endVectors;
    private int arcSegments = 20;
    private float arcRadius = 0.5f;
    private float angleOffset = 1f;

    public GameObject angleTextCanvas;
    public TextMeshProUGUI angleText;
    public GameObject angleTextParent;
    public float textZoomingRatio = 1.5f;

    private float areaRatio;

    private float angleTextOffset = 0.35f;
    public float zoomingAngleOffset = 2f;
    public float MaxZoomingAngleOffset = 10f;
    public float MinZoomingAngleOffset = 1f;
    public float anglePositionZoomConstant = 2f;
    public float lineRendererZoomConstant = 10f;
    public float textZoomConstant = 10f;
    /// <summary>
    /// Static, so every instance shares it and the last SetAngleText call decides its value.
    /// </summary>
    public static Vector3 directionToCenter;
    private Vector3 initScale;
    private Vector3 midPoint;
    private float orthographicValue;
    public bool showAngleText = false;

    private void Start()
    {
        // Removing before adding keeps exactly one subscription, because OnEnable runs before
        // Start and may already have subscribed.
        Singleton<CameraViewController>.instance.onOrthographicZooming -= HandleOrthographicZooming;
        Singleton<CameraViewController>.instance.onOrthographicZooming += HandleOrthographicZooming;
    }

    // Subscribe to the event
    void OnEnable()
    {
        // OnEnable can run before the camera singleton exists; Start subscribes later in that
        // case.
        if (Singleton<CameraViewController>.instance == null)
            return;
        Singleton<CameraViewController>.instance.onOrthographicZooming -= HandleOrthographicZooming;
        Singleton<CameraViewController>.instance.onOrthographicZooming += HandleOrthographicZooming;
    }

    // Unsubscribe from the event
    void OnDisable()
    {
        Singleton<CameraViewController>.instance.onOrthographicZooming -= HandleOrthographicZooming;
    }

    private void HandleOrthographicZooming()
    {
        UpdateAngleAnnotationScale(Singleton<CameraViewController>.instance.orthographicCam.m_Lens
            .OrthographicSize);
    }

    private void Awake()
    {
        InitializeLineRenderers();
    }

    /// <summary>
    /// Initialize is LineRenderers
    /// </summary>
    public void InitializeLineRenderers()
    {
        // The arc gets its own material copy, so Highlight and ResetColor recolor only this arc.
        instanceMaterial = new Material(angleArcLineRenderer.material);
        angleArcLineRenderer.material = instanceMaterial;
        angleArcLineRenderer.material.color = defaultColor;
        
        angleTextParent.SetActive(false);

    }

    public void Highlight()
    {
        instanceMaterial.color = highlightColor;
    }

    public void ResetColor()
    {
        instanceMaterial.color = defaultColor;
    }

    /// <summary>
    /// Deactivate text Activeness, if user want to toggle off angle actieness
    /// </summary>
    public void DeactivateTextActiveness()
    {
        angleArcLineRenderer.enabled = false;
        angleTextParent.SetActive(false);
    }

    /// <summary>
    /// Show the angle if knot is selected
    /// </summary>
    public void ShowAngleForSelectedKnot()
    {
        // The arc is drawn only for exactly one selected knot, with showAngleText on and no
        // tangent on that knot; any other case falls through and hides the arc and label.
        if (ZoneKnotManager.instance.selectedKnots.Count == 1)
        {
            if (showAngleText)
            {
                if (ZoneKnotManager.instance.IsSelectedKnotHaveTangent() == false)
                {
                    Vector3 point1 = ZoneKnotManager.instance.selectedKnots[0].tangentInEdge.rightKnot.transform
                        .position;
                    Vector3 point2 = ZoneKnotManager.instance.selectedKnots[0].tangentOutEdge.leftKnot.transform
                        .position;

                    InitializeAngleAnnotation(point1, point2);
                    return;
                }
            }
        }

        angleArcLineRenderer.enabled = false;
        angleTextParent.SetActive(false);
    }

    /// <summary>
    /// Use this if user want to toggle the angle, it will automatically show the angle that came closed to selected knot
    /// </summary>
    /// <param name="leftKnot"></param>
    /// <param name="rightKnot"></param>
    public void InitializeAngleAnnotation(Vector3 leftKnot, Vector3 rightKnot)
    {
        // The vertex is always the selected knot's position; the two arguments only supply the arm
        // endpoints.
        centralPointPosition = ZoneKnotManager.instance.selectedKnots[0].transform.position;
        startVectors = (leftKnot - centralPointPosition).normalized;
        endVectors = (rightKnot - centralPointPosition).normalized;
        // Vector3.Angle is unsigned, so the value is always between 0 and 180.
        angle = Vector3.Angle(startVectors, endVectors);
        midPoint = (startVectors + endVectors).normalized;
        angleArcLineRenderer.enabled = true;
        angleTextParent.SetActive(true);
        DrawAngleArc();
    }

    public void DrawAngleArc()
    {
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        // An arm is zero when a neighbour sits exactly on the vertex, which leaves no direction to
        // sweep from.
        if (startVectors == Vector3.zero || endVectors == Vector3.zero)
        {
            return;
        }

        // The cross product is zero when the arms are parallel, for example at 0 or 180 degrees,
        // so Vector3.up is used as the rotation axis instead.
        Vector3 planeNormal = Vector3.Cross(startVectors, endVectors);
        if (planeNormal == Vector3.zero)
        {
            planeNormal = Vector3.up;
        }

        planeNormal.Normalize();

        // 20 segments need 21 points so that both arm ends are included.
        angleArcLineRenderer.positionCount = arcSegments + 1;
        // With the defaults (0.5 + 1) * 2 gives a radius of 3 units; zooming changes
        // zoomingAngleOffset and so the radius.
        float combinedArcRadiusAndOffset = (arcRadius + angleOffset) * zoomingAngleOffset;
        for (int i = 0; i <= arcSegments; i++)
        {
            float t = (float)i / arcSegments;

            // Rotating the start arm about the normal by angle * t sweeps from the start arm (t =
            // 0) to the end arm (t = 1).
            Vector3 rotatePoint =
                Quaternion.AngleAxis(Mathf.Lerp(0f, angle, t), planeNormal) * startVectors;
            // The 0.01 lift raises every arc point slightly above the height of the vertex.
            Vector3 finalPoint = centralPointPosition + rotatePoint.normalized * combinedArcRadiusAndOffset +
                                 new Vector3(0, 0.01f, 0);

            angleArcLineRenderer.SetPosition(i, finalPoint);
            // With 20 segments this is point 10, the arc's middle, which SetAngleText uses as the
            // label anchor.
            if (i == arcSegments / 2)
            {
                midArcPoint = finalPoint;
            }
        }

        SetAngleText();
    }

    public void SetAngleText()
    {
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        // The label is placed only for one selected closed zone, even though DrawAngleArc may
        // already have drawn the arc.
        if (ZoneManager.instance.selectedZones.Count != 1 || !ZoneManager.instance.selectedZones[0].isClosed)
        {
            return;
        }

        directionToCenter = (centralPointPosition - midArcPoint).normalized;
        // The label starts 0.2 units in from the arc middle, toward the vertex.
        Vector3 targetAngleTextCanvasPosition = midArcPoint + directionToCenter * 0.2f;

        // The offset grows with the text's vertical scale, pushing a larger label further along
        // the direction to the vertex.
        Vector3 angleTextYPos = (angleText.GetComponent<RectTransform>().localScale.y / 2 - angleTextOffset) * directionToCenter;
        // Adjust position to ensure it stays within bounds
        angleTextCanvas.transform.position =
            targetAngleTextCanvasPosition + angleTextYPos + Vector3.up + Vector3.right*1.5f;
        angleTextCanvas.transform.rotation =
            Quaternion.LookRotation(directionToCenter) * Quaternion.Euler(90,180,0);

        // Two decimals with a leading space, so 90 becomes " 90.00°".
        angleText.text = string.Format(" {0:0.00}°", angle);
    }

    public void ToggleAngleAnnotationActiveState(bool isActive)
    {
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        // Enabling needs exactly one closed selected zone; disabling is always applied once any
        // zone is selected.
        if ((ZoneManager.instance.selectedZones.Count == 1 && ZoneManager.instance.selectedZones[0].isClosed) && isActive
            || isActive == false)
        {
            angleArcLineRenderer.enabled = isActive;
            angleTextParent.SetActive(isActive);
        }
    }

    public void UpdateAngleAnnotationScale(float orthographicSize)
    {
        // Example: size 10 gives width 1, offset clamp(5, 1, 10) = 5 and label scale 1 * 1.5 =
        // 1.5; size 20 gives offset 10.
        float lineWidth = orthographicSize / lineRendererZoomConstant;
        float textZoom = orthographicSize / textZoomConstant;
        zoomingAngleOffset = Mathf.Clamp(orthographicSize / anglePositionZoomConstant, MinZoomingAngleOffset, MaxZoomingAngleOffset);
                                         
        // Width and label scale change only while the offset is strictly inside its clamp range;
        // at either limit they keep their last values.
        if (zoomingAngleOffset != MaxZoomingAngleOffset && zoomingAngleOffset != MinZoomingAngleOffset)
        {
            angleArcLineRenderer.startWidth = lineWidth;
            angleArcLineRenderer.endWidth = lineWidth;
            angleTextParent.transform.localScale = Vector3.one * (textZoom * textZoomingRatio);
        }
        // Redraws the arc so the new zoomingAngleOffset takes effect.
        ShowAngleForSelectedKnot();
    }
}
