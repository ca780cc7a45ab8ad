/*
 * Animates the angle arc and its label on hover: EnlargeLine and ShrinkLine each start a coroutine
 * that interpolates line width, text scale and label position over transitionDuration. Only one
 * animation runs at a time, held in widthChangeCoroutine. EnlargeLine records the label position
 * that ShrinkLine returns to, and neither starts while
 * ShowDistanceBetweenPoints.instance.canDisplayAnnotationZoom is true.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Splines;

public class AngleLineRenderer : MonoBehaviour
{
    public LineRenderer angleArcLineRenderer;
    private Coroutine widthChangeCoroutine;

    
    public float maxWidth = 3f;
    public float transitionDuration = 0.5f;
    private float moveDistance = 0.2f;
    private Vector3 originalCanvasPosition;
    private bool labelAwayFromRest;

    public TextMeshProUGUI angleText;
    public GameObject angleTextCanvas;

    public void EnlargeLine()
    {
        if (widthChangeCoroutine != null)
        {
            // Stopping the running animation keeps two coroutines from writing the same width;
            // this happens even when the flag below blocks the new one.
            StopCoroutine(widthChangeCoroutine);
        }
        if (ShowDistanceBetweenPoints.instance.canDisplayAnnotationZoom == false)
        {
            if (!labelAwayFromRest)
            {
                originalCanvasPosition = angleTextCanvas.transform.position;
                labelAwayFromRest = true;
            }
            // Enlarging goes from width 1 to maxWidth, label scale 0.5 to 1.2, and moves the label
            // 0.2 units along its forward direction.
            widthChangeCoroutine = StartCoroutine(
                ChangeLineWidthAndTextScale(1, maxWidth, 0.5f, 1.2f, false, moveDistance));
        }
    }

    public void ShrinkLine()
    {
        if (widthChangeCoroutine != null)
        {
            StopCoroutine(widthChangeCoroutine);
        }
        if (ShowDistanceBetweenPoints.instance.canDisplayAnnotationZoom == false)
        {
            // Starting from the current width lets an interrupted enlarge shrink back smoothly
            // from wherever it stopped.
            widthChangeCoroutine = StartCoroutine(ChangeLineWidthAndTextScale(
                angleArcLineRenderer.startWidth, 1,
                angleText.transform.localScale.x, 0.5f, true, 0.4f));
        }
    }

    private IEnumerator ChangeLineWidthAndTextScale(float startWidth, float targetWidth, float startTextScale,
        float targetTextScale, bool isShrinking, float targetMoveDistance)
    {
        float elapsedTime = 0f;
        // Capture the initial position of the canvas before the animation starts
        Vector3 initialPosition = angleTextCanvas.transform.position;

        // Example: with a duration of 0.5 and 0.25 elapsed, t is 0.5, so an enlarge sets width 2
        // and label scale 0.85.
        while (elapsedTime < transitionDuration)
        {
            float t = elapsedTime / transitionDuration;

            // Interpolate the width
            float newWidth = Mathf.Lerp(startWidth, targetWidth, t);
            angleArcLineRenderer.startWidth = newWidth;
            angleArcLineRenderer.endWidth = newWidth;

            // Interpolate the font size
            float newSize = Mathf.Lerp(startTextScale, targetTextScale, t);
            angleText.transform.localScale = Vector3.one * newSize;

            if (isShrinking)
            {
                angleTextCanvas.transform.position = Vector3.Lerp(initialPosition, originalCanvasPosition,
                    t);
            }
            else if(!isShrinking)
            {
                // Forward is read every frame, so rotating the label during the animation changes
                // where it ends up.
                Vector3 translatePosDistance = angleTextCanvas.transform.forward * targetMoveDistance;
                angleTextCanvas.transform.position = Vector3.Lerp(originalCanvasPosition,
                    initialPosition + translatePosDistance, elapsedTime / transitionDuration);
            }
            
            // Frame time drives progress, so the number of steps depends on frame rate.
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Ensure the final values are set accurately
        angleArcLineRenderer.startWidth = targetWidth;
        angleArcLineRenderer.endWidth = targetWidth;
        angleText.transform.localScale = Vector3.one * targetTextScale;
        if (isShrinking)
        {
            angleTextCanvas.transform.position = originalCanvasPosition;
            labelAwayFromRest = false;
        }
        else if(!isShrinking)
        {
            Vector3 translatePosDistance = angleTextCanvas.transform.forward * targetMoveDistance;
            angleTextCanvas.transform.position = initialPosition +
                                                               translatePosDistance;
        }
    }
}
