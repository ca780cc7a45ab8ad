using System;
using UIOverhaul.Selection;
using UIOverhaul.Tools;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Top-level CAD viewport camera controller.
/// Manages 2D (top-down orthographic) and 3D (orbit perspective) camera modes
/// with smooth switching, zoom affordances, and pan/orbit controls.
///
/// Reuses the existing ToolManager and SelectionManager singletons
/// for input arbitration and frame-fit operations.
///
/// Architecture:
///   CADCameraController (coordinator)
///     ├── CameraMode2D (ortho pan + zoom-to-point)
///     ├── CameraMode3D (orbit + free pan + zoom)
///     └── Mode transition engine (smooth 2D/3D switching)
/// </summary>
public class CADCameraController : MonoBehaviour
{
    #region Inspector Fields

    [Header("Camera")]
    [Tooltip("Target camera. Auto-assigned from this GameObject or Camera.main if left empty.")]
    [SerializeField] private Camera targetCamera;

    [Header("Mode Settings")]
    [SerializeField] private CameraMode2D mode2D = new CameraMode2D();
    [SerializeField] private CameraMode3D mode3D = new CameraMode3D();

    [Header("Transition")]
    [Tooltip("Duration of the 2D/3D switch animation in seconds")]
    [SerializeField] private float transitionDuration = 0.4f;

    [Header("Input")]
    [Tooltip("Initial camera view mode")]
    [SerializeField] private CADViewMode initialMode = CADViewMode.View2D;

    [Tooltip("Mouse button for panning in 3D / primary pan in 2D (0=Left, 1=Right, 2=Middle)")]
    [SerializeField] private int panMouseButton = 1;

    [Tooltip("Mouse button for orbiting in 3D / secondary pan in 2D (0=Left, 1=Right, 2=Middle)")]
    [SerializeField] private int orbitMouseButton = 0;

    [Tooltip("When true, camera input is blocked while the pointer is over UI elements")]
    [SerializeField] private bool blockInputOverUI = true;

    [Header("Keyboard Shortcuts")]
    [SerializeField] private bool enableKeyboardShortcuts = true;

    #endregion

    #region State

    /// <summary>Current view mode (2D or 3D). Directly queryable, no event subscription needed.</summary>
    public CADViewMode CurrentMode { get; private set; }
    public event Action<CADViewMode> OnModeChanged;

    /// <summary>True while a 2D↔3D transition animation is playing.</summary>
    public bool IsTransitioning => _isTransitioning;

    /// <summary>Access the 2D mode controller (e.g., to query zoom level).</summary>
    public CameraMode2D Mode2D => mode2D;

    /// <summary>Access the 3D mode controller (e.g., to query orbit angles).</summary>
    public CameraMode3D Mode3D => mode3D;

    // Transition state
    private bool _isTransitioning;
    private float _transitionProgress;
    private Vector3 _transFromPos;
    private Quaternion _transFromRot;
    private float _transFromOrthoSize;
    private Vector3 _transToPos;
    private Quaternion _transToRot;
    private float _transToOrthoSize;
    private bool _transToOrtho;

