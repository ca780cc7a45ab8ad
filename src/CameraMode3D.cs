/*
 * Orbit-camera controller that keeps its own pivot, yaw, pitch and distance and turns them into a
 * camera position and rotation. Orbit, zoom, touch and framing handlers change that state and then
 * call ApplyTransform, which rebuilds the camera from a spherical offset around the pivot. Free
 * pan and keyboard movement instead shift pivot and camera by the same vector, so the camera's
 * rotation is kept. Throughout, the pivot's Y stays at or above 0, the camera's Y at or above
 * CameraYFloor, and pitch between EffectiveMinPitch and maxPitch. The state is all zero until
 * Activate, InitFromCamera or InitFromValues runs.
 */
using UnityEngine;

[System.Serializable]
public class CameraMode3D
{
    [Header("Orbit")]
    [Tooltip("Mouse sensitivity for orbit rotation (degrees per pixel)")]
    [SerializeField] private float orbitSpeed = 0.3f;
    [Tooltip("Minimum pitch angle in degrees (looking up limit)")]
    [SerializeField] private float minPitch = 5f;
    [Tooltip("Maximum pitch angle in degrees (looking down limit)")]
    [SerializeField] private float maxPitch = 89f;

    [Header("Pan")]
    [Tooltip("Pan speed multiplier in 3D mode")]
    [SerializeField] private float panSpeed = 0.005f;

    [Header("Keyboard Movement")]
    [Tooltip("Base movement speed when LMB + WASD/QE is used. Final speed scales with current zoom distance for consistent feel at any scale.")]
    [SerializeField] private float keyboardMoveSpeed = 1.5f;
    [Tooltip("Speed multiplier applied while Shift is held during keyboard movement")]
    [SerializeField] private float keyboardSprintMultiplier = 3f;

    [Header("Zoom")]
    [Tooltip("Dolly zoom speed multiplier")]
    [SerializeField] private float zoomSpeed = 2f;
    [Tooltip("Minimum distance from pivot (closest zoom)")]
    [SerializeField] private float minDistance = 1f;
    [Tooltip("Maximum distance from pivot (farthest zoom)")]
    [SerializeField] private float maxDistance = 300f;

    // Batas pitch internal: kamera tidak boleh rata sempurna (pitch 0°).
    private const float PitchFloor = 5f;

    // Batas minimum Y kamera: kamera tidak boleh berada di bawah ground (Y = 0)
    // Nilai kecil di atas 0 agar tidak menembus mesh ground saat clipping masih ada.
    private const float CameraYFloor = 0.5f;

    /// <summary>
    /// The serialized minPitch cannot go below PitchFloor; for example, minPitch 0 still yields 5.
    /// </summary>
    private float EffectiveMinPitch => Mathf.Max(minPitch, PitchFloor);

    private Vector3 _pivot;
    private float _distance;
    /// <summary>
    /// Yaw turns around world Y. Positive pitch puts the camera above the pivot, looking down; both
    /// are in degrees.
    /// </summary>
    private float _yaw;
    private float _pitch;

    public Vector3 Pivot => _pivot;
    public float Distance => _distance;

    public void Activate(Camera cam)
    {
        // Switching to perspective does not change orthographicSize, which InitFromCamera still
        // reads for the starting distance.
        cam.orthographic = false;
        InitFromCamera(cam);
    }

    public void InitFromCamera(Camera cam)
    {
        // Derives a distance from the orthographic view height; for example, size 10 gives 20,
        // then clamped to the zoom range.
        _distance = Mathf.Clamp(cam.orthographicSize * 2f, minDistance, maxDistance);
        _pivot = cam.transform.position + cam.transform.forward * _distance;

        Vector3 offset = _pivot - cam.transform.position;
        // The forward vector is unit length, so this measures back the same clamped distance that
        // the pivot was placed at.
        _distance = offset.magnitude;

        if (_distance > 0.01f)
        {
            offset.Normalize();
            // Recovers the angles from the view direction; for example, looking down at 45° gives
            // offset.y ≈ -0.707 and so pitch 45.
            _yaw = Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg;
            _pitch = -Mathf.Asin(Mathf.Clamp(offset.y / 1f, -1f, 1f)) * Mathf.Rad2Deg;
        }
        else
        {
            _yaw = 0f;
            // A near-zero offset has no usable direction, so fixed angles and a distance are used
            // instead.
            _pitch = 30f;
            _distance = 20f;
        }

        // Clamping can change pitch (a level camera gets 5°) without moving the camera; the next
        // ApplyTransform snaps it to the stored angles.
        ClampPivotAndPitch();
    }

