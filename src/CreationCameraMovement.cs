/*
 * Moves this object, which carries a Cinemachine virtual camera, as an overhead camera. Each frame
 * Update runs edge-of-screen panning first, then middle-mouse drag panning. Then, if the scroll
 * wheel moved and the shared CameraViewController reports orthographic mode, it zooms by changing
 * the lens orthographic size. Free zoom only resizes the lens, while targeted zoom also slides the
 * camera toward the point under the cursor. Both zoom paths retune panSpeed so that panning scales
 * with how far out the view is.
 */
using Cinemachine;
using UnityEngine;

public class CreationCameraMovement : MonoBehaviour
{
    [SerializeField] private CinemachineVirtualCamera virtualCamera;

    private float zoomSpeed = 10f;
    /// <summary>
    /// Multiplies every scroll delta; at 1, wheel-forward (positive input) shrinks the orthographic
    /// size and so zooms in.
    /// </summary>
    private int zoomInverter = 1;

    public float smoothSpeed = 5f;
    /// <summary>
    /// Serialized, but UpdatePanSpeedWithZoom clamps it to 20..60 on the first scroll, so an
    /// inspector value outside that range only lasts until the wheel is used.
    /// </summary>
    [SerializeField] private float panSpeed = 10f;
    private float panBorderThickness = 10f;
    /// <summary>
    /// Orthographic size bounds shared by both zoom paths; ZoomTargeted stops moving the camera
    /// once the size sits exactly on either bound.
    /// </summary>
    private const int maxZoom = 50;
    private const int minZoom = 3;
    [SerializeField] private bool isZoomTargeted;

    private bool isDragging;
    private Vector3 lastDragPosition;
    bool canSideScroll;
    private void Awake()
    {
        // Falls back to a virtual camera found in the scene when none is assigned in the
        // inspector.
        if(virtualCamera == null)
        {
            virtualCamera = FindObjectOfType<CinemachineVirtualCamera>();
        }        
    }

    void Update()
    {
        SideScrollPan();
        HoldDragPan();
        // Zoom is limited to orthographic mode because both zoom paths edit OrthographicSize.
        if (Input.GetAxis("Mouse ScrollWheel") != 0 && Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
        {
            if (isZoomTargeted)
            {
                ZoomTargeted();
            }
            else
            {
                ZoomFreely();
            }
        }
    }

    /// <summary>
    /// Example: scroll 0.1 with zoomSpeed 10 lowers the size by 1, so 10 becomes 9; the result is
    /// then held within 3..50.
    /// </summary>
    private void ZoomFreely()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");

        // Adjust pan speed with zoom level
        UpdatePanSpeedWithZoom(scrollInput);

        // Adjust the orthographic size of the virtual camera
        virtualCamera.m_Lens.OrthographicSize -= scrollInput * zoomSpeed * (zoomInverter);

        // Clamp the orthographic size to remain within bounds
        virtualCamera.m_Lens.OrthographicSize = Mathf.Clamp(
            virtualCamera.m_Lens.OrthographicSize, minZoom, maxZoom);
    }

    /// <summary>
    /// Forward scroll (zooming in) lowers panSpeed because less of the scene is visible; for
    /// example 30 with scroll 0.1 becomes 29.1. The 20..60 clamp keeps drag and edge panning from
    /// stalling or racing.
    /// </summary>
    private void UpdatePanSpeedWithZoom(float scrollInput)
    {
        // This value determines how the pan speed changes with zoom.
        panSpeed -= scrollInput * 9f;

        // Clamp the pan speed to stay within a defined range
        panSpeed = Mathf.Clamp(panSpeed, 20f, 60f);
    }

    private void ZoomTargeted()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");

        // Adjust pan speed with zoom level
        UpdatePanSpeedWithZoom(scrollInput);

        // Calculate desired zoom level
        float targetedZoom = scrollInput * zoomSpeed * zoomInverter;

        // Adjust the orthographic size
        virtualCamera.m_Lens.OrthographicSize = Mathf.Clamp(
            virtualCamera.m_Lens.OrthographicSize - targetedZoom, minZoom, maxZoom);

        // Zooming out only resizes the lens; it never moves the camera toward the cursor.
        if(scrollInput < 0)
        {
            return;
        }
        // Move the camera towards the point where the scroll wheel is being hovered
        RaycastHit hit;
        // Needs a collider under the cursor; when the ray hits nothing, only the lens size
        // changes.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
        {
            // Calculate direction to new position
            Vector3 targetDir = hit.point - transform.position;
            // With scroll 0.1, targetedZoom is 1, so newPosition is the hit point itself in the
            // horizontal plane; smaller scrolls stop partway there.
            Vector3 newPosition = transform.position + (targetDir * targetedZoom);
            newPosition.y = transform.position.y; // Maintain camera's current height            
            
            // Only move the camera if we're between zooming limits
            float currentZoom = virtualCamera.m_Lens.OrthographicSize;
            // The strict comparison leaves the camera in place once the size is clamped to 3 or
            // 50, so further scrolling at a limit does not drift it.
            if (currentZoom > minZoom && currentZoom < maxZoom)
            {
                float smoothing = smoothSpeed * Time.deltaTime;
                // Each wheel event moves only a fraction of the way, for example 5 × 0.016 ≈ 0.08
                // of the distance at 60 fps.
                transform.position = Vector3.Lerp(transform.position, newPosition, smoothing);
            }
        }
    }

    void HoldDragPan()
    {
        // Start dragging with middle mouse button
        if (Input.GetMouseButtonDown(2))
        {
            isDragging = true;
            // Uses viewport coordinates (0..1) so drag distance does not depend on resolution; a
            // full-screen drag moves panSpeed world units.
            lastDragPosition = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            // The cursor stays hidden for the whole drag and is shown again on release.
            Cursor.visible = false;
        }

        // Stop dragging when middle mouse button is released
        if (Input.GetMouseButtonUp(2))
        {
            isDragging = false;
            Cursor.visible = true;
        }

        if (isDragging)
        {
            // Calculate the delta of the mouse movement
            Vector3 currentDragPosition = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            // Subtracts current from last so the scene follows the mouse: dragging left moves the
            // camera right.
            Vector3 delta = lastDragPosition - currentDragPosition;

            // Move the camera based on delta
            transform.Translate(delta.x * panSpeed, 0, delta.y * panSpeed, Space.Self);

            // Update the last drag position for the next frame
            lastDragPosition = currentDragPosition;
        }
    }

    /// <summary>
    /// Pushes the camera along world x/z while the cursor is within panBorderThickness pixels of a
    /// screen edge; left and bottom subtract, right and top add, and a corner moves on both axes.
    /// </summary>
    void SideScrollPan()
    {
        if (canSideScroll)
        {
            Vector3 mousePos = Input.mousePosition;
            Vector3 pos = transform.position;

            if (mousePos.x < panBorderThickness)
            {
                pos.x -= panSpeed * Time.deltaTime;
            }
            if (mousePos.x > Screen.width - panBorderThickness)
            {
                pos.x += panSpeed * Time.deltaTime;
            }
            if (mousePos.y < panBorderThickness)
            {
                pos.z -= panSpeed * Time.deltaTime;
            }
            if (mousePos.y > Screen.height - panBorderThickness)
            {
                pos.z += panSpeed * Time.deltaTime;
            }

            transform.position = pos;
        }
    }
}