    // Input tracking
    private Vector2 _lastMousePos;
    private bool _isPanDragging;
    private bool _isOrbitDragging;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        if (targetCamera == null)
        {
            targetCamera = GetComponent<Camera>();
        }

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }
    }

    private void Start()
    {
        CurrentMode = initialMode;
        ApplyModeImmediate(CurrentMode);
    }

    private void Update()
    {
        if (_isTransitioning)
        {
            UpdateTransition();
            return;
        }

        if (ToolManager.Instance != null && ToolManager.Instance.UITextFieldHasFocus)
        {
            return;
        }

        if (enableKeyboardShortcuts)
        {
            HandleKeyboardShortcuts();
        }

        if (blockInputOverUI && IsPointerOverUI())
        {
            return;
        }

        // Left-click should go to active CAD tools first.
        // Camera-left-navigation only when no tool is consuming input.
        bool toolHasInput = ToolManager.Instance != null && ToolManager.Instance.InputConsumed;

        // Read input based on active mode
        switch (CurrentMode)
        {
            case CADViewMode.View2D:
                Update2DInput(toolHasInput);
                break;

            case CADViewMode.View3D:
                Update3DInput(toolHasInput);
                break;
        }
    }

    #endregion

    #region Public API

    /// <summary>Toggle between 2D and 3D view modes with a smooth transition.</summary>
    public void ToggleMode()
    {
        var newMode = CurrentMode == CADViewMode.View2D ? CADViewMode.View3D : CADViewMode.View2D;
        SwitchMode(newMode);
    }

    /// <summary>
    /// Switch to a specific view mode with a smooth transition animation.
    /// Has no effect if already in the requested mode or mid-transition.
    /// </summary>
    public void SwitchMode(CADViewMode newMode)
    {
        if (newMode == CurrentMode || _isTransitioning)
        {
            return;
        }

        BeginTransition(newMode);
    }

    /// <summary>Switch mode instantly without animation (useful for scripted transitions).</summary>
    public void SwitchModeImmediate(CADViewMode newMode)
    {
        if (newMode == CurrentMode)
        {
            return;
        }

        CurrentMode = newMode;
        ApplyModeImmediate(newMode);
        OnModeChanged?.Invoke(newMode);
    }

    /// <summary>
    /// Frame view on selected objects if any are selected, otherwise frame everything.
    /// Bound to the F key.
    /// </summary>
    public void FrameSelectionOrAll()
    {
        var selected = SelectionManager.Instance.Selected;
        if (selected.Count > 0)
        {
            bool first = true;
            Bounds merged = new Bounds();
            foreach (var obj in selected)
            {
                if (obj == null)
                    continue;

                if (first)
                {
                    merged = obj.Bounds;
                    first = false;
                }
                else
                {
                    merged.Encapsulate(obj.Bounds);
                }
            }

            if (!first)
            {
                FrameBounds(merged);
                return;
            }
        }

        FrameAll();
    }

    /// <summary>Frame the camera to show all scene content.</summary>
    public void FrameAll()
    {
        var renderers = FindObjectsOfType<Renderer>();
        if (renderers.Length == 0)
        {
            return;
        }

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        FrameBounds(bounds);
    }

    /// <summary>Frame the camera to fit a specific world-space bounding box.</summary>
    public void FrameBounds(Bounds bounds)
    {
        if (CurrentMode == CADViewMode.View2D)
        {
            mode2D.FrameBounds(targetCamera, bounds);
        }
        else
        {
            mode3D.FrameBounds(targetCamera, bounds);
        }
    }

    /// <summary>Reset camera to its initial default position/orientation for the current mode.</summary>
    public void ResetView()
    {
        if (CurrentMode == CADViewMode.View2D)
        {
            mode2D.GetDefaultTransform(out var pos, out var rot, out var size);
            targetCamera.transform.position = pos;
            targetCamera.transform.rotation = rot;
            targetCamera.orthographicSize = size;
        }
        else
        {
            mode3D.GetDefaultTransform(out var pos, out var yaw, out var pitch, out var dist);
            mode3D.InitFromValues(pos, yaw, pitch, dist);
            mode3D.ApplyTransform(targetCamera);
        }
    }

    /// <summary>Jump to a named CAD preset view (Top, Front, Right, Back, Left, Isometric).</summary>
    public void ApplyPresetView(CADPresetView preset)
    {
        var pivot = CurrentMode == CADViewMode.View3D ? mode3D.Pivot : GetCameraFocalPoint();
        switch (preset)
        {
            case CADPresetView.Top:
                if (CurrentMode != CADViewMode.View2D)
                {
                    SwitchMode(CADViewMode.View2D);
                }

                break;

            case CADPresetView.Front:
                EnsureMode3DAndOrbit(pivot, yaw: 0f, pitch: 0f);
                break;

            case CADPresetView.Right:
                EnsureMode3DAndOrbit(pivot, yaw: 90f, pitch: 0f);
                break;

            case CADPresetView.Back:
                EnsureMode3DAndOrbit(pivot, yaw: 180f, pitch: 0f);
                break;

            case CADPresetView.Left:
                EnsureMode3DAndOrbit(pivot, yaw: -90f, pitch: 0f);
                break;

            case CADPresetView.Isometric:
                EnsureMode3DAndOrbit(pivot, yaw: 45f, pitch: 30f);
                break;
        }
    }

    /// <summary>Set the 3D pivot / orbit center to a world-space point.</summary>
    public void SetPivot(Vector3 worldPoint)
    {
        mode3D.SetPivot(worldPoint, targetCamera);
    }

    #endregion

    #region Input Handling

    private void Update2DInput(bool toolHasInput)
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        mode2D.HandleZoom(targetCamera, scroll);

        HandleMouseDrag2D(allowLeftPan: !toolHasInput);

        if (Input.touchCount == 1)
        {
            mode2D.HandleTouchPan(targetCamera, Input.GetTouch(0));
        }
        else if (Input.touchCount == 2)
        {
            mode2D.HandlePinchZoom(targetCamera, Input.GetTouch(0), Input.GetTouch(1));
        }

        if (!toolHasInput)
            HandleKeyboardMove2D();
    }

    private void HandleMouseDrag2D(bool allowLeftPan)
    {
        // Start drag
        if (Input.GetMouseButtonDown(panMouseButton) || (allowLeftPan && Input.GetMouseButtonDown(orbitMouseButton)))
        {
            _isPanDragging = true;
            _lastMousePos = Input.mousePosition;
        }

        bool dragging = Input.GetMouseButton(panMouseButton) || (allowLeftPan && Input.GetMouseButton(orbitMouseButton));
        // End drag
        if (!dragging)
        {
            _isPanDragging = false;
        }

        if (_isPanDragging && dragging)
        {
            Vector2 currentPos = Input.mousePosition;
            Vector2 delta = currentPos - _lastMousePos;
            mode2D.HandlePan(targetCamera, delta);
            _lastMousePos = currentPos;
        }
    }

    private void Update3DInput(bool toolHasInput)
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        mode3D.HandleZoom(targetCamera, scroll);

        if (!toolHasInput)
        {
            HandleMouseOrbit();
        }

        HandleMousePan3D();

        if (Input.touchCount == 1)
        {
            mode3D.HandleTouchPan(targetCamera, Input.GetTouch(0));
        }
        else if (Input.touchCount == 2)
        {
            mode3D.HandleTouchOrbitAndZoom(targetCamera, Input.GetTouch(0), Input.GetTouch(1));
        }

        if (!toolHasInput)
            HandleKeyboardMove3D();
    }

    private void HandleMouseOrbit()
    {
        // Start drag
        if (Input.GetMouseButtonDown(orbitMouseButton))
        {
            _isOrbitDragging = true;
            _lastMousePos = Input.mousePosition;
        }

        // End drag
        if (Input.GetMouseButtonUp(orbitMouseButton))
        {
            _isOrbitDragging = false;
        }

        if (_isOrbitDragging && Input.GetMouseButton(orbitMouseButton))
        {
            Vector2 currentPos = Input.mousePosition;
            Vector2 delta = currentPos - _lastMousePos;
            mode3D.HandleOrbit(targetCamera, delta);
            _lastMousePos = currentPos;
        }
    }

    private void HandleMousePan3D()
    {
        // Start drag
        if (Input.GetMouseButtonDown(panMouseButton))
        {
            _isPanDragging = true;
            _lastMousePos = Input.mousePosition;
        }

        // End drag
        if (Input.GetMouseButtonUp(panMouseButton))
        {
            _isPanDragging = false;
        }

        if (_isPanDragging && Input.GetMouseButton(panMouseButton))
        {
            Vector2 currentPos = Input.mousePosition;
            Vector2 delta = currentPos - _lastMousePos;
            mode3D.HandleFreePan(targetCamera, delta);
            _lastMousePos = currentPos;
        }
    }

    private void HandleKeyboardShortcuts()
    {
        // F: Frame selected objects or all
        if (Input.GetKeyDown(KeyCode.F))
        {
            FrameSelectionOrAll();
        }

        // NumPad5: Toggle 2D/3D mode
        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            ToggleMode();
        }

        // NumPad7: Top preset view
        if (Input.GetKeyDown(KeyCode.Keypad7))
        {
            ApplyPresetView(CADPresetView.Top);
        }

        // NumPad1: Front preset view
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            ApplyPresetView(CADPresetView.Front);
        }

        // NumPad3: Right preset view
        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            ApplyPresetView(CADPresetView.Right);
        }

        // NumPad9: Isometric preset view
        if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            ApplyPresetView(CADPresetView.Isometric);
        }

        // NumPad4: Left preset view
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            ApplyPresetView(CADPresetView.Left);
        }

        // Home: Reset view
        if (Input.GetKeyDown(KeyCode.Home))
        {
            ResetView();
        }
    }

    /// <summary>
    /// Keyboard pan while holding the orbit mouse button.
    /// W/S forward/back, A/D strafe, Q/E up/down (3D only), Shift = sprint.
    /// </summary>
    private void HandleKeyboardMove3D()
    {
        // Only active while the orbit drag button is held (avoids conflict with panning)
        if (!Input.GetMouseButton(orbitMouseButton))
            return;

        Vector3 input = ReadMovementInput(includeVertical: true);
        if (input == Vector3.zero)
            return;

        bool sprint = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        mode3D.HandleKeyboardMove(targetCamera, input, sprint, Time.deltaTime);
    }

    /// <summary>WASD pan in 2D mode while orbit button is held.</summary>
    private void HandleKeyboardMove2D()
    {
        if (!Input.GetMouseButton(orbitMouseButton))
            return;

        Vector3 input = ReadMovementInput(includeVertical: false);
        if (Mathf.Approximately(input.x, 0f) && Mathf.Approximately(input.z, 0f))
            return;

        bool sprint = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        mode2D.HandleKeyboardPan(targetCamera, input, sprint, Time.deltaTime);
    }

    private static Vector3 ReadMovementInput(bool includeVertical)
    {
        Vector3 input = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) input.z += 1f;
        if (Input.GetKey(KeyCode.S)) input.z -= 1f;
        if (Input.GetKey(KeyCode.D)) input.x += 1f;
        if (Input.GetKey(KeyCode.A)) input.x -= 1f;
        if (includeVertical)
        {
            if (Input.GetKey(KeyCode.E)) input.y += 1f;
            if (Input.GetKey(KeyCode.Q)) input.y -= 1f;
        }
        return input;
    }

    #endregion

    #region Mode Switching

    private void ApplyModeImmediate(CADViewMode mode)
    {
        if (mode == CADViewMode.View2D)
        {
            mode2D.Activate(targetCamera);
        }
        else
        {
            mode3D.Activate(targetCamera);
        }
    }

    private void BeginTransition(CADViewMode newMode)
    {
        _isTransitioning = true;
        _transitionProgress = 0f;

        // Capture current camera state
        _transFromPos = targetCamera.transform.position;
        _transFromRot = targetCamera.transform.rotation;
        _transFromOrthoSize = targetCamera.orthographicSize;

        // Compute target state
        if (newMode == CADViewMode.View2D)
        {
            // Transitioning TO 2D: orient straight down over 3D pivot
            var pivot = mode3D.Pivot;
            float halfVisible = mode3D.Distance *
                Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);

            _transToPos = new Vector3(pivot.x, pivot.y + mode3D.Distance, pivot.z);
            _transToRot = Quaternion.Euler(90f, 0f, 0f);
            _transToOrthoSize = Mathf.Max(halfVisible, 2f);
            _transToOrtho = true;
        }
        else
        {
            // Transitioning TO 3D: find world point in camera centre, set pivot, orbit from default angle
            var pivot = GetCameraFocalPoint();
            float targetDist = targetCamera.orthographicSize * 2f;
            float yaw = 45f, pitch = 30f;

            mode3D.InitFromValues(pivot, yaw, pitch, targetDist);
            mode3D.ComputeTransform(out _transToPos, out _transToRot);
            _transToOrthoSize = targetCamera.orthographicSize;
            _transToOrtho = false;
        }

        CurrentMode = newMode;
        OnModeChanged?.Invoke(newMode);
    }

    private void UpdateTransition()
    {
        _transitionProgress += Time.deltaTime / transitionDuration;
        if (_transitionProgress >= 1f)
        {
            _transitionProgress = 1f;
            _isTransitioning = false;
        }

        float t = SmoothStep(_transitionProgress);

        targetCamera.transform.position = Vector3.Lerp(_transFromPos, _transToPos, t);
        targetCamera.transform.rotation = Quaternion.Slerp(_transFromRot, _transToRot, t);

        // Flip orthographic flag at the midpoint for a clean visual switch
        if (t >= 0.5f && targetCamera.orthographic != _transToOrtho)
        {
            targetCamera.orthographic = _transToOrtho;
        }

        if (targetCamera.orthographic)
        {
            targetCamera.orthographicSize = Mathf.Lerp(_transFromOrthoSize, _transToOrthoSize, t);
        }

        // Activate 2D on transition end so the orthographic state is recorded
        if (!_isTransitioning && CurrentMode == CADViewMode.View2D)
        {
            mode2D.Activate(targetCamera);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Compute the world point directly beneath/in front of the camera.
    /// For 2D: point on the Y=0 ground plane below the camera.
    /// For 3D: intersection with Y=0 plane from viewport center ray.
    /// </summary>
    private Vector3 GetCameraFocalPoint()
    {
        if (CurrentMode == CADViewMode.View2D)
        {
            var p = targetCamera.transform.position;
            return new Vector3(p.x, 0f, p.z);
        }

        var ray = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        var plane = new Plane(Vector3.up, Vector3.zero);
        if (plane.Raycast(ray, out float enter))
        {
            return ray.GetPoint(enter);
        }

        return targetCamera.transform.position + targetCamera.transform.forward * 20f;
    }

    private void EnsureMode3DAndOrbit(Vector3 pivot, float yaw, float pitch)
    {
        float distance = CurrentMode == CADViewMode.View3D
            ? mode3D.Distance
            : targetCamera.orthographicSize * 2f;

        if (CurrentMode != CADViewMode.View3D)
        {
            CurrentMode = CADViewMode.View3D;
            ApplyModeImmediate(CADViewMode.View3D);
            OnModeChanged?.Invoke(CADViewMode.View3D);
        }

        mode3D.InitFromValues(pivot, yaw, pitch, distance);
        mode3D.ApplyTransform(targetCamera);
    }

    private bool IsPointerOverUI()
    {
        if (EventSystem.current != null)
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return true;
            }

            for (int i = 0; i < Input.touchCount; i++)
            {
                if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                {
                    return true;
                }
            }
        }

        // Fallback: our own UI screen-space check
        if (AppShell.Instance != null && AppShell.Instance.IsPointerOverPanel)
        {
            return true;
        }

        if (SelectionActionBar.Instance != null && SelectionActionBar.Instance.IsPointerOverBar)
        {
            return true;
        }

        return false;
    }

    private static float SmoothStep(float t) => t * t * (3f - 2f * t);

    #endregion
}
