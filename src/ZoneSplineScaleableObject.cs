/*
 * Keeps a zone's extruded spline tube readable at any zoom level. While enabled it is registered
 * with ScaleManager, and it rebuilds the extrusion only when the zone is selected and the radius
 * changed.
 */
using UnityEngine;
using UnityEngine.Splines;

public class ZoneSplineScaleableObject : MonoBehaviour , IScaleableKnot
{

    public SplineExtrude extruder;
    public Zone zone;
    public float minScale {get;set;}
    public float maxScale{ get; set; }

    void Awake()
    {
        minScale = 0.25f;
        maxScale = 1.5f;
    }

    private void OnEnable()
    {
        ScaleManager.instance.AddScaleableKnot(this);
    }

    private void OnDisable()
    {
        ScaleManager.instance.RemoveScaleableKnot(this);
    }

    public void SetScale(float scaleAmount)
    {
        // scaleAmount is not used. For example, an orthographic size of 30 gives a radius of 0.4,
        // clamped between 0.1 and 1.75.
        float radius = Mathf.Clamp(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 75f, 0.1f, 1.75f);
        if (extruder.Radius != radius && zone.isSelected)
        {
            extruder.Radius = radius;
            extruder.Rebuild();
        }
    }

}