    public void InitFromValues(Vector3 pivot, float yaw, float pitch, float distance)
    {
        _pivot = pivot;
        _yaw = yaw;
        _pitch = pitch;
        // Only distance and the pivot/pitch pair are clamped here; yaw is stored as given. Nothing
        // is applied to the camera until ApplyTransform.
        _distance = Mathf.Clamp(distance, minDistance, maxDistance);
        ClampPivotAndPitch();
    }

    public void HandleOrbit(Camera cam, Vector2 mouseDelta)
    {
        _yaw += mouseDelta.x * orbitSpeed;
        // Dragging up lowers pitch, which flattens the view; at 0.3 degrees per pixel, 10 pixels
        // gives 3°.
        _pitch -= mouseDelta.y * orbitSpeed;
        ClampPivotAndPitch();
        ApplyTransform(cam);
    }

    public void HandleZoom(Camera cam, float scrollDelta)
    {
        if (Mathf.Approximately(scrollDelta, 0f)) return;
        // The step is proportional to the current distance, so zoom feels the same at any scale;
        // distance 50, scroll 1 and speed 2 give 50 - 10 = 40.
        _distance -= scrollDelta * zoomSpeed * _distance * 0.1f;
        _distance = Mathf.Clamp(_distance, minDistance, maxDistance);
        ApplyTransform(cam);
    }

    public void HandleTouchOrbitAndZoom(Camera cam, Touch t0, Touch t1)
    {
        // Proceeds when at least one finger moved.
        if (t0.phase != TouchPhase.Moved && t1.phase != TouchPhase.Moved) return;

        Vector2 avgDelta = (t0.deltaPosition + t1.deltaPosition) * 0.5f;
        // Both fingers' average drag orbits at half the mouse rate.
        _yaw += avgDelta.x * orbitSpeed * 0.5f;
        _pitch -= avgDelta.y * orbitSpeed * 0.5f;
        ClampPivotAndPitch();

        // Rebuilds last frame's finger separation by removing each finger's delta from its
        // position.
        float prevDist = (t0.position - t0.deltaPosition - (t1.position - t1.deltaPosition)).magnitude;
        float currDist = (t0.position - t1.position).magnitude;
        if (prevDist > 0.01f)
        {
            // Spreading the fingers from 100 to 200 pixels gives 0.5 and halves the distance.
            // Touching fingers make currDist zero, and the infinite ratio clamps to maxDistance.
            float scale = prevDist / currDist;
            _distance = Mathf.Clamp(_distance * scale, minDistance, maxDistance);
        }

        ApplyTransform(cam);
    }

    public void HandleFreePan(Camera cam, Vector2 mouseDelta)
    {
        Vector3 right = cam.transform.right;
        Vector3 up = cam.transform.up;
        // Pan scales with distance; at distance 20 and speed 0.005, one pixel moves 0.1 world
        // units, opposite to the drag.
        float panScale = _distance * panSpeed;
        Vector3 delta = (-mouseDelta.x * right - mouseDelta.y * up) * panScale;
        _pivot += delta;
        if (_pivot.y < 0f) _pivot.y = 0f;

        // The camera moves by the same delta with no LookAt. The two floor clamps act separately,
        // and the next ApplyTransform re-derives the camera from the pivot.
        Vector3 newCamPos = cam.transform.position + delta;
        if (newCamPos.y < CameraYFloor) newCamPos.y = CameraYFloor;
        cam.transform.position = newCamPos;
    }

