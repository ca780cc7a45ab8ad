namespace UIOverhaul.Tools
{
    using UnityEngine;

    public class CreateShapeTool : ToolState
    {
        public override string DisplayName => "Create Shape";
        public override CursorType Cursor => CursorType.Crosshair;
        public override bool CanSwitchAway => _state == SubState.Idle;

        public enum DrawMode
        {
            None,
            Free,
            Point,
            OpenPath,
            PointPen
        }

        private enum SubState
        {
            Idle,
            FreeDraw,
            PointDraw,
            PenDraw,
            DraggingVertex,
            DraggingArea,
            DraggingTangent,
            DraggingEdge
        }

        private DrawMode _drawMode;
        private UIOverhaul.GroundArea.GroundMaterialType _activeMaterial;

        /// <summary>Custom-material id (e.g. "DwgMat_Brick") stamped onto
        /// shapes the tool creates via Point/Pen/Free modes. Null or empty when a
        /// built-in type is active. The DWG import path carries its own id
        /// through <see cref="UIOverhaul.Commands.CreateAreaCommand"/>
        /// directly, so this is only consulted by the manual-draw flow.</summary>
        private string _activeCustomMaterialId;
        private SubState _state = SubState.Idle;

        private readonly System.Collections.Generic.List<UnityEngine.Vector2> _freeDrawPoints = new();
        private float _freeDrawLength;
        private const float FreeDrawMinDist = 0.15f;

        private readonly System.Collections.Generic.List<UnityEngine.Vector2> _pointDrawPoints = new();
        private bool _pointDrawIsOpen;
        private const float CloseThresholdScreen = 15f;

        // Pen draw working state (DrawMode.PointPen). Each anchor owns its own
        // in/out handles. Hold-and-drag on mouse-down while placing an anchor
        // creates symmetric in/out tangents; releasing locks the resulting
        // handles in place. Auto-tangents (when no manual drag has happened
        // on an anchor) follow Catmull-Rom defaults that re-evaluate live as
        // new anchors are placed.
        private struct PenAnchor
        {
            public UnityEngine.Vector2 Position;
            public UnityEngine.Vector2 InHandle;
            public UnityEngine.Vector2 OutHandle;
            /// <summary>True when the user has explicitly dragged a handle on
            /// this anchor. False means OutHandle/InHandle were auto-computed
            /// from neighbours and should be recomputed whenever the chain
            /// shape changes (e.g. someone places a new anchor).</summary>
            public bool ManualHandles;
        }
        private readonly System.Collections.Generic.List<PenAnchor> _penAnchors = new();
        private const int PenSamplesPerSegment = 16;
        /// <summary>Player must move the cursor at least this many screen
        /// pixels with the button held for the in-progress anchor to enter
        /// "drag" mode. Plain click-click behaviour is preserved by this —
        /// a clean click (no movement) just retains the auto Catmull tangents.</summary>
        private const float PenDragThresholdPx = 4f;
        /// <summary>True between mouse-down (placing anchor) and mouse-release.
        /// While true, UpdatePenDraw treats mouse motion as "drag the
        /// tangent of _penAnchors[_penLiveAnchorIndex]" rather than "show
        /// a preview cursor".</summary>
        private bool _penPressed;
        private int _penLiveAnchorIndex;
        /// <summary>Screen-space position recorded at mouse-down. Used to
        /// distinguish a clean click (within PenDragThresholdPx → leave
        /// tangents auto) from a real drag (→ flip into manual mode).</summary>
        private UnityEngine.Vector2 _penDownScreen;

        /// <summary>True when the anchor under placement is the close point —
        /// i.e. the user clicked on the first anchor while having 3+ anchors
        /// in the chain. On mouse-up we finish immediately as a closed outline
        /// (so the natural Pen UX of "click-close" maps onto glide-close
        /// instead of a separate explicit close action). Hold-and-drag at
        /// the close point just flips the first anchor into manual mode just
        /// like any other anchor — the close handoff is decided at up time.</summary>
        private bool _penClosingOnRelease;
        private UnityEngine.GameObject _previewObj;
        private UnityEngine.LineRenderer _previewLine;
        private UnityEngine.GameObject _freePreviewObj;
        private UnityEngine.LineRenderer _freePreviewLine;

        /// <summary>Live preview of the Bézier handles being shaped while the
        /// user is dragging — drawn as straight segments between each anchor's
        /// in/out handle and its position. Mirrors Illustrator/Inkscape's
        /// "handle bars" so the user can see the curve shape evolving before
        /// they release. Hidden when nothing's being dragged.</summary>
        private UnityEngine.GameObject _penHandlesObj;
        private UnityEngine.LineRenderer _penHandlesLine;
        private static UnityEngine.Mesh _penAnchorMesh;
        private static UnityEngine.Material _penAnchorMaterial;
        private static UnityEngine.Material _lineMaterial;
        private static readonly int PenAnchorColorProp = UnityEngine.Shader.PropertyToID("_Color");
        private static readonly int PenAnchorBaseColorProp = UnityEngine.Shader.PropertyToID("_BaseColor");
        private UnityEngine.MaterialPropertyBlock _penAnchorMpb;

        /// <summary>Last-frame ortho-snap outcome, drained by the HUD badge.</summary>
        private OrthoLock _lastOrthoLock;

        // Alignment-snap state — recomputed on every cursor move. When the
        // cursor's X (or Y) is within AlignTolerancePx pixels of an existing
        // vertex's X (or Y), CreateShapeTool snaps to that X (or Y) and stores
        // the source vertex so a vertical (or horizontal) red guideline gets
        // drawn through it. Vertices considered: every vertex on every shape
        // in the scene plus the already-placed points in the in-progress draft.
        private bool _alignX;
        private bool _alignY;
        private UnityEngine.Vector2 _alignSourceX;
        private UnityEngine.Vector2 _alignSourceY;
        private const float AlignTolerancePx = 8f;
        private UnityEngine.LineRenderer _xGuideLine;       // vertical line drawn when only X-aligned
        private UnityEngine.LineRenderer _yGuideLine;       // horizontal line drawn when only Y-aligned
        private UnityEngine.GameObject _xGuideObj;
        private UnityEngine.GameObject _yGuideObj;

        // Drag state for vertex editing
        private int _dragVertexIndex = -1;
        private UnityEngine.Vector2 _dragVertexStart;

        // Drag state for edge editing (move one segment perpendicular to itself)
        private int _dragEdgeIndex = -1;
        private UnityEngine.Vector2 _dragEdgeStartA;
        private UnityEngine.Vector2 _dragEdgeStartB;
        private UnityEngine.Vector2 _dragEdgeNormal;
        private UnityEngine.Vector2 _dragEdgeMouseStart;

        /// <summary>Max right-click movement (screen pixels) that still counts
        /// as a click rather than a drag. A right-drag is reserved for the
        /// Cartesian view pan, so this only needs to tolerate tiny mouse
        /// jitter between press and release.</summary>
        private const float RmbClickDragThresholdPx = 5f;

        /// <summary>Screen position where the right button went down. Used to
        /// tell a right-click ("finish the in-progress sketch") apart from a
        /// right-drag (the camera pan gesture), so a small wobble while
        /// releasing doesn't automatically commit the polygon.</summary>
        private UnityEngine.Vector2 _rmbDownPos;

        // Drag state for tangent editing on a Bezier closed area. While dragging,
        // _dragTangentIsOut selects whether we're pulling the out or in handle.
        private int _dragTangentAnchor = -1;
        private bool _dragTangentIsOut;
        private UnityEngine.Vector2 _dragTangentStart;

        // Drag state for the whole-area move. We snapshot the original vertex
        // positions at press so the committed MoveAreaCommand can record the
        // exact delta after the live preview has been reverted.
        private UnityEngine.Vector2 _dragAreaStart;
        private System.Collections.Generic.List<UnityEngine.Vector2> _dragAreaOriginalVerts;

        private float _preMadeArea = 50f;

        private InfiniteGridRenderer _grid;
        private InfiniteGridRenderer Grid
        {
            get
            {
                if (_grid == null) _grid = UnityEngine.Object.FindAnyObjectByType<InfiniteGridRenderer>();
                return _grid;
            }
        }

        private UIOverhaul.GroundArea.GroundArea _hoverArea;

        private UIOverhaul.GroundArea.GroundAreaManager Mgr =>
            UIOverhaul.GroundArea.GroundAreaManager.Instance;

        // ── Public API ──────────────────────────────────────────

        public DrawMode ActiveDrawMode => _drawMode;
        public UIOverhaul.GroundArea.GroundMaterialType ActiveMaterial
        {
            get => _activeMaterial;
            set => _activeMaterial = value;
        }

        /// <summary>
        /// Sets the custom-material identifier that the next manual-draw shape
        /// will carry. Empty string / null = no custom material (use
        /// <see cref="ActiveMaterial"/>'s built-in type).
        /// </summary>
        public string ActiveCustomMaterialId
        {
            get => _activeCustomMaterialId;
            set => _activeCustomMaterialId = value;
        }
        public float PreMadeArea
        {
            get => _preMadeArea;
            set => _preMadeArea = UnityEngine.Mathf.Max(1f, value);
        }

        /// <summary>Switch draw modes. Called by ShapeSubmenu.</summary>
        public void SetDrawMode(DrawMode mode)
        {
            CancelDrawing();
            _drawMode = mode;
        }

        /// <summary>Create a pre-made shape at the camera focus</summary>
        public void CreatePreMade(UIOverhaul.GroundArea.GroundAreaFactory.ShapeType shapeType)
        {
            var vertices = UIOverhaul.GroundArea.GroundAreaFactory.Create(shapeType, _preMadeArea);

            // Offset to camera focus point on ground
            var camMain = UnityEngine.Camera.main;
            if (camMain != null)
            {
                var ray = camMain.ViewportPointToRay(new UnityEngine.Vector3(0.5f, 0.5f, 0f));
                if (ray.direction.y != 0f)
                {
                    float t = -ray.origin.y / ray.direction.y;
                    if (t > 0f)
                    {
                        var pt = ray.GetPoint(t);
                        var offset = new UnityEngine.Vector2(pt.x, pt.z);
                        for (int i = 0; i < vertices.Count; i++)
                            vertices[i] += offset;
                    }
                }
            }

            var cmd = new UIOverhaul.Commands.CreateAreaCommand(vertices, _activeMaterial, customTypeId: _activeCustomMaterialId);
            UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);

            // Premade shapes are always convex, so edge-midpoint handles are
            // allowed and behave the same as in Free/Point draw.
            if (cmd.CreatedArea != null &&
                shapeType != UIOverhaul.GroundArea.GroundAreaFactory.ShapeType.Circle)
                cmd.CreatedArea.SupportsEdgeHandles = true;

            Mgr.Select(cmd.CreatedArea);
        }

        // ── Lifecycle ──

        public override void OnEnter()
        {
            _state = SubState.Idle;
            _drawMode = DrawMode.Point;
            // Wipe any helpers a previous tool left behind. Their HideFlags
            // (DontSave | NotEditable) mean the scene's OnDestroy chain never
            // sees them, so a switch-without-cleanup leak shows up as a
            // dashed selection box (or a stacked preview line) the player
            // notices later.
            SweepOrphanHelpers();
            // Switch onto the plan-view (2D) camera so the planar drag
            // machinery (RaycastGround returns the y=0 plane) stays valid
            // even after the user orbits away.
            var camCtl = UnityEngine.Object.FindFirstObjectByType<CADCameraController>();
            if (camCtl != null) camCtl.SwitchMode(CADViewMode.View2D);
        }

        /// <summary>Destroy every scene-level helper this tool has ever
        /// spawned, by stable name. Defensive — most layers should already
        /// be cleaned by OnExit, but if a previous tool's cleanup chain
        /// skipped us (or the player switched panels rapidly), this is the
        /// safety net that keeps the Z-fighting trail from accumulating.</summary>
        private static readonly string[] HelperNames =
        {
            "__PointDrawPreview__",
            "__FreeDrawPreview__",
            "__AlignXGuide__",
            "__AlignYGuide__",
            "__PenHandlesViz__",
        };

        private static void SweepOrphanHelpers()
        {
            // FindObjectsByType(…, Sort.None, includeInactive: true) — the
            // helpers ship at HideFlags.DontSave which means scene persistence
            // ignores them, but they're still active GameObjects until
            // explicitly destroyed. We compare by exact name match so a fresh
            // spawn can never mistake an unrelated GameObject for its own
            // previous instance.
            var all = UnityEngine.Object.FindObjectsByType<UnityEngine.GameObject>(
                UnityEngine.FindObjectsInactive.Include,
                UnityEngine.FindObjectsSortMode.None);
            for (int i = 0; i < all.Length; i++)
            {
                string n = all[i].name;
                for (int k = 0; k < HelperNames.Length; k++)
                {
                    if (n == HelperNames[k])
                    {
                        UnityEngine.Object.Destroy(all[i]);
                        break;
                    }
                }
            }
        }

        public override void OnExit()
        {
            CancelDrawing();
            Mgr.HideCursorBadge();
            // Deselect on tool switch so no ShapeContextMenu / dashed
            // selection box is left visible after the player switches panels.
            Mgr.Select(null);
            DestroyPreview();
            DestroyFreePreview();
            DestroyAlignmentGuides();
            DestroyPenHandlesViz();
        }

        public override void OnUpdate()
        {
            if (Manager.UITextFieldHasFocus) return;
            HandleEscape();
            if (ToolState.IsPointerOverUI())
            {
                Mgr.SetHovered(null);
                ClearHoverState();
                return;
            }

            switch (_state)
            {
                case SubState.Idle: UpdateIdle(); break;
                case SubState.FreeDraw: UpdateFreeDraw(); break;
                case SubState.PointDraw: UpdatePointDraw(); break;
                case SubState.PenDraw: UpdatePenDraw(); break;
                case SubState.DraggingVertex: UpdateDraggingVertex(); break;
                case SubState.DraggingArea: UpdateDraggingArea(); break;
                case SubState.DraggingTangent: UpdateDraggingTangent(); break;
                case SubState.DraggingEdge: UpdateDraggingEdge(); break;
            }

            // Delete key — handled at tool level since this class
            // intercepts all input in Idle state.
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Delete) &&
                Mgr.SelectedArea != null)
            {
                Manager.InputConsumed = true;
                Mgr.DeleteSelected();
            }
        }

        private void HandleEscape()
        {
            if (!UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape)) return;

            if (_state == SubState.PointDraw ||
                _state == SubState.FreeDraw ||
                _state == SubState.PenDraw)
            {
                CancelDrawing();
                return;
            }

            if (_state == SubState.DraggingTangent)
            {
                // Clear the in-flight tangent drag state; nothing has been
                // committed through a command yet.
                var tangentArea = Mgr.SelectedArea;
                if (tangentArea != null && tangentArea.IsBezier && _dragTangentAnchor >= 0)
                    tangentArea.SetBezierHandle(_dragTangentAnchor, _dragTangentIsOut, _dragTangentStart);
                tangentArea?.SetDraggingTangent(-1, false);
                _dragTangentAnchor = -1;
                _state = SubState.Idle;
                return;
            }

            if (_state == SubState.DraggingEdge)
            {
                // Revert the in-flight edge drag. We haven't committed it
                // yet, so restoring the snapshot endpoint positions puts
                // the area back exactly where it started.
                var area = Mgr.SelectedArea;
                if (area != null)
                {
                    var (lo, hi) = area.GetEdgeVertexIndices(_dragEdgeIndex);
                    if (lo >= 0 && hi >= 0)
                    {
                        area.SetVertex(lo, _dragEdgeStartA);
                        area.SetVertex(hi, _dragEdgeStartB);
                    }
                    area.SetDraggingEdge(-1);
                }
                _dragEdgeIndex = -1;
                _state = SubState.Idle;
                return;
            }

            if (_state == SubState.DraggingVertex)
            {
                var area = Mgr.SelectedArea;
                if (area != null)
                {
                    area.SetVertex(_dragVertexIndex, _dragVertexStart);
                    area.SetDraggingVertex(-1);
                }
                _state = SubState.Idle;
                return;
            }

            if (_state == SubState.DraggingArea)
            {
                var area = Mgr.SelectedArea;
                if (area != null && _dragAreaOriginalVerts != null)
                {
                    for (int i = 0; i < _dragAreaOriginalVerts.Count; i++)
                        area.SetVertex(i, _dragAreaOriginalVerts[i]);
                }
                _state = SubState.Idle;
                return;
            }

            // ESC from idle releases the current selection too — consistent
            // with other CAD tools where ESC undoes the focused operation.
            if (Mgr.SelectedArea != null)
            {
                Mgr.Select(null);
            }
            else
            {
                // No selection to clear either: ESC from idle closes the
                // Shape submenu, which is the panel toggled on by clicking
                // the Shape toolbar tile.
                var submenu = UIOverhaul.UI.Shell.AppShell.Instance?.ToolPanel?.ShapeSubmenu;
                if (submenu != null && submenu.IsVisible) submenu.Hide();
            }
        }

        private void ClearHoverState()
        {
            if (_hoverArea != null)
            {
                _hoverArea.SetHoveredVertex(-1);
                _hoverArea.SetHoveredEdge(-1);
                _hoverArea = null;
            }
        }

        // ── State: Idle (no active drawing, idle hover) ──

        private void UpdateIdle()
        {
            Vector2 screenPos = Input.mousePosition;

            bool hasSelectedArea = Mgr.SelectedArea != null;
            if (hasSelectedArea)
            {
                // Only the selected area exposes its handles for editing.
                // Hovering any other area just brightens its border via
                // SetHovered below — the player must click to select it.
                var area = Mgr.SelectedArea;
                _hoverArea = area;

                // Bezier handles take priority — circles and Bezier polygons
                // both expose draggable handles, and those handles overlap
                // the anchor's position so the vertex hit test would otherwise
                // grab the anchor first.
                var (tangentAnchor, isOut) = area.IsBezier
                    ? area.HitTestBezierHandle(screenPos, 10f)
                    : (-1, false);

                if (tangentAnchor >= 0)
                {
                    area.SetHoveredTangent(tangentAnchor, isOut);
                    area.SetHoveredVertex(-1);

                    if (Input.GetMouseButtonDown(0))
                    {
                        _state = SubState.DraggingTangent;
                        _dragTangentAnchor = tangentAnchor;
                        _dragTangentIsOut = isOut;
                        var anchor = area.BezierAnchorsList[tangentAnchor];
                        _dragTangentStart = isOut ? anchor.OutHandle : anchor.InHandle;
                        area.SetDraggingTangent(tangentAnchor, isOut);
                        Manager.InputConsumed = true;
                        return;
                    }
                }
                else
                {
                    area.SetHoveredTangent(-1, false);

                    var vertexHit = area.HitTestVertex(screenPos, 12f);
                    area.SetHoveredVertex(vertexHit);

                    if (vertexHit >= 0 && Input.GetMouseButtonDown(0))
                    {
                        _state = SubState.DraggingVertex;
                        _dragVertexIndex = vertexHit;
                        _dragVertexStart = area.Vertices[vertexHit];
                        area.SetDraggingVertex(vertexHit);
                        Manager.InputConsumed = true;
                        return;
                    }

                    var edgeHit = vertexHit < 0 ? area.HitTestEdge(screenPos, 10f) : -1;
                    area.SetHoveredEdge(edgeHit);

                    if (edgeHit >= 0 && Input.GetMouseButtonDown(0))
                    {
                        if (RaycastGround(screenPos, out var worldHit))
                        {
                            BeginEdgeDrag(area, edgeHit, worldHit);
                            Manager.InputConsumed = true;
                            return;
                        }
                    }
                }
            }

            // No active area-edit drag — fall through to selection + draw handling.
            var newHover = Mgr.HitTest(screenPos);
            Mgr.SetHovered(newHover);

            if (Input.GetMouseButtonDown(0))
            {
                // Click on any area → select it. CAD command elements and DWG
                // shapes are mutually exclusive: clicking one clears the other.
                if (newHover != null)
                {
                    Manager.InputConsumed = true;
                    if (newHover != Mgr.SelectedArea)
                    {
                        if (UIOverhaul.DwgImport.DwgShapeManager.Exists)
                            UIOverhaul.DwgImport.DwgShapeManager.Instance.Deselect();
                        Mgr.Select(newHover);
                    }
                    else if (Mgr.SelectedArea != null && Mgr.SelectedArea.HitTestVertex(screenPos, 12f) < 0)
                    {
                        // Click inside the already-selected area → begin a
                        // whole-area drag. Skipped when the click is near a
                        // vertex (vertex editing wins) so a near miss on the
                        // boundary still lets the player grab a corner.
                        _state = SubState.DraggingArea;
                        RaycastGround(screenPos, out var startHit);
                        _dragAreaStart = new UnityEngine.Vector2(startHit.x, startHit.z);
                        _dragAreaOriginalVerts = new System.Collections.Generic.List<UnityEngine.Vector2>(Mgr.SelectedArea.Vertices);
                    }
                    return;
                }

                // The CAD ground raycast misses any DWG shape placed off the
                // navigation plate (it returns a point outside the area's
                // polygon). Hit-test the DWG bboxes against the same click
                // before falling through to draw-start, mirroring
                // SelectAndMoveTool.UpdateIdle.
                if (newHover == null)
                {
                    string dwgHit = UIOverhaul.DwgImport.DwgShapeManager.Exists
                        ? UIOverhaul.DwgImport.DwgShapeManager.Instance.HitTest(screenPos)
                        : null;
                    if (!string.IsNullOrEmpty(dwgHit))
                    {
                        if (Mgr.SelectedArea != null) Mgr.Select(null);
                        UIOverhaul.DwgImport.DwgShapeManager.Instance.Select(dwgHit);
                        Manager.InputConsumed = true;
                        return;
                    }

                    // Click on empty ground while a DWG is still selected:
                    // dismiss it (parallel of CAD deselect-on-empty-click).
                    if (UIOverhaul.DwgImport.DwgShapeManager.Exists)
                        UIOverhaul.DwgImport.DwgShapeManager.Instance.Deselect();
                }

                // Click on empty ground while a shape is selected → just
                // deselect (matches CAD behavior: empty click clears selection,
                // doesn't immediately start drawing a new shape).
                if (Mgr.SelectedArea != null)
                {
                    Mgr.Select(null);
                    Manager.InputConsumed = true;
                    return;
                }

                // Normal draw start
                if (_drawMode == DrawMode.Free)
                {
                    StartFreeDraw(screenPos);
                    Manager.InputConsumed = true;
                }
                else if (_drawMode == DrawMode.Point)
                {
                    _pointDrawIsOpen = false;
                    StartPointDraw(screenPos);
                    Manager.InputConsumed = true;
                }
                else if (_drawMode == DrawMode.OpenPath)
                {
                    _pointDrawIsOpen = true;
                    StartPointDraw(screenPos);
                    Manager.InputConsumed = true;
                }
                else if (_drawMode == DrawMode.PointPen)
                {
                    StartPenDraw(screenPos);
                    Manager.InputConsumed = true;
                }
            }
        }

        // ── State: FreeDraw (mouse held, appending points) ──

        private void StartFreeDraw(Vector2 screenPos)
        {
            _freeDrawPoints.Clear();
            _freeDrawLength = 0f;
            if (RaycastGround(screenPos, out var hit))
            {
                _freeDrawPoints.Add(new Vector2(hit.x, hit.z));
                _state = SubState.FreeDraw;
                EnsureFreePreview();
            }
        }

        private void UpdateFreeDraw()
        {
            Manager.InputConsumed = true;

            if (RaycastGround(Input.mousePosition, out var hit))
            {
                var pt = new Vector2(hit.x, hit.z);
                if (_freeDrawPoints.Count == 0 || Vector2.Distance(pt, _freeDrawPoints[^1]) >= FreeDrawMinDist)
                {
                    if (_freeDrawPoints.Count > 0)
                        _freeDrawLength += Vector2.Distance(pt, _freeDrawPoints[^1]);
                    _freeDrawPoints.Add(pt);
                }

                UpdateFreePreviewLine();
                Mgr.ShowCursorBadge(Input.mousePosition,
                    UIOverhaul.Units.UnitsManager.FormatSegment(_freeDrawLength));
            }

            // Release to finish
            if (Input.GetMouseButtonUp(0))
            {
                FinishFreeDraw();
            }
        }

        private void FinishFreeDraw()
        {
            Mgr.HideCursorBadge();
            DestroyFreePreview();

            if (_freeDrawPoints.Count < 3)
            {
                _state = SubState.Idle;
                return;
            }

            // Simplify to remove jitter
            var simplified = UIOverhaul.GroundArea.PolygonTriangulator.SimplifyPath(_freeDrawPoints, 0.2f);
            if (simplified.Count < 3)
            {
                _state = SubState.Idle;
                return;
            }

            var cmd = new UIOverhaul.Commands.CreateAreaCommand(simplified, _activeMaterial, customTypeId: _activeCustomMaterialId);
            UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
            Mgr.Select(cmd.CreatedArea);
            _state = SubState.Idle;
        }

        // ── State: PointDraw (clicking to place points) ──

        private void StartPointDraw(Vector2 screenPos)
        {
            _pointDrawPoints.Clear();
            if (RaycastGround(screenPos, out var hit))
            {
                _pointDrawPoints.Add(SnapIfNeeded(new Vector2(hit.x, hit.z)));
                _state = SubState.PointDraw;
                EnsurePreview();
            }
        }

        private void UpdatePointDraw()
        {
            Manager.InputConsumed = true;
            var screenPos = Input.mousePosition;

            if (RaycastGround(screenPos, out var hit))
            {
                var cursorPoint = SnapIfNeeded(new Vector2(hit.x, hit.z));
                UpdatePreviewLine(cursorPoint);
                UpdateAlignmentGuides(cursorPoint);

                // Check if cursor is near the first point (close polygon)
                bool nearFirst = false;
                if (!_pointDrawIsOpen && _pointDrawPoints.Count >= 3)
                {
                    var firstWorld = new Vector3(_pointDrawPoints[0].x, 0.01f, _pointDrawPoints[0].y);
                    var firstScreen = UnityEngine.Camera.main.WorldToScreenPoint(firstWorld);
                    nearFirst = Vector2.Distance(screenPos, new Vector2(firstScreen.x, firstScreen.y)) < CloseThresholdScreen;
                }

                // Distance badge: shows the segment length being laid down from
                // the previous anchor to the cursor.
                if (_pointDrawPoints.Count > 0)
                {
                    float segLen = Vector2.Distance(_pointDrawPoints[^1], cursorPoint);
                    string text;
                    if (nearFirst)
                    {
                        text = "Click to close";
                    }
                    else
                    {
                        // Ortho-lock indicator joins the segment length so
                        // the user sees both the result of the snap and the
                        // numeric distance.
                        string axisArrow = _lastOrthoLock switch
                        {
                            OrthoLock.Horizontal => "↔ ",
                            OrthoLock.Vertical => "↕ ",
                            _ => string.Empty,
                        };
                        string hint = (_lastOrthoLock == OrthoLock.None && _pointDrawPoints.Count == 1)
                            ? "  (Shift = ortho)" : string.Empty;
                        text = axisArrow + UIOverhaul.Units.UnitsManager.FormatSegment(segLen) + hint;
                    }
                    Mgr.ShowCursorBadge(screenPos, text);
                }

                // Left click to place
                if (Input.GetMouseButtonDown(0))
                {
                    if (nearFirst)
                    {
                        FinishPointDraw(asOpen: false);
                    }
                    else
                    {
                        _pointDrawPoints.Add(cursorPoint);
                    }
                }
            }

            // Track where the right button was pressed. A right-drag is left
            // to the Cartesian camera pan gesture, so we can't fire on the
            // first button-up after placing a point — the user's mouse often
            // drifts a few pixels during the press and a single-up trigger
            // pops the polygon mid-placement. Only a click (press and release
            // without travelling more than a few pixels) commits, which keeps
            // right-drag-to-pan fully usable while a shape tool is active.
            if (Input.GetMouseButtonDown(1))
            {
                _rmbDownPos = Input.mousePosition;
            }

            // Right-click or Enter to finish (only when we have enough points)
            bool rmbClicked = Input.GetMouseButtonUp(1)
                && Vector2.Distance((Vector2)Input.mousePosition, _rmbDownPos) < RmbClickDragThresholdPx;
            if (rmbClicked || Input.GetKeyDown(KeyCode.Return))
            {
                int minPoints = _pointDrawIsOpen ? 2 : 3;
                if (_pointDrawPoints.Count >= minPoints)
                {
                    FinishPointDraw(_pointDrawIsOpen);
                }
            }
        }

        private void FinishPointDraw(bool asOpen = false)
        {
            Mgr.HideCursorBadge();
            DestroyPreview();
            DestroyAlignmentGuides();

            int minPoints = asOpen ? 2 : 3;
            if (_pointDrawPoints.Count < minPoints)
            {
                _state = SubState.Idle;
                return;
            }

            var cmd = new UIOverhaul.Commands.CreateAreaCommand(
                new System.Collections.Generic.List<UnityEngine.Vector2>(_pointDrawPoints), _activeMaterial,
                customTypeId: _activeCustomMaterialId,
                isOpenPath: asOpen);
            UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
            Mgr.Select(cmd.CreatedArea);
            _pointDrawPoints.Clear();
            _state = SubState.Idle;
        }

        // ── State: PenDraw (Illustrator-style anchors with tangent handles) ──

        /// <summary>Begin a pen chain. The first mouse-down lands an anchor at
        /// the click point; subsequent clicks add anchors and the cursor
        /// retargets a "drafting" segment off the last anchor's Out handle.
        /// </summary>
        private void StartPenDraw(Vector2 screenPos)
        {
            if (!RaycastGround(screenPos, out var hit)) return;
            _penAnchors.Clear();
            _penPressed = false;
            _penClosingOnRelease = false;
            _state = SubState.PenDraw;
            EnsurePreview();

            var first = SnapIfNeeded(new Vector2(hit.x, hit.z));
            _penAnchors.Add(new PenAnchor
            {
                Position = first,
                InHandle = first,
                OutHandle = first,
                ManualHandles = false,
            });
            _penLiveAnchorIndex = 0;
            _penDownScreen = screenPos;
            _penPressed = true;
        }

        private void UpdatePenDraw()
        {
            Manager.InputConsumed = true;
            var screenPos = (Vector2)Input.mousePosition;
            if (!RaycastGround(screenPos, out var hit)) return;
            var cursor = SnapIfNeeded(new Vector2(hit.x, hit.z));

            // Close handoff — if the cursor is parked over the first anchor
            // (within the click-close threshold) and we have at least 3
            // anchors and we're not currently dragging a tangent, the cursor
            // visually becomes the first anchor itself, so a single
            // mouse-down-up commits a closed outline. The user can still
            // drag from the close point to bend the tangent of the *first*
            // anchor; once the pen is pressed we leave cursor alone so the
            // tangent drag works exactly like for any other anchor.
            bool snapToFirst = false;
            if (!_penPressed && _penAnchors.Count >= 3)
            {
                var firstWorld = new Vector3(_penAnchors[0].Position.x, 0.01f, _penAnchors[0].Position.y);
                var cam = UnityEngine.Camera.main;
                var firstScreen = cam.WorldToScreenPoint(firstWorld);
                if (Vector2.Distance(screenPos, new Vector2(firstScreen.x, firstScreen.y))
                    < CloseThresholdScreen)
                {
                    cursor = _penAnchors[0].Position;
                    snapToFirst = true;
                }
            }

            // Press: arm the drag state. If hovering over the close point we
            // re-target the live anchor at index 0 instead of appending a new
            // anchor — effectively "this click is going to drag the first
            // anchor's tangent rather than start a fresh chain".
            if (Input.GetMouseButtonDown(0) && !_penPressed)
            {
                _penDownScreen = screenPos;
                _penClosingOnRelease = snapToFirst;
                _penPressed = true;
                if (!snapToFirst)
                {
                    _penAnchors.Add(new PenAnchor
                    {
                        Position = cursor,
                        InHandle = cursor,
                        OutHandle = cursor,
                        ManualHandles = false,
                    });
                    _penLiveAnchorIndex = _penAnchors.Count - 1;
                }
                else
                {
                    _penLiveAnchorIndex = 0;
                }
            }

            // Held + moved past the threshold ⇒ shape this anchor's tangents
            // to the cursor. We extend OutHandle to the cursor and mirror
            // InHandle across the anchor for smooth symmetry; the user can
            // still bend the curve hard by holding a longer drag.
            if (_penPressed && Input.GetMouseButton(0)
                && Vector2.Distance(screenPos, _penDownScreen) > PenDragThresholdPx)
            {
                var a = _penAnchors[_penLiveAnchorIndex];
                a.OutHandle = cursor;
                a.InHandle = a.Position + (a.Position - cursor);
                a.ManualHandles = true;
                _penAnchors[_penLiveAnchorIndex] = a;
            }

            // Release: handoff depends on which branch we were placing in.
            // ──
            //   • Normal anchor: freeze it in place (the next anchor's
            //     position becomes the new live anchor on the next click).
            //   • Close point: call FinishPenDraw right now, so the
            //     pen feels like a single mouse-down-up gesture when the
            //     user just clicks-and-releases on the first anchor.
            //     Hold-drag still keeps the in-flight drag going via
            //     _penLiveAnchorIndex + the press-drag-extend block
            //     above; the commit decision happens at release time
            //     rather than at the first press.
            if (_penPressed && Input.GetMouseButtonUp(0))
            {
                _penPressed = false;
                if (_penClosingOnRelease)
                {
                    FinishPenDraw();
                    return;
                }
            }

            // Recompute auto tangents now that the cursor position is final
            // for this frame. Includes the cursor as a virtual anchor while
            // the button is up and the cursor isn't on the close point, so
            // the last anchor shapes toward the cursor.
            RecomputeAutoTangents(!snapToFirst && !_penPressed ? cursor : (Vector2?)null,
                                  closed: false);

            UpdatePenPreviewLine(cursor, snapToFirst);
            UpdatePenHandlesViz();
            DrawPenAnchorMarkers(cursor, snapToFirst);

            if (snapToFirst)
                Mgr.ShowCursorBadge(screenPos, "Click to close");
            else
                Mgr.HideCursorBadge();

            // Track press position so a near-motionless right-click
            // commits, but a right-drag (the pan gesture) is left alone.
            if (Input.GetMouseButtonDown(1))
                _rmbDownPos = Input.mousePosition;
            bool rmbClicked = Input.GetMouseButtonUp(1)
                && Vector2.Distance((Vector2)Input.mousePosition, _rmbDownPos) < RmbClickDragThresholdPx;
            if (rmbClicked || Input.GetKeyDown(KeyCode.Return))
            {
                if (_penAnchors.Count >= 3)
                    FinishPenDraw();
            }
            if (Input.GetKeyDown(KeyCode.Backspace) && _penAnchors.Count > 0 && !_penPressed)
            {
                _penAnchors.RemoveAt(_penAnchors.Count - 1);
            }
        }

        private void FinishPenDraw()
        {
            Mgr.HideCursorBadge();
            DestroyPreview();
            DestroyPenHandlesViz();

            if (_penAnchors.Count < 3)
            {
                CleanupPenState();
                return;
            }

            // No cursor at path close, so close auto-tangents through the
            // last anchor → first anchor wrap.
            RecomputeAutoTangents(cursor: null, closed: true);

            var positions = new System.Collections.Generic.List<UnityEngine.Vector2>(_penAnchors.Count);
            var handles = new System.Collections.Generic.List<UIOverhaul.GroundArea.GroundArea.BezierAnchor>(_penAnchors.Count);
            for (int i = 0; i < _penAnchors.Count; i++)
            {
                positions.Add(_penAnchors[i].Position);
                handles.Add(new UIOverhaul.GroundArea.GroundArea.BezierAnchor
                {
                    InHandle = _penAnchors[i].InHandle,
                    OutHandle = _penAnchors[i].OutHandle,
                });
            }

            var cmd = new UIOverhaul.Commands.CreateAreaCommand(
                positions, _activeMaterial, customTypeId: _activeCustomMaterialId);
            UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
            cmd.CreatedArea.SetBezierAnchors(handles);
            Mgr.Select(cmd.CreatedArea);
            CleanupPenState();
        }

        private void CleanupPenState()
        {
            _penAnchors.Clear();
            _penPressed = false;
            _penClosingOnRelease = false;
            _state = SubState.Idle;
        }

        /// <summary>Recompute every non-manual anchor's tangents from the
        /// current chain shape (plus an optional virtual cursor anchor at
        /// the end). Catmull-Rom: each tangent runs along the chord from
        /// the previous anchor to the next, scaled by 1/3 of the chord
        /// length. Anchors flagged ManualHandles are left alone.
        /// </summary>
        private void RecomputeAutoTangents(UnityEngine.Vector2? cursor, bool closed)
        {
            int realCount = _penAnchors.Count;
            UnityEngine.Vector2 PosAt(int i)
            {
                if (i < realCount) return _penAnchors[i].Position;
                return cursor.Value;
            }
            int total = realCount + (cursor.HasValue ? 1 : 0);
            if (total < 2) return;

            for (int i = 0; i < realCount; i++)
            {
                if (_penAnchors[i].ManualHandles) continue;
                var p = _penAnchors[i].Position;
                UnityEngine.Vector2 prev, next;
                if (closed)
                {
                    prev = PosAt((i - 1 + total) % total);
                    next = PosAt((i + 1) % total);
                }
                else
                {
                    prev = i > 0 ? PosAt(i - 1) : p;
                    next = i < total - 1 ? PosAt(i + 1) : p;
                }

                var tangent = next - prev;
                float len = tangent.magnitude;
                if (len > 1e-4f) tangent /= len;

                float inDist = UnityEngine.Vector2.Distance(prev, p) / 3f;
                float outDist = UnityEngine.Vector2.Distance(p, next) / 3f;

                var anchor = _penAnchors[i];
                anchor.InHandle = p - tangent * inDist;
                anchor.OutHandle = p + tangent * outDist;
                _penAnchors[i] = anchor;
            }
        }

        /// <summary>Sample the in-progress chain as Bézier-cubic line segments
        /// for the live preview. Each segment between consecutive anchors
        /// produces `samplesPerSegment` evenly-spaced sample points.</summary>
        private static System.Collections.Generic.List<UnityEngine.Vector2> SamplePenBezier(
            System.Collections.Generic.IList<PenAnchor> anchors,
            bool closed,
            int samplesPerSegment)
        {
            int n = anchors.Count;
            var samples = new System.Collections.Generic.List<UnityEngine.Vector2>(n * samplesPerSegment);
            if (n < 2) return samples;

            int segments = closed ? n : n - 1;
            for (int s = 0; s < segments; s++)
            {
                var p0 = anchors[s];
                var p1 = anchors[(s + 1) % n];
                for (int k = 0; k < samplesPerSegment; k++)
                {
                    float t = (float)k / samplesPerSegment;
                    samples.Add(CubicBezier(p0.Position, p0.OutHandle, p1.InHandle, p1.Position, t));
                }
            }
            if (!closed) samples.Add(anchors[n - 1].Position);
            return samples;
        }

        private static UnityEngine.Vector2 CubicBezier(
            UnityEngine.Vector2 p0, UnityEngine.Vector2 p1, UnityEngine.Vector2 p2, UnityEngine.Vector2 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0
                 + 3f * u * u * t * p1
                 + 3f * u * t * t * p2
                 + t * t * t * p3;
        }

        private void UpdatePenPreviewLine(Vector2 cursor, bool snapToFirst)
        {
            if (_previewLine == null) return;

            // While the user is over the close point we render the closed
            // outline, sampled in Bézier, so they see exactly what FinishPenDraw
            // will produce. During normal placement we sample the in-progress
            // segment from the last anchor to the cursor as a cubic too.
            if (snapToFirst && _penAnchors.Count >= 3)
            {
                var samples = SamplePenBezier(SnapshotWithClosedAutoTangents(), closed: true, PenSamplesPerSegment);
                _previewLine.positionCount = samples.Count + 1;
                for (int i = 0; i < samples.Count; i++)
                    _previewLine.SetPosition(i, new UnityEngine.Vector3(samples[i].x, 0.015f, samples[i].y));
                _previewLine.SetPosition(samples.Count, new UnityEngine.Vector3(samples[0].x, 0.015f, samples[0].y));
                return;
            }

            // Open-path draft: sample the chain plus a virtual anchor at
            // the live cursor, with auto tangents recomputed against that
            // virtual anchor so the live segment shapes to the cursor.
            var withCursor = new System.Collections.Generic.List<PenAnchor>(_penAnchors);
            if (!_penPressed)
            {
                withCursor.Add(new PenAnchor
                {
                    Position = cursor,
                    InHandle = cursor,
                    OutHandle = cursor,
                    ManualHandles = false,
                });
                ApplyOpenAutoTangentsTo(withCursor);
            }

            var openSamples = SamplePenBezier(withCursor, closed: false, PenSamplesPerSegment);
            _previewLine.positionCount = openSamples.Count;
            for (int i = 0; i < openSamples.Count; i++)
                _previewLine.SetPosition(i, new UnityEngine.Vector3(openSamples[i].x, 0.015f, openSamples[i].y));
        }

        /// <summary>Snapshot the anchor list with closed-path auto tangents
        /// applied — used for the click-close preview, where the last
        /// anchor needs to shape through the first anchor.</summary>
        private System.Collections.Generic.List<PenAnchor> SnapshotWithClosedAutoTangents()
        {
            var list = new System.Collections.Generic.List<PenAnchor>(_penAnchors);
            int total = list.Count;
            for (int i = 0; i < total; i++)
            {
                if (list[i].ManualHandles) continue;
                var prev = list[(i - 1 + total) % total].Position;
                var p = list[i].Position;
                var next = list[(i + 1) % total].Position;
                var tangent = next - prev;
                float len = tangent.magnitude;
                if (len > 1e-4f) tangent /= len;
                var a = list[i];
                a.InHandle = p - tangent * (UnityEngine.Vector2.Distance(prev, p) / 3f);
                a.OutHandle = p + tangent * (UnityEngine.Vector2.Distance(p, next) / 3f);
                list[i] = a;
            }
            return list;
        }

        private static void ApplyOpenAutoTangentsTo(System.Collections.Generic.List<PenAnchor> list)
        {
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                if (list[i].ManualHandles) continue;
                var p = list[i].Position;
                var prev = i > 0 ? list[i - 1].Position : p;
                var next = i < n - 1 ? list[i + 1].Position : p;
                var tangent = next - prev;
                float len = tangent.magnitude;
                if (len > 1e-4f) tangent /= len;
                var a = list[i];
                a.InHandle = p - tangent * (UnityEngine.Vector2.Distance(prev, p) / 3f);
                a.OutHandle = p + tangent * (UnityEngine.Vector2.Distance(p, next) / 3f);
                list[i] = a;
            }
        }

        /// <summary>Show straight segments from each anchor's in/out handle to
        /// the anchor position while the user is shaping a curve — gives the
        /// Illustrator/Inkscape "handle bars" feedback. Hidden when no anchor
        /// has manual handles.</summary>
        private void UpdatePenHandlesViz()
        {
            int manualCount = 0;
            for (int i = 0; i < _penAnchors.Count; i++)
                if (_penAnchors[i].ManualHandles) manualCount++;

            if (manualCount == 0)
            {
                if (_penHandlesLine != null) _penHandlesLine.positionCount = 0;
                return;
            }

            if (_penHandlesObj == null)
            {
                _penHandlesObj = new UnityEngine.GameObject("__PenHandlesViz__");
                _penHandlesObj.hideFlags = UnityEngine.HideFlags.DontSave | UnityEngine.HideFlags.NotEditable;
                _penHandlesLine = _penHandlesObj.AddComponent<UnityEngine.LineRenderer>();
                _penHandlesLine.sharedMaterial = LineMaterial();
                _penHandlesLine.startWidth = 0.02f;
                _penHandlesLine.endWidth = 0.02f;
                _penHandlesLine.useWorldSpace = true;
                _penHandlesLine.loop = false;
                _penHandlesLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _penHandlesLine.receiveShadows = false;
                var c = new UnityEngine.Color(1f, 0.85f, 0.2f, 0.85f);
                _penHandlesLine.startColor = c;
                _penHandlesLine.endColor = c;
            }

            // Each manual anchor draws two segments: handle→anchor and
            // handle→anchor on the other side, chained into one line.
            int total = manualCount * 4;
            _penHandlesLine.positionCount = total;
            int index = 0;
            for (int i = 0; i < _penAnchors.Count; i++)
            {
                var a = _penAnchors[i];
                if (!a.ManualHandles) continue;
                _penHandlesLine.SetPosition(index++, new UnityEngine.Vector3(a.InHandle.x, 0.02f, a.InHandle.y));
                _penHandlesLine.SetPosition(index++, new UnityEngine.Vector3(a.Position.x, 0.02f, a.Position.y));
                _penHandlesLine.SetPosition(index++, new UnityEngine.Vector3(a.OutHandle.x, 0.02f, a.OutHandle.y));
                _penHandlesLine.SetPosition(index++, new UnityEngine.Vector3(a.Position.x, 0.02f, a.Position.y));
            }
        }

        /// <summary>Draw a small cyan disc at every committed pen anchor and
        /// a light one at the in-progress cursor — gives the pen tool the
        /// same "vertex editor" affordance the static area tool has, so the
        /// user gets visual confirmation that the corners they clicked are
        /// where they expect.</summary>
        private void DrawPenAnchorMarkers(UnityEngine.Vector2 cursor, bool snapToFirst)
        {
            EnsurePenAnchorMesh();
            var cam = UnityEngine.Camera.main;
            if (cam == null) return;

            if (_penAnchorMpb == null)
                _penAnchorMpb = new UnityEngine.MaterialPropertyBlock();

            var cyan = new UnityEngine.Color(0.2f, 0.85f, 1f, 0.95f);
            var green = new UnityEngine.Color(0.2f, 1f, 0.4f, 0.95f);
            var brightGreen = new UnityEngine.Color(0.4f, 1f, 0.6f, 1f);

            // Adaptive scale that compensates for the camera height, so the
            // pen anchors don't shrink into dots when the player zooms out.
            float camY = cam.transform.position.y;
            float worldScale = UnityEngine.Mathf.Max(0.05f, camY * 0.012f);

            for (int i = 0; i < _penAnchors.Count; i++)
            {
                var col = cyan;
                if (snapToFirst && i == 0) col = brightGreen;
                else if (_penPressed && i == _penLiveAnchorIndex) col = green;

                var pos = new UnityEngine.Vector3(_penAnchors[i].Position.x, 0.025f, _penAnchors[i].Position.y);
                var matrix = UnityEngine.Matrix4x4.TRS(pos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * worldScale);
                _penAnchorMpb.SetColor(PenAnchorColorProp, col);
                _penAnchorMpb.SetColor(PenAnchorBaseColorProp, col);
                UnityEngine.Graphics.DrawMesh(_penAnchorMesh, matrix, _penAnchorMaterial, 0, cam, 0, _penAnchorMpb);
            }

            // Manual-handle highlight: in/out handle discs in a bright amber
            // around the anchor when ManualHandles is true, so the user
            // can see "I locked this corner with custom tangents" at a glance.
            for (int i = 0; i < _penAnchors.Count; i++)
            {
                var a = _penAnchors[i];
                if (!a.ManualHandles) continue;
                var amber = new UnityEngine.Color(1f, 0.85f, 0.2f, 0.95f);
                _penAnchorMpb.SetColor(PenAnchorColorProp, amber);
                _penAnchorMpb.SetColor(PenAnchorBaseColorProp, amber);
                float hWorldScale = worldScale * 0.6f;
                foreach (var h in new[] { a.InHandle, a.OutHandle })
                {
                    var hPos = new UnityEngine.Vector3(h.x, 0.025f, h.y);
                    var m = UnityEngine.Matrix4x4.TRS(hPos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * hWorldScale);
                    UnityEngine.Graphics.DrawMesh(_penAnchorMesh, m, _penAnchorMaterial, 0, cam, 0, _penAnchorMpb);
                }
            }

            // Cursor marker — only when we're not actively dragging a tangent
            // and not on the close point.
            if (!_penPressed && !snapToFirst)
            {
                var dim = new UnityEngine.Color(1f, 1f, 1f, 0.4f);
                _penAnchorMpb.SetColor(PenAnchorColorProp, dim);
                _penAnchorMpb.SetColor(PenAnchorBaseColorProp, dim);
                var pos = new UnityEngine.Vector3(cursor.x, 0.025f, cursor.y);
                var matrix = UnityEngine.Matrix4x4.TRS(pos, UnityEngine.Quaternion.identity, UnityEngine.Vector3.one * worldScale);
                UnityEngine.Graphics.DrawMesh(_penAnchorMesh, matrix, _penAnchorMaterial, 0, cam, 0, _penAnchorMpb);
            }
        }

        /// <summary>Build a small disc mesh lazily, plus a reusable
        /// unlit transparent material. Cheaper than spawning a primitive
        /// GameObject per anchor and trivially DrawMesh-able each frame.
        /// Reuses one mesh and one material across all instances.</summary>
        private static void EnsurePenAnchorMesh()
        {
            if (_penAnchorMesh != null) return;
            const int SegmentsCount = 12;
            var verts = new UnityEngine.Vector3[1 + SegmentsCount];
            var tris = new int[SegmentsCount * 3];
            verts[0] = UnityEngine.Vector3.zero;
            for (int i = 0; i < SegmentsCount; i++)
            {
                float a = (i / (float)SegmentsCount) * UnityEngine.Mathf.PI * 2f;
                verts[i + 1] = new UnityEngine.Vector3(
                    UnityEngine.Mathf.Cos(a) * 0.5f,
                    0f,
                    UnityEngine.Mathf.Sin(a) * 0.5f);
            }
            for (int i = 0; i < SegmentsCount; i++)
            {
                tris[i * 3] = 0;
                tris[i * 3 + 1] = ((i + 1) % SegmentsCount) + 1;
                tris[i * 3 + 2] = i + 1;
            }
            _penAnchorMesh = new UnityEngine.Mesh { name = "PenAnchorDisc", vertices = verts, triangles = tris };
            _penAnchorMesh.RecalculateNormals();
            _penAnchorMesh.RecalculateBounds();

            _penAnchorMaterial = new UnityEngine.Material(
                UnityEngine.Shader.Find("Universal Render Pipeline/Unlit")
                ?? UnityEngine.Shader.Find("Unlit/Color")) { name = "PenAnchorMat" };
            _penAnchorMaterial.SetInt("_ZWrite", 0);
            _penAnchorMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Overlay;
        }

        private void DestroyPenHandlesViz()
        {
            if (_penHandlesObj != null)
            {
                UnityEngine.Object.Destroy(_penHandlesObj);
                _penHandlesObj = null;
                _penHandlesLine = null;
            }
        }

        // ── State: DraggingVertex ──

        private void UpdateDraggingVertex()
        {
            Manager.InputConsumed = true;
            var area = Mgr.SelectedArea;
            if (area == null) { _state = SubState.Idle; return; }

            if (RaycastGround(Input.mousePosition, out var hit))
            {
                area.SetVertex(_dragVertexIndex, SnapIfNeeded(new Vector2(hit.x, hit.z)));
            }

            if (Input.GetMouseButtonUp(0))
            {
                var finalPos = area.Vertices[_dragVertexIndex];
                area.SetDraggingVertex(-1);

                // Only commit if actually moved
                if (Vector2.Distance(_dragVertexStart, finalPos) > 0.001f)
                {
                    // Revert and re-execute as command
                    area.SetVertex(_dragVertexIndex, _dragVertexStart);
                    var cmd = new UIOverhaul.Commands.MoveVertexCommand(area, _dragVertexIndex, _dragVertexStart, finalPos);
                    UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
                }

                _state = SubState.Idle;
            }
        }

        // ── State: DraggingEdge / DraggingTangent ──

        /// <summary>
        /// Begins an edge drag: snapshots both endpoints and the edge normal.
        /// We don't apply mouse motion to the area directly — UpdateDraggingEdge does that.
        /// </summary>
        private void BeginEdgeDrag(UIOverhaul.GroundArea.GroundArea selected, int edgeIndex, Vector3 mouseWorldXZ)
        {
            var (lo, hi) = selected.GetEdgeVertexIndices(edgeIndex);
            if (lo < 0 || hi < 0) return;

            _state = SubState.DraggingEdge;
            _dragEdgeIndex = edgeIndex;
            _dragEdgeStartA = selected.Vertices[lo];
            _dragEdgeStartB = selected.Vertices[hi];
            _dragEdgeMouseStart = new Vector2(mouseWorldXZ.x, mouseWorldXZ.z);

            // Outward normal: perpendicular to the segment direction.
            var dir = _dragEdgeStartB - _dragEdgeStartA;
            float len = dir.magnitude;
            if (len < 1e-4f)
            {
                _dragEdgeNormal = new Vector2(1, 0);
            }
            else
            {
                dir /= len;
                _dragEdgeNormal = new Vector2(-dir.y, dir.x);
            }

            selected.SetDraggingEdge(edgeIndex);
        }

        private void UpdateDraggingEdge()
        {
            Manager.InputConsumed = true;
            var area = Mgr.SelectedArea;
            if (area == null) { _state = SubState.Idle; return; }

            var (lo, hi) = area.GetEdgeVertexIndices(_dragEdgeIndex);
            if (lo < 0 || hi < 0)
            {
                area.SetDraggingEdge(-1);
                _dragEdgeIndex = -1;
                _state = SubState.Idle;
                return;
            }

            if (RaycastGround(Input.mousePosition, out var hit))
            {
                var mouseXZ = new Vector2(hit.x, hit.z);
                float rawDist = Vector2.Dot(mouseXZ - _dragEdgeMouseStart, _dragEdgeNormal);
                // Move the edge along its normal by the cursor's projected
                // distance, then snap the moved edge's midpoint and shift both
                // endpoints by the same snap offset.
                Vector2 offsetRaw = _dragEdgeNormal * rawDist;
                Vector2 a = _dragEdgeStartA + offsetRaw;
                Vector2 b = _dragEdgeStartB + offsetRaw;
                Vector2 mid = (a + b) * 0.5f;
                Vector2 snapDelta = SnapIfNeeded(mid) - mid;
                a += snapDelta;
                b += snapDelta;
                area.SetVertex(lo, a);
                area.SetVertex(hi, b);
            }

            if (Input.GetMouseButtonUp(0))
            {
                var finalA = area.Vertices[lo];
                var finalB = area.Vertices[hi];
                area.SetDraggingEdge(-1);

                if (Vector2.Distance(_dragEdgeStartA, finalA) > 0.001f ||
                    Vector2.Distance(_dragEdgeStartB, finalB) > 0.001f)
                {
                    area.SetVertex(lo, _dragEdgeStartA);
                    area.SetVertex(hi, _dragEdgeStartB);
                    var cmd = new UIOverhaul.Commands.MoveVerticesCommand(
                        area,
                        new[] { lo, hi },
                        new[] { _dragEdgeStartA, _dragEdgeStartB },
                        new[] { finalA, finalB });
                    UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
                }

                _dragEdgeIndex = -1;
                _state = SubState.Idle;
            }
        }

        private void UpdateDraggingTangent()
        {
            Manager.InputConsumed = true;
            var area = Mgr.SelectedArea;
            if (area == null || !area.IsBezier) { _state = SubState.Idle; return; }

            if (RaycastGround(Input.mousePosition, out var hit))
            {
                area.SetBezierHandle(_dragTangentAnchor, _dragTangentIsOut,
                    SnapIfNeeded(new Vector2(hit.x, hit.z)));
            }

            if (Input.GetMouseButtonUp(0))
            {
                var anchor = area.BezierAnchorsList[_dragTangentAnchor];
                var finalHandle = _dragTangentIsOut ? anchor.OutHandle : anchor.InHandle;
                area.SetDraggingTangent(-1, false);

                if (Vector2.Distance(_dragTangentStart, finalHandle) > 0.001f)
                {
                    // Revert before re-executing as a command — mirrors the
                    // vertex-drag commit pattern.
                    area.SetBezierHandle(_dragTangentAnchor, _dragTangentIsOut, _dragTangentStart);
                    var cmd = new UIOverhaul.Commands.MoveTangentCommand(
                        area, _dragTangentAnchor, _dragTangentIsOut, _dragTangentStart, finalHandle);
                    UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
                }

                _dragTangentAnchor = -1;
                _dragTangentStart = default;
                _state = SubState.Idle;
            }
        }

        // ── State: DraggingArea ──

        /// <summary>
        /// Mouse-down on a selected area starts a whole-area drag. The drag
        /// translates every vertex by the cursor delta each frame so the user
        /// gets immediate visual feedback. On mouse-up, if the area actually
        /// moved, we revert to the snapshot taken at press and re-execute the
        /// move through MoveAreaCommand so the action lands on the undo stack.
        /// </summary>
        private void UpdateDraggingArea()
        {
            Manager.InputConsumed = true;
            var area = Mgr.SelectedArea;
            if (area == null) { _state = SubState.Idle; return; }

            if (RaycastGround(Input.mousePosition, out var hit))
            {
                var cursor = new Vector2(hit.x, hit.z);
                var delta = cursor - _dragAreaStart;

                for (int i = 0; i < _dragAreaOriginalVerts.Count; i++)
                {
                    area.SetVertex(i, _dragAreaOriginalVerts[i] + delta);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // Measure the total move from the first vertex's displacement.
                Vector2 moveDelta = Vector2.zero;
                if (area.VertexCount > 0 && _dragAreaOriginalVerts.Count > 0)
                {
                    moveDelta = area.Vertices[0] - _dragAreaOriginalVerts[0];
                }
                bool hasMoved = moveDelta.sqrMagnitude > 0.0001f;

                if (hasMoved)
                {
                    // Revert manual drag
                    for (int i = 0; i < _dragAreaOriginalVerts.Count; i++)
                    {
                        area.SetVertex(i, _dragAreaOriginalVerts[i]);
                    }

                    // Execute the move as an undoable command
                    var cmd = new UIOverhaul.Commands.MoveAreaCommand(area, moveDelta);
                    UIOverhaul.Commands.CommandManager.Instance.Execute(cmd);
                }

                _state = SubState.Idle;
            }
        }

        // ── Preview helpers ──

        private void EnsurePreview()
        {
            if (_previewObj != null) return;
            _previewObj = new UnityEngine.GameObject("__PointDrawPreview__");
            _previewObj.hideFlags = UnityEngine.HideFlags.DontSave | UnityEngine.HideFlags.NotEditable;
            _previewLine = _previewObj.AddComponent<UnityEngine.LineRenderer>();
            ConfigurePreviewLine(_previewLine);
        }

        private void EnsureFreePreview()
        {
            if (_freePreviewObj != null) return;
            _freePreviewObj = new UnityEngine.GameObject("__FreeDrawPreview__");
            _freePreviewObj.hideFlags = UnityEngine.HideFlags.DontSave | UnityEngine.HideFlags.NotEditable;
            _freePreviewLine = _freePreviewObj.AddComponent<UnityEngine.LineRenderer>();
            ConfigurePreviewLine(_freePreviewLine);
            // Free draw preview = clean white. The Point/Open preview
            // stays cyan because the cursor segment painted there is a
            // ghost-line cue, not a final outline.
            var white = new UnityEngine.Color(1f, 1f, 1f, 0.5f);
            _freePreviewLine.startColor = white;
            _freePreviewLine.endColor = white;
        }

        private static UnityEngine.Material LineMaterial()
        {
            if (_lineMaterial == null)
                _lineMaterial = new UnityEngine.Material(UnityEngine.Shader.Find("Sprites/Default"));
            return _lineMaterial;
        }

        private void ConfigurePreviewLine(UnityEngine.LineRenderer lr)
        {
            lr.sharedMaterial = LineMaterial();
            lr.startWidth = 0.04f;
            lr.endWidth = 0.04f;
            lr.useWorldSpace = true;
            lr.loop = false;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.startColor = new UnityEngine.Color(0f, 0.8f, 0.9f, 0.7f);
            lr.endColor = new UnityEngine.Color(0f, 0.8f, 0.9f, 0.7f);
        }

        private void UpdatePreviewLine(Vector2 cursorXZ)
        {
            if (_previewLine == null) return;
            int count = _pointDrawPoints.Count + 1;
            _previewLine.positionCount = count;
            for (int i = 0; i < _pointDrawPoints.Count; i++)
            {
                var p = _pointDrawPoints[i];
                _previewLine.SetPosition(i, new Vector3(p.x, 0.015f, p.y));
            }
            _previewLine.SetPosition(count - 1, new Vector3(cursorXZ.x, 0.015f, cursorXZ.y));
        }

        private void UpdateFreePreviewLine()
        {
            if (_freePreviewLine == null || _freeDrawPoints.Count == 0) return;
            _freePreviewLine.positionCount = _freeDrawPoints.Count;
            for (int i = 0; i < _freeDrawPoints.Count; i++)
            {
                var p = _freeDrawPoints[i];
                _freePreviewLine.SetPosition(i, new Vector3(p.x, 0.015f, p.y));
            }
        }

        private void DestroyPreview()
        {
            if (_previewObj != null) { UnityEngine.Object.Destroy(_previewObj); _previewObj = null; _previewLine = null; }
        }

        private void DestroyFreePreview()
        {
            if (_freePreviewObj != null) { UnityEngine.Object.Destroy(_freePreviewObj); _freePreviewObj = null; _freePreviewLine = null; }
        }

        private void CancelDrawing()
        {
            _freeDrawPoints.Clear();
            _pointDrawPoints.Clear();
            _penAnchors.Clear();
            _penPressed = false;
            _penClosingOnRelease = false;
            _state = SubState.Idle;
            Mgr.HideCursorBadge();
            DestroyPreview();
            DestroyFreePreview();
            DestroyAlignmentGuides();
            DestroyPenHandlesViz();
        }

        // ── Raycast helper ──

        private bool RaycastGround(Vector2 screenPos, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var cam = UnityEngine.Camera.main;
            if (cam == null) return false;
            var ray = cam.ScreenPointToRay(screenPos);
            if (Mathf.Abs(ray.direction.y) < 1e-6f) return false;
            float t = -ray.origin.y / ray.direction.y;
            if (t < 0) return false;
            worldPoint = ray.origin + ray.direction * t;
            return true;
        }

        /// <summary>Last vertex-snap result, drained by the HUD badge so the
        /// user can tell whether their Shift+Click went through. None ⇒ no
        /// modifier held or starting point (no axis to lock yet).</summary>
        private enum OrthoLock { None, Horizontal, Vertical }

        /// <summary>Recomputes the alignment-snap target for the cursor on
        /// every mouse-move. When the cursor's horizontal screen position is
        /// within AlignTolerancePx of any existing vertex's screen X (and
        /// similarly vertically), snaps to that vertex's X (or Y) and stores
        /// the source vertex so a red guideline can be drawn through it. The
        /// candidate set is every vertex on every shape in the scene plus
        /// the already-placed points in the in-progress draft.</summary>
        private UnityEngine.Vector2 TryAlignmentSnap(UnityEngine.Vector2 worldXZ)
        {
            var cam = UnityEngine.Camera.main;
            if (cam == null) return worldXZ;

            var cursorScreen = cam.WorldToScreenPoint(new UnityEngine.Vector3(worldXZ.x, 0.01f, worldXZ.y));

            // Track the candidate with the smallest screen-space distance
            // along each axis independently. We allow X-only or Y-only
            // matches: the user gets a guideline aligned with whichever
            // existing vertex sits closest to the cursor's screen position.
            float bestX = AlignTolerancePx + 1f;   // best |cursor.x - candidate.x|
            float bestY = AlignTolerancePx + 1f;
            UnityEngine.Vector2 srcX = default;
            UnityEngine.Vector2 srcY = default;

            // 1) Existing committed shapes.
            if (UIOverhaul.GroundArea.GroundAreaManager.Exists)
            {
                var areas = UIOverhaul.GroundArea.GroundAreaManager.Instance.Areas;
                for (int i = 0; i < areas.Count; i++)
                {
                    var verts = areas[i].Vertices;
                    for (int k = 0; k < verts.Count; k++)
                    {
                        ConsiderCandidate(verts[k], cam, cursorScreen, ref bestX, ref bestY, ref srcX, ref srcY);
                    }
                }
            }

            // 2) Already-placed points in the live draft, excluding the most
            //    recently placed point.
            for (int k = 0; k < _pointDrawPoints.Count - 1; k++)
            {
                ConsiderCandidate(_pointDrawPoints[k], cam, cursorScreen, ref bestX, ref bestY, ref srcX, ref srcY);
            }

            var result = worldXZ;
            if (bestX <= AlignTolerancePx)
            {
                _alignX = true;
                _alignSourceX = srcX;
                result.x = srcX.x;
            }
            if (bestY <= AlignTolerancePx)
            {
                _alignY = true;
                _alignSourceY = srcY;
                result.y = srcY.y;
            }
            return result;
        }

        private static void ConsiderCandidate(
            UnityEngine.Vector2 candidate,
            UnityEngine.Camera cam,
            UnityEngine.Vector3 cursorScreen,
            ref float bestX, ref float bestY,
            ref UnityEngine.Vector2 srcX, ref UnityEngine.Vector2 srcY)
        {
            var worldPoint = new UnityEngine.Vector3(candidate.x, 0.01f, candidate.y);
            var sp = cam.WorldToScreenPoint(worldPoint);
            if (sp.z <= 0f) return; // behind camera
            float dx = UnityEngine.Mathf.Abs(sp.x - cursorScreen.x);
            float dy = UnityEngine.Mathf.Abs(sp.y - cursorScreen.y);
            if (dx < bestX) { bestX = dx; srcX = candidate; }
            if (dy < bestY) { bestY = dy; srcY = candidate; }
        }

        /// <summary>Apply grid snap (Ctrl), ortho-lock (Shift) and alignment
        /// snap, in that priority order. Ortho-lock and alignment snap only
        /// apply while placing points in PointDraw.</summary>
        private UnityEngine.Vector2 SnapIfNeeded(UnityEngine.Vector2 xzPoint)
        {
            _lastOrthoLock = OrthoLock.None;
            _alignX = false;
            _alignY = false;
            // Ctrl forces grid snap.
            if (UIOverhaul.Utilities.InputUtil.IsPrimaryModifierHeld() && Grid != null)
            {
                var snapped = Grid.SnapToGrid(new UnityEngine.Vector3(xzPoint.x, 0, xzPoint.y), false);
                return new UnityEngine.Vector2(snapped.x, snapped.z);
            }
            if (_state == SubState.PointDraw && _pointDrawPoints.Count > 0
                && (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift)
                    || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift)))
            {
                var last = _pointDrawPoints[^1];
                var delta = xzPoint - last;
                if (UnityEngine.Mathf.Abs(delta.x) > UnityEngine.Mathf.Abs(delta.y))
                {
                    _lastOrthoLock = OrthoLock.Horizontal;
                    return new UnityEngine.Vector2(xzPoint.x, last.y);
                }
                _lastOrthoLock = OrthoLock.Vertical;
                return new UnityEngine.Vector2(last.x, xzPoint.y);
            }

            // Alignment snap (post-grid, so the aligned vertex isn't
            // immediately re-snapped to grid). Only fires in PointDraw mode
            // — that's the "tracing an existing outline" workflow.
            if (_state == SubState.PointDraw && _pointDrawPoints.Count > 0)
                xzPoint = TryAlignmentSnap(xzPoint);

            return xzPoint;
        }

        // ── Alignment guideline overlay ──

        private void EnsureGuide(
            ref UnityEngine.GameObject obj,
            ref UnityEngine.LineRenderer lr,
            string name)
        {
            if (obj != null) return;
            obj = new UnityEngine.GameObject(name);
            obj.hideFlags = UnityEngine.HideFlags.DontSave | UnityEngine.HideFlags.NotEditable;
            lr = obj.AddComponent<UnityEngine.LineRenderer>();
            lr.sharedMaterial = LineMaterial();
            lr.startWidth = 0.025f;
            lr.endWidth = 0.025f;
            lr.useWorldSpace = true;
            lr.loop = false;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            var red = new UnityEngine.Color(1f, 0.25f, 0.25f, 1f);
            lr.startColor = red;
            lr.endColor = red;
            lr.positionCount = 0;
        }

        private void UpdateAlignmentGuides(UnityEngine.Vector2 cursorXZ)
        {
            // X-only align: vertical guideline through the X-matched vertex
            // AND the cursor. Drawn even when Y-alignment is also active so
            // the user sees both axes lock simultaneously.
            if (_alignX)
            {
                EnsureGuide(ref _xGuideObj, ref _xGuideLine, "__AlignXGuide__");
                _xGuideLine.positionCount = 2;
                _xGuideLine.SetPosition(0, new UnityEngine.Vector3(_alignSourceX.x, 0.018f, _alignSourceX.y));
                _xGuideLine.SetPosition(1, new UnityEngine.Vector3(cursorXZ.x, 0.018f, cursorXZ.y));
            }
            else if (_xGuideLine != null)
            {
                _xGuideLine.positionCount = 0;
            }

            if (_alignY)
            {
                EnsureGuide(ref _yGuideObj, ref _yGuideLine, "__AlignYGuide__");
                _yGuideLine.positionCount = 2;
                _yGuideLine.SetPosition(0, new UnityEngine.Vector3(_alignSourceY.x, 0.018f, _alignSourceY.y));
                _yGuideLine.SetPosition(1, new UnityEngine.Vector3(cursorXZ.x, 0.018f, cursorXZ.y));
            }
            else if (_yGuideLine != null)
            {
                _yGuideLine.positionCount = 0;
            }
        }

        private void DestroyAlignmentGuides()
        {
            if (_xGuideObj != null)
            {
                UnityEngine.Object.Destroy(_xGuideObj);
                _xGuideObj = null;
                _xGuideLine = null;
            }
            if (_yGuideObj != null)
            {
                UnityEngine.Object.Destroy(_yGuideObj);
                _yGuideObj = null;
                _yGuideLine = null;
            }
            _alignX = _alignY = false;
        }
    }
}
