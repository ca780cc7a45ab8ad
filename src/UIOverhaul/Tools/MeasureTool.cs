using UnityEngine;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// Two-click precision distance tool.
    ///
    /// <para><b>Workflow:</b> Click 1 sets the start, a measure line follows the
    /// mouse and a distance label tracks the midpoint. Click 2 fixes the end;
    /// clicking again starts a fresh measurement. ESC cancels. <see cref="OnExit"/>
    /// hides the overlay.</para>
    /// </summary>
    public class MeasureTool : ToolState
    {
        private enum MeasurePhase { Idle, Placing, Placed }

        // — Mouse-down tracking —
        private const float ClickThreshold = 5f;

        // — Ground plane —
        private static readonly Plane GroundPlane = new Plane(Vector3.up, Vector3.zero);

        // — State —
        private MeasurePhase _phase     = MeasurePhase.Idle;
        private MeasureOverlay _overlay;

        // World-space endpoints (Y forced to overlay height by the overlay).
        private Vector3 _startPoint;
        private Vector3 _endPoint;

        // LMB drag/skip tracking.
        private bool    _isMouseDown;
        private Vector2 _mouseDownPos;

        // — Properties —

        public override string DisplayName => "Measure";
        public override CursorType Cursor => CursorType.Crosshair;

        /// <summary>
        /// Switching away is allowed in Idle or Placed, but blocked while
        /// actively placing the end point.
        /// </summary>
        public override bool CanSwitchAway => _phase != MeasurePhase.Placing;

        // — Lifecycle —

        public override void OnEnter()
        {
            EnsureOverlayCreated();
            _overlay.gameObject.SetActive(true);
            _overlay.Hide();
            _phase = MeasurePhase.Idle;
        }

        public override void OnExit()
        {
            _phase = MeasurePhase.Idle;
            _isMouseDown = false;
            if (_overlay != null)
                _overlay.gameObject.SetActive(false);
        }

        // — Update —

        public override void OnUpdate()
        {
            if (IsPointerOverUI()) return;

            // Drag end-point follows mouse.
            if (_phase == MeasurePhase.Placing && TryRaycastGround(out Vector3 groundPos))
            {
                _endPoint = groundPos;
                _overlay.UpdateMeasurement(_startPoint, _endPoint);
            }

            HandleClick();

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Cancel();
                Manager.InputConsumed = true;
            }
        }

        private void HandleClick()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _isMouseDown = true;
                _mouseDownPos = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0) && _isMouseDown)
            {
                _isMouseDown = false;
                float dist = Vector2.Distance(Input.mousePosition, _mouseDownPos);
                if (dist < ClickThreshold)
                {
                    Manager.InputConsumed = true;
                    PerformClick();
                }
            }
        }

        private void PerformClick()
        {
            if (!TryRaycastGround(out Vector3 worldPos)) return;

            switch (_phase)
            {
                case MeasurePhase.Idle:
                    // Phase 1 → Phase 2: anchor start, begin drag to end.
                    _startPoint = worldPos;
                    _endPoint   = worldPos;
                    _overlay.UpdateMeasurement(_startPoint, _endPoint);
                    _overlay.Show();
                    _phase = MeasurePhase.Placing;
                    break;

                case MeasurePhase.Placing:
                    // Phase 2 → Phase 3: fix end point, measurement complete.
                    _endPoint = worldPos;
                    _overlay.UpdateMeasurement(_startPoint, _endPoint);
                    _phase = MeasurePhase.Placed;
                    break;

                case MeasurePhase.Placed:
                    // Phase 3 → Phase 2: restart from scratch — clear old, anchor new.
                    _startPoint = worldPos;
                    _endPoint   = worldPos;
                    _overlay.UpdateMeasurement(_startPoint, _endPoint);
                    _phase = MeasurePhase.Placing;
                    break;
            }
        }

        /// <summary>ESC: cancel any in-progress measurement and clear overlay.</summary>
        private void Cancel()
        {
            if (_phase == MeasurePhase.Idle) return;
            _overlay.Hide();
            _phase = MeasurePhase.Idle;
        }

        /// <summary>Where the mouse ray meets the ground plane; false when it misses.</summary>
        private static bool TryRaycastGround(out Vector3 point)
        {
            Ray ray = MouseRay();
            bool hit = GroundPlane.Raycast(ray, out float enter);
            point = hit ? ray.GetPoint(enter) : Vector3.zero;
            return hit;
        }

        /// <summary>
        /// Lazily creates overlay visuals on first OnEnter.
        /// The overlay is a persistent root object (DontDestroyOnLoad) that is
        /// reused across tool switches.
        /// </summary>
        private void EnsureOverlayCreated()
        {
            if (_overlay != null) return;
            var go = new GameObject("[MeasureOverlay]");
            Object.DontDestroyOnLoad(go);
            _overlay = go.AddComponent<MeasureOverlay>();
        }
    }
}
