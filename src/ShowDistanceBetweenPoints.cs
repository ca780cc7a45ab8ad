/*
 * Singleton that connects the angle display toggle to AngleAnnotationPrefab.
 * SetAngleDisplayToggler stores the toggle state for closed zones, and UpdateAngleDisplay either
 * annotates the single selected knot through ToggleAngleAnnotation and AnnotateAngle or hides the
 * annotation. CalculateAngleBetweenKnots keeps the two arm directions in fields from which
 * AnnotateAngle passes the arms' end points on. canDisplayAnnotationZoom is read by AngleLineRenderer to block hover animations.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;

public class ShowDistanceBetweenPoints : SingletonMonoBehaviour<ShowDistanceBetweenPoints>
{
    private BezierKnot currentKnot;

    // I recommend to use it for public methods if you want to access it, not for private methods
    public AngleAnnotationPrefab angleAnnotationPrefab;

    public bool canDisplayAnnotation;

    /// <summary>
    /// While true, AngleLineRenderer does not start its enlarge or shrink animations.
    /// </summary>
    public bool canDisplayAnnotationZoom;

    public float angle;

    public bool isAngleDisplayOn;

    private Vector3 angleDirectionA;
    private Vector3 angleDirectionB;

    /// <summary>
    /// Compares exact world positions after TransformPoint and returns the first match; with no
    /// match it returns 0, the same as a match at index 0.
    /// </summary>
    private int GetKnotVerticesIndex(Vector3 targetWorldPosition, Vector3[] vertices)
    {
        for (int i = 0; i < vertices.Length; i++)
        {
            if (transform.TransformPoint(vertices[i]) == targetWorldPosition)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// The unsigned angle becomes a reflex angle when the cross of the arms points away from the
    /// last selected knot, for example 90 becomes 270.
    /// </summary>
    private float CalculateAngleBetweenKnots(Vector3 point1, Vector3 center, Vector3 point2)
    {
        angleDirectionA = point1 - center;
        angleDirectionB = point2 - center;

        angle = Vector3.Angle(angleDirectionA, angleDirectionB);

        // Use cross product to determine the sign of the angle
        Vector3 cross = Vector3.Cross(angleDirectionA, angleDirectionB).normalized;
        Vector3 selectedKnotLook =
            (ZoneKnotManager.instance.lastSelectedKnot.transform.position - center).normalized;
        if (Vector3.Dot(cross, selectedKnotLook) < 0)
        {
            angle = 360 - angle;
        }

        return angle;
    }

    #region ANGLE ANNOTATION METHODS

    /// <summary>
    /// Method for angle annotation, if u want to toggle angle just use ToggleAngleAnnotation
    /// </summary>
    public void AnnotateAngle()
    {
        // Runs only with exactly one selected knot.
        if (ZoneKnotManager.instance.selectedKnots.Count < 1 || ZoneKnotManager.instance.selectedKnots.Count > 1)
        {
            return;
        }

        angleAnnotationPrefab.centralPointPosition = ZoneKnotManager.instance.selectedKnots[0].transform.position;
        angleAnnotationPrefab.angle = CalculateAngleBetweenKnots(
            ZoneKnotManager.instance.selectedKnots[0].tangentInEdge.rightKnot.transform.position,
            ZoneKnotManager.instance.selectedKnots[0].transform.position,
            ZoneKnotManager.instance.selectedKnots[0].tangentOutEdge.rightKnot.transform.position);
        // The annotation takes the arms' end points, so the directions are added back to the vertex.
        Vector3 center = ZoneKnotManager.instance.selectedKnots[0].transform.position;
        angleAnnotationPrefab.InitializeAngleAnnotation(center + angleDirectionA, center + angleDirectionB);
    }

    /// <summary>
    /// Function used to determine toggle angle is on, don't forget to invoke it after you set toggle
    /// </summary>
    /// <param name="toggle"></param>
    public void SetAngleDisplayToggler(Toggle toggle)
    {
        // Toggle changes are ignored while the last selected knot belongs to an open zone.
        if (ZoneKnotManager.instance.lastSelectedKnot.assignedZone.isClosed)
        {
            isAngleDisplayOn = toggle.isOn;
        
            UpdateAngleDisplay();
        }
    }

    public void ToggleAngleAnnotation(bool toggleState)
    {
        // Annotates only with the display switched on and exactly one non-null selected knot.
        if (ZoneKnotManager.instance.selectedKnots.Count == 1 && isAngleDisplayOn == true &&
            ZoneKnotManager.instance.selectedKnots[0] != null)
        {
            AnnotateAngle();
            angleAnnotationPrefab.ToggleAngleAnnotationActiveState(toggleState);
        }
    }

    public void UpdateAngleDisplay()
    {
        // When on, it annotates and enables; otherwise it only hides.
        if (isAngleDisplayOn)
        {
            ToggleAngleAnnotation(isAngleDisplayOn);
            SetTextActivenessAngle(true);
        }
        else if (!isAngleDisplayOn || ZoneKnotManager.instance.selectedKnots.Count <= 0)
        {
            SetTextActivenessAngle(false);
        }
    }

    public void SetTextActivenessAngle(bool newSetting)
    {
        // Enabling still depends on the prefab's check for a single closed selected zone.
        angleAnnotationPrefab.ToggleAngleAnnotationActiveState(newSetting);
    }

    #endregion
}
