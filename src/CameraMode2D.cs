using System;
using UnityEngine;

/// <summary>
/// 2D top-down orthographic camera controller.
/// Supports pan (drag), zoom-to-cursor (scroll wheel), and frame-to-bounds.
/// The camera faces straight down, providing a classic CAD plan view.
/// </summary>
[Serializable]
public class CameraMode2D
{
    #region Inspector

    [Header("Pan")]
    [Tooltip("Pan speed multiplier for mouse/touch dragging")]
    [SerializeField] private float panSpeed = 1f;

    [Header("Keyboard Movement")]
    [Tooltip("Base keyboard pan speed (multiplier applied to orthographic size per second). Speed scales with zoom for consistent feel.")]
    [SerializeField] private float keyboardPanSpeed = 1.5f;

    [Tooltip("Speed multiplier applied while Shift is held during keyboard pan")]
    [SerializeField] private float keyboardSprintMultiplier = 3f;

    [Header("Zoom")]
    [Tooltip("Zoom speed multiplier for scroll wheel")]
    [SerializeField] private float zoomSpeed = 5f;

    [Tooltip("Minimum orthographic size (closest zoom)")]
    [SerializeField] private float minOrthoSize = 1f;

    [Tooltip("Maximum orthographic size (farthest zoom)")]
    [SerializeField] private float maxOrthoSize = 500f;

    [Tooltip("When true, zooming keeps the point under the cursor fixed in world space")]
    [SerializeField] private bool zoomToCursor = true;

    #endregion

    #region Properties

    /// <summary>Current orthographic size of the camera. Read-only.</summary>
    public float CurrentOrthoSize { get; private set; }

    /// <summary>Fires whenever the camera zoom level changes.</summary>
    public event Action<float> OnZoomChanged;

    #endregion

    #region Public API

    /// <summary>
    /// Switch the camera to orthographic projection and record its current size.
    /// </summary>
    public void Activate(Camera cam)
    {
        cam.orthographic = true;
        CurrentOrthoSize = cam.orthographicSize;
    }

    /// <summary>
    /// Apply a scroll-wheel zoom step. If zoomToCursor is true, the world point
    /// under the cursor stays fixed in screen space during the zoom.
    /// </summary>
    public void HandleZoom(Camera cam, float scrollDelta)
    {
        if (Mathf.Approximately(scrollDelta, 0f))
        {
            return;
        }

        if (zoomToCursor)
        {
            // World point under cursor before zoom
            Vector3 mouseScreen = Input.mousePosition;
            mouseScreen.z = cam.nearClipPlane;
            var worldBefore = cam.ScreenToWorldPoint(mouseScreen);

            ApplyZoom(cam, scrollDelta);

            // World point under cursor after zoom
            var worldAfter = cam.ScreenToWorldPoint(mouseScreen);
            cam.transform.position += worldBefore - worldAfter;
        }
        else
        {
            ApplyZoom(cam, scrollDelta);
        }

        CurrentOrthoSize = cam.orthographicSize;
        OnZoomChanged?.Invoke(CurrentOrthoSize);
    }

    /// <summary>
    /// Pan the camera by a screen-pixel delta. The pan delta is scaled by the current
    /// orthographic size so the feel is consistent at any zoom level.
    /// </summary>
    public void HandlePan(Camera cam, Vector2 mouseDelta)
    {
        float worldUnitsPerPixel = cam.orthographicSize * 2f / Screen.height;
        var right = cam.transform.right;
        var up = cam.transform.up;

        var panOffset = (-mouseDelta.x * right - mouseDelta.y * up) * worldUnitsPerPixel * panSpeed;
        cam.transform.position += panOffset;
    }

    /// <summary>
    /// Pan using held keys. Speed scales with orthographic size so keyboard navigation
    /// feels consistent at any zoom level. Shift triggers sprint.
    /// </summary>
    public void HandleKeyboardPan(Camera cam, Vector3 input, bool sprint, float dt)
    {
        if (Mathf.Approximately(input.x, 0f) && Mathf.Approximately(input.z, 0f))
            return;

        float speed = keyboardPanSpeed * cam.orthographicSize * (sprint ? keyboardSprintMultiplier : 1f) * dt;
        var right = cam.transform.right;
        var up = cam.transform.up;
        var offset = (right * input.x + up * input.z) * speed;
        cam.transform.position += offset;
    }

    /// <summary>
    /// Single-finger drag pan for touch devices.
    /// </summary>
    public void HandleTouchPan(Camera cam, Touch touch)
    {
        if (touch.phase != TouchPhase.Moved)
        {
            return;
        }

        float worldUnitsPerPixel = cam.orthographicSize * 2f / Screen.height;
        var right = cam.transform.right;
        var up = cam.transform.up;

        var panOffset = (-touch.deltaPosition.x * right - touch.deltaPosition.y * up)
            * worldUnitsPerPixel * panSpeed;
        cam.transform.position += panOffset;
    }

    /// <summary>
    /// Pinch-to-zoom for two-finger touch input.
    /// </summary>
    public void HandlePinchZoom(Camera cam, Touch t0, Touch t1)
    {
        var prevPos0 = t0.position - t0.deltaPosition;
        var prevPos1 = t1.position - t1.deltaPosition;
        float prevDist = (prevPos0 - prevPos1).magnitude;
        float currDist = (t0.position - t1.position).magnitude;

        if (prevDist < 0.01f)
        {
            return;
        }

        float zoomFactor = prevDist / currDist;
        float newSize = Mathf.Clamp(cam.orthographicSize * zoomFactor, minOrthoSize, maxOrthoSize);
        cam.orthographicSize = newSize;
        CurrentOrthoSize = newSize;
        OnZoomChanged?.Invoke(CurrentOrthoSize);
    }

    /// <summary>
    /// Frame the camera to fit a given world bounds in view. Centers over the bounds
    /// and adjusts orthographic size to contain the longer of the bounds dimensions.
    /// </summary>
    public void FrameBounds(Camera cam, Bounds bounds)
    {
        var camPos = cam.transform.position;
        cam.transform.position = new Vector3(bounds.center.x, camPos.y, bounds.center.z);

        // Half-width accounts for screen aspect ratio
        float halfWidth = bounds.size.x / cam.aspect / 2f;
        float halfHeight = bounds.size.z / 2f;

        cam.orthographicSize = Mathf.Clamp(
            Mathf.Max(halfWidth, halfHeight) * 1.1f, minOrthoSize, maxOrthoSize);
        CurrentOrthoSize = cam.orthographicSize;
        OnZoomChanged?.Invoke(CurrentOrthoSize);
    }

    /// <summary>Returns the default top-down camera transform for this mode.</summary>
    public void GetDefaultTransform(out Vector3 position, out Quaternion rotation, out float orthoSize)
    {
        position = new Vector3(0f, 50f, 0f);
        rotation = Quaternion.Euler(90f, 0f, 0f);
        orthoSize = 20f;
    }

    #endregion

    #region Private

    private void ApplyZoom(Camera cam, float scrollDelta)
    {
        float zoomDelta = scrollDelta * zoomSpeed * cam.orthographicSize * 0.1f;
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - zoomDelta,
            minOrthoSize, maxOrthoSize);
    }

    #endregion
}
