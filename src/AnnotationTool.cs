/*
 * Sets every dimension line in the array to a fixed width at both ends when
 * InitializeLineRenderers is called.
 */
using UnityEngine;

public class AnnotationTool : MonoBehaviour
{
    
    [Header("Dimension Annotation Settings")]
    public LineRenderer[] dimensionLinesRenderer;
    private float dimensionAnnotationLineWidth = 0.05f;
    /// <summary>
    /// Initialize is LineRenderers
    /// </summary>
    public void InitializeLineRenderers()
    {
        foreach (LineRenderer lineRenderer in dimensionLinesRenderer)
        {
            lineRenderer.startWidth = dimensionAnnotationLineWidth;
            lineRenderer.endWidth = dimensionAnnotationLineWidth;
        }
    }
}