    /// <summary>
    /// Pergerakan kamera via keyboard (LMB + WASD/QE): X dan Z relatif terhadap arah kanan/depan
    /// kamera, Y sepanjang sumbu vertikal dunia. Pivot dan kamera bergeser bersama.
    ///
    /// Kecepatan di-scale dengan _distance (zoom level) agar feel konsisten: saat zoom in,
    /// gerakan otomatis melambat sehingga presisi bisa di-cover; saat zoom out, gerakan
    /// otomatis cepat sehingga bisa melintasi scene besar. keyboardSprintMultiplier
    /// menambah shift-sprint pada baseline distance-aware tersebut.
    /// </summary>
    public void HandleKeyboardMove(Camera cam, Vector3 input, bool sprint, float dt)
    {
        if (input == Vector3.zero) return;

        // For example, speed 1.5, distance 20, sprint ×3 and dt 0.016 give 1.44 units per frame
        // for a unit input.
        float speed = keyboardMoveSpeed * _distance * (sprint ? keyboardSprintMultiplier : 1f) * dt;

        Vector3 camForward = cam.transform.forward;
        Vector3 camRight = cam.transform.right;
        Vector3 up = Vector3.up;
        // Forward follows the camera's tilt, so moving forward while looking down also lowers the
        // pivot until its floor at Y 0.
        Vector3 delta = (camRight * input.x + up * input.y + camForward * input.z) * speed;
        _pivot += delta;
        if (_pivot.y < 0f) _pivot.y = 0f;

        Vector3 newCamPos = cam.transform.position + delta;
        if (newCamPos.y < CameraYFloor) newCamPos.y = CameraYFloor;
        cam.transform.position = newCamPos;
    }

    public void HandleTouchPan(Camera cam, Touch touch)
    {
        if (touch.phase != TouchPhase.Moved) return;

        Vector3 right = cam.transform.right;
        Vector3 up = cam.transform.up;
        float panScale = _distance * panSpeed;
        Vector3 delta = (-touch.deltaPosition.x * right - touch.deltaPosition.y * up) * panScale;
        _pivot += delta;
        if (_pivot.y < 0f) _pivot.y = 0f;
        // Unlike HandleFreePan, the camera is rebuilt from the pivot.
        ApplyTransform(cam);
    }

    public void FrameBounds(Camera cam, Bounds bounds)
    {
        _pivot = bounds.center;
        if (_pivot.y < 0f) _pivot.y = 0f;
        float maxExtent = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
        // Picks the distance at which the largest side fills the vertical field of view; size 10
        // at 60° gives 10 / (2·tan 30°) ≈ 8.66. Yaw and pitch are kept.
        _distance = maxExtent / (2f * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad));
        _distance = Mathf.Clamp(_distance, minDistance, maxDistance);
        ApplyTransform(cam);
    }

    public void GetDefaultTransform(out Vector3 pivot, out float yaw, out float pitch, out float distance)
    {
        // Only returns values for InitFromValues; the controller's state is untouched.
        pivot = Vector3.zero;
        yaw = 45f;
        pitch = 30f;
        distance = 30f;
    }

    public void ComputeTransform(out Vector3 position, out Quaternion rotation)
    {
        Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
        // Rotates a backward vector of length distance; yaw 0 and pitch 90 put the camera directly
        // above the pivot at height distance.
        Vector3 offset = rot * new Vector3(0f, 0f, -_distance);
        position = _pivot + offset;
        rotation = Quaternion.LookRotation(_pivot - position);
    }

    public void ApplyTransform(Camera cam)
    {
        if (_pivot.y < 0f) _pivot.y = 0f;

        ComputeTransform(out Vector3 pos, out Quaternion rot);
        // When lifted to the floor, the camera keeps the computed rotation instead of re-aiming,
        // so it looks parallel to the original line of sight rather than at the pivot.
        if (pos.y < CameraYFloor)
        {
            pos.y = CameraYFloor;
            cam.transform.position = pos;
            cam.transform.rotation = rot;
        }
        else
        {
            cam.transform.position = pos;
            cam.transform.LookAt(_pivot);
        }
    }

    public void SetPivot(Vector3 worldPoint, Camera cam)
    {
        _pivot = worldPoint;
        if (_pivot.y < 0f) _pivot.y = 0f;
        // Yaw and pitch are kept, so the next ApplyTransform places the camera at the stored
        // angles around the new pivot, which can differ from where it now stands.
        _distance = Vector3.Distance(cam.transform.position, _pivot);
        _distance = Mathf.Clamp(_distance, minDistance, maxDistance);
    }

    /// <summary>
    /// Holds the pivot-height and pitch limits shared by initialisation, orbiting and touch input.
    /// </summary>
    private void ClampPivotAndPitch()
    {
        if (_pivot.y < 0f) _pivot.y = 0f;
        _pitch = Mathf.Clamp(_pitch, EffectiveMinPitch, maxPitch);
    }
}
