/*
 * Implements the selection tool, which picks scene objects and edits the selected ground area.
 * ToolManager calls OnUpdate each frame. On a press, the tool hit-tests the selected area in a
 * fixed order: Bezier handle, then vertex, then edge, then the area body. The first hit starts a
 * drag that moves geometry live. On release, the drag puts the start values back and executes one
 * command holding both the old and new values. A short press and release without a drag is treated
 * as a click, which selects an object or a ground area; a quick second click on the same object
 * frames it. OnExit reverts any drag still in progress.
 */
using System.Collections.Generic;
using DG.Tweening;
using UIOverhaul.Commands;
using UIOverhaul.GroundArea;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Tools
{
    public class SelectTool : ToolState
    {
        /// <summary>
        /// Screen-space distance from the press point. A release closer than this counts as a
        /// click, and moving farther than this turns a pending area drag into an active one.
        /// </summary>
        const float ClickThreshold = 5f;
        /// <summary>
        /// Seconds of unscaled time allowed between two clicks on the same object for them to count
        /// as a double click.
        /// </summary>
        const float DoubleClickTime = 0.3f;

        /// <summary>
        /// Maybe means the press landed inside the selected area but the mouse has not yet moved
        /// past ClickThreshold. Only Active actually moves vertices.
        /// </summary>
        enum AreaDragState { None, Maybe, Active }

        /// <summary>
        /// Set on every left press handled by UpdateClick. Each drag handler clears it on release,
        /// which stops UpdateClick from treating the end of a drag as a click.
        /// </summary>
        bool _isMouseDown;
        Vector2 _mouseDownPos;
        /// <summary>
        /// Time and target of the last single click, used to detect a double click on the same
        /// object.
        /// </summary>
        float _lastClickTime;
        SceneObject _lastClickedObject;

        AreaDragState _areaDrag = AreaDragState.None;
        Vector2 _areaDragStart;
        /// <summary>
        /// Snapshot of all vertices taken at press. Each frame, positions are rebuilt as original
        /// plus delta, so the movement never accumulates drift; OnExit uses the snapshot to revert.
        /// </summary>
        List<Vector2> _areaDragOriginalVerts;

        /// <summary>
        /// Index of the vertex being dragged, or -1 when no vertex drag is running. The same -1
        /// convention applies to _edgeDragIndex and _tangentDragAnchor.
        /// </summary>
        int _vertexDragIndex = -1;
        Vector2 _vertexDragStart;

        /// <summary>
        /// Edge drag state: both endpoint positions at press, the edge's unit normal, and the
        /// ground point under the mouse at press.
        /// </summary>
        int _edgeDragIndex = -1;
        Vector2 _edgeDragStartA;
        Vector2 _edgeDragStartB;
        Vector2 _edgeDragNormal;
        Vector2 _edgeDragMouseStart;

        /// <summary>
        /// Anchor whose handle is being dragged. _tangentDragIsOut picks the out handle rather than
        /// the in handle, and _tangentDragStart is that handle's position at press.
        /// </summary>
        int _tangentDragAnchor = -1;
        bool _tangentDragIsOut;
        Vector2 _tangentDragStart;

        InfiniteGridRenderer _grid;

        public override string DisplayName => "Select";

        /// <summary>
        /// Found lazily. While no grid exists the scene is searched again on every access, because
        /// only a non-null result is cached.
        /// </summary>
        InfiniteGridRenderer Grid
        {
            get
            {
                if (_grid == null)
                {
                    _grid = Object.FindAnyObjectByType<InfiniteGridRenderer>();
                }
                return _grid;
            }
        }

        /// <summary>
        /// Drags already in progress run first and return early, so they keep following the mouse
        /// even over UI panels. At most one of them can be active, because the press handler
        /// returns after starting one.
        /// </summary>
        public override void OnUpdate()
        {
            if (_tangentDragAnchor >= 0)
            {
                UpdateTangentDrag();
                return;
            }

            if (_vertexDragIndex >= 0)
            {
                UpdateVertexDrag();
                return;
            }

            if (_edgeDragIndex >= 0)
            {
                UpdateEdgeDrag();
                return;
            }

            // The UI check is skipped while an area drag is pending or active, so releasing over a
            // panel still ends that drag.
            if (_areaDrag == AreaDragState.None && IsPointerOverUI())
            {
                SelectionManager.Instance.SetHovered(null);
                ClearVertexHover();
                return;
            }

            // A pending (Maybe) drag falls through to UpdateHover and UpdateClick. On release,
            // UpdateAreaDrag leaves _isMouseDown set, so UpdateClick handles that release as a
            // click.
            UpdateAreaDrag();

            if (_areaDrag == AreaDragState.Active)
            {
                return;
            }

            UpdateHover();
            UpdateClick();
        }

        /// <summary>
        /// Leaving the tool mid-drag restores every dragged value to its press-time state without
        /// executing any command, and clears all hover markers.
        /// </summary>
        public override void OnExit()
        {
            _isMouseDown = false;

            GroundArea.GroundArea area = GroundAreaManager.Exists ? GroundAreaManager.Instance.SelectedArea : null;

            // Only an Active drag has moved vertices. A Maybe drag changed nothing, so it only
            // needs its state reset.
            if (_areaDrag == AreaDragState.Active && area != null && _areaDragOriginalVerts != null)
            {
                for (int i = 0; i < _areaDragOriginalVerts.Count; i++)
                {
                    area.SetVertex(i, _areaDragOriginalVerts[i]);
                }
            }
            _areaDrag = AreaDragState.None;
            _areaDragOriginalVerts = null;

            if (_vertexDragIndex >= 0)
            {
                if (area != null)
                {
                    area.SetVertex(_vertexDragIndex, _vertexDragStart);
                    area.SetDraggingVertex(-1);
                }
                _vertexDragIndex = -1;
            }

            if (_tangentDragAnchor >= 0)
            {
                if (area != null)
                {
                    // The handle is restored only if the area is still Bezier; the dragging marker
                    // is cleared either way.
                    if (area.IsBezier)
                    {
                        area.SetBezierHandle(_tangentDragAnchor, _tangentDragIsOut, _tangentDragStart);
                    }
                    area.SetDraggingTangent(-1, false);
                }
                _tangentDragAnchor = -1;
            }

            if (_edgeDragIndex >= 0)
            {
                if (area != null)
                {
                    (int ea, int eb) = area.GetEdgeVertexIndices(_edgeDragIndex);
                    // Negative indices mean the edge no longer maps to two vertices, so there is
                    // nothing to restore.
                    if (ea >= 0 && eb >= 0)
                    {
                        area.SetVertex(ea, _edgeDragStartA);
                        area.SetVertex(eb, _edgeDragStartB);
                    }
                    area.SetDraggingEdge(-1);
                }
                _edgeDragIndex = -1;
            }

            ClearVertexHover();
            SelectionManager.Instance.SetHovered(null);
            if (GroundAreaManager.Exists)
            {
                GroundAreaManager.Instance.SetHovered(null);
            }
        }

        /// <summary>
        /// Clears the vertex, tangent and edge hover markers on the selected area. It does nothing
        /// when there is no manager or no selection.
        /// </summary>
        static void ClearVertexHover()
        {
            if (!GroundAreaManager.Exists)
            {
                return;
            }
            GroundArea.GroundArea area = GroundAreaManager.Instance.SelectedArea;
            if (area == null)
            {
                return;
            }
            area.SetHoveredVertex(-1);
            area.SetHoveredTangent(-1, false);
            area.SetHoveredEdge(-1);
        }

        /// <summary>
        /// Hover follows the same priority as a press. A Bezier handle within 10 wins; otherwise a
        /// vertex within 12; an edge within 10 is tested only when no vertex is hit. Each winner
        /// clears the lower-priority markers.
        /// </summary>
        void UpdateHover()
        {
            SceneObject hit = RaycastSceneObject();
            SelectionManager.Instance.SetHovered(hit);

            if (GroundAreaManager.Exists)
            {
                GroundArea.GroundArea selectedArea = GroundAreaManager.Instance.SelectedArea;
                if (selectedArea != null)
                {
                    (int tHandleIdx, bool tIsOut) = selectedArea.IsBezier ? selectedArea.HitTestBezierHandle(Input.mousePosition, 10f) : (-1, false);
                    if (tHandleIdx >= 0)
                    {
                        selectedArea.SetHoveredTangent(tHandleIdx, tIsOut);
                        selectedArea.SetHoveredVertex(-1);
                        selectedArea.SetHoveredEdge(-1);
                    }
                    else
                    {
                        selectedArea.SetHoveredTangent(-1, false);
                        int vIdx = selectedArea.HitTestVertex(Input.mousePosition, 12f);
                        selectedArea.SetHoveredVertex(vIdx);
                        selectedArea.SetHoveredEdge(vIdx < 0 ? selectedArea.HitTestEdge(Input.mousePosition, 10f) : -1);
                    }
                }

                // Ground areas are hover-tested only when no scene object is under the mouse, so
                // objects take precedence.
                GroundArea.GroundArea hitArea = hit == null ? GroundAreaManager.Instance.HitTest(Input.mousePosition) : null;
                GroundAreaManager.Instance.SetHovered(hitArea);
            }
        }

        /// <summary>
        /// Handles the press half and the release half separately. A press either starts a drag and
        /// returns, or arms a pending area drag. A release counts as a click only if _isMouseDown
        /// is still set and the mouse moved less than ClickThreshold.
        /// </summary>
        void UpdateClick()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _isMouseDown = true;
                _mouseDownPos = Input.mousePosition;

                if (GroundAreaManager.Exists)
                {
                    GroundArea.GroundArea selectedArea = GroundAreaManager.Instance.SelectedArea;
                    if (selectedArea != null)
                    {
                        if (selectedArea.IsBezier)
                        {
                            (int tHandleIdx, bool tIsOut) = selectedArea.HitTestBezierHandle(_mouseDownPos, 10f);
                            // The handle's current position is stored so that release and OnExit
                            // can put it back.
                            if (tHandleIdx >= 0)
                            {
                                _tangentDragAnchor = tHandleIdx;
                                _tangentDragIsOut = tIsOut;
                                GroundArea.GroundArea.BezierAnchor anchor = selectedArea.BezierAnchorsList[tHandleIdx];
                                _tangentDragStart = tIsOut ? anchor.OutHandle : anchor.InHandle;
                                selectedArea.SetDraggingTangent(tHandleIdx, tIsOut);
                                Manager.InputConsumed = true;
                                return;
                            }
                        }

                        int vHit = selectedArea.HitTestVertex(_mouseDownPos, 12f);
                        if (vHit >= 0)
                        {
                            _vertexDragIndex = vHit;
                            _vertexDragStart = selectedArea.Vertices[vHit];
                            selectedArea.SetDraggingVertex(vHit);
                            Manager.InputConsumed = true;
                            return;
                        }

                        int eHit = selectedArea.HitTestEdge(_mouseDownPos, 10f);
                        // An edge drag also needs a ground point under the mouse, because its
                        // offset is measured from that point. If the ground ray misses, the press
                        // falls through to the area-body test.
                        if (eHit >= 0 && RaycastGround(_mouseDownPos, out Vector3 edgeWorldPos))
                        {
                            BeginEdgeDrag(selectedArea, eHit, edgeWorldPos);
                            Manager.InputConsumed = true;
                            return;
                        }

                        GroundArea.GroundArea hitArea = GroundAreaManager.Instance.HitTest(_mouseDownPos);
                        // A press inside the selected area's body only arms a pending drag and
                        // does not return. This lets a release without movement still become a
                        // click below.
                        if (hitArea == selectedArea && RaycastGround(_mouseDownPos, out Vector3 worldPos))
                        {
                            _areaDrag = AreaDragState.Maybe;
                            _areaDragStart = new Vector2(worldPos.x, worldPos.z);
                            _areaDragOriginalVerts = new List<Vector2>(selectedArea.Vertices);
                            Manager.InputConsumed = true;
                        }
                    }
                }
            }

            if (Input.GetMouseButtonUp(0) && _isMouseDown)
            {
                _isMouseDown = false;

                // Example: a press at (100,100) and a release at (103,104) are 5 apart, which is
                // not below 5, so this is not a click.
                if (Vector2.Distance(Input.mousePosition, _mouseDownPos) < ClickThreshold)
                {
                    Manager.InputConsumed = true;

                    SceneObject hitObj = RaycastSceneObject();

                    // Selecting a ground area first clears any object selection through a command.
                    // An object hit takes precedence over a ground area.
                    if (hitObj == null && GroundAreaManager.Exists)
                    {
                        GroundArea.GroundArea area = GroundAreaManager.Instance.HitTest(Input.mousePosition);
                        if (area != null)
                        {
                            ClearSceneObjectSelection();
                            GroundAreaManager.Instance.Select(area);
                            return;
                        }
                    }

                    // Any click that does not select a ground area deselects it.
                    if (GroundAreaManager.Exists)
                    {
                        GroundAreaManager.Instance.Select(null);
                    }

                    float time = Time.unscaledTime;

                    // A double click needs the same non-null object within DoubleClickTime.
                    // Clearing _lastClickedObject means a third quick click starts a new pair
                    // instead of framing again.
                    if (hitObj != null && hitObj == _lastClickedObject && (time - _lastClickTime) < DoubleClickTime)
                    {
                        _lastClickedObject = null;
                        PerformSelection(hitObj);
                        FocusObject(hitObj);
                        return;
                    }

                    // Clicking empty space also records a null target, which breaks any pending
                    // double click.
                    _lastClickTime = time;
                    _lastClickedObject = hitObj;
                    PerformSelection(hitObj);
                }
            }
        }

        /// <summary>
        /// Clears the object selection through a SelectionCommand rather than directly. It skips
        /// execution when nothing is selected or the command would change nothing.
        /// </summary>
        static void ClearSceneObjectSelection()
        {
            HashSet<SceneObject> prev = SelectionManager.Instance.GetSelectionSnapshot();
            if (prev.Count == 0)
            {
                return;
            }

            SelectionCommand cmd = new SelectionCommand(prev, new HashSet<SceneObject>());
            if (!cmd.IsNoOp())
            {
                CommandManager.Instance.Execute(cmd);
            }
        }

        /// <summary>
        /// Each frame the handle follows the ground point, snapped when the modifier is held. On
        /// release the final handle is read, the start value is put back, and MoveTangentCommand is
        /// executed with start and final, so the command itself applies the move.
        /// </summary>
        void UpdateTangentDrag()
        {
            Manager.InputConsumed = true;
            GroundArea.GroundArea area = GroundAreaManager.Exists ? GroundAreaManager.Instance.SelectedArea : null;
            // The drag is abandoned if the selection is gone or the area is no longer Bezier.
            if (area == null || !area.IsBezier)
            {
                _tangentDragAnchor = -1;
                return;
            }

            // When the ground ray misses, the handle keeps its last position for this frame.
            if (RaycastGround(Input.mousePosition, out Vector3 worldPos))
            {
                Vector2 newHandle = SnapIfNeeded(new Vector2(worldPos.x, worldPos.z));

                area.SetBezierHandle(_tangentDragAnchor, _tangentDragIsOut, newHandle);
            }

            if (Input.GetMouseButtonUp(0))
            {
                Vector2 newHandle = _tangentDragIsOut ? area.BezierAnchorsList[_tangentDragAnchor].OutHandle : area.BezierAnchorsList[_tangentDragAnchor].InHandle;
                area.SetDraggingTangent(-1, false);

                // A movement of 0.001 or less executes no command.
                if (Vector2.Distance(_tangentDragStart, newHandle) > 0.001f)
                {
                    area.SetBezierHandle(_tangentDragAnchor, _tangentDragIsOut, _tangentDragStart);
                    CommandManager.Instance.Execute(new MoveTangentCommand(area, _tangentDragAnchor, _tangentDragIsOut, _tangentDragStart, newHandle));
                }

                _tangentDragAnchor = -1;
                _isMouseDown = false;
            }
        }

        /// <summary>
        /// Same pattern as the tangent drag, but for a single vertex. The live position is snapped;
        /// on release the vertex is reset to its start and MoveVertexCommand is executed.
        /// </summary>
        void UpdateVertexDrag()
        {
            Manager.InputConsumed = true;
            GroundArea.GroundArea area = GroundAreaManager.Exists ? GroundAreaManager.Instance.SelectedArea : null;
            if (area == null)
            {
                _vertexDragIndex = -1;
                return;
            }

            if (RaycastGround(Input.mousePosition, out Vector3 worldPos))
            {
                Vector2 xz = new Vector2(worldPos.x, worldPos.z);
                Vector2 newPos = SnapIfNeeded(xz);
                area.SetVertex(_vertexDragIndex, newPos);
            }

            if (Input.GetMouseButtonUp(0))
            {
                Vector2 newPos = area.Vertices[_vertexDragIndex];
                area.SetDraggingVertex(-1);

                if (Vector2.Distance(_vertexDragStart, newPos) > 0.001f)
                {
                    area.SetVertex(_vertexDragIndex, _vertexDragStart);
                    CommandManager.Instance.Execute(new MoveVertexCommand(area, _vertexDragIndex, _vertexDragStart, newPos));
                }

                _vertexDragIndex = -1;
                _isMouseDown = false;
            }
        }

        /// <summary>
        /// Records both endpoints and the edge's unit normal. Example: A=(0,0), B=(2,0) gives
        /// direction (1,0) and normal (0,1), so the edge can only slide along world z. An edge
        /// shorter than 0.0001 uses (1,0) to avoid dividing by zero. Only the x and z of
        /// mouseWorldXZ are used.
        /// </summary>
        void BeginEdgeDrag(GroundArea.GroundArea area, int edgeIndex, Vector3 mouseWorldXZ)
        {
            (int a, int b) = area.GetEdgeVertexIndices(edgeIndex);
            // The drag does not start if the edge does not resolve to two vertices.
            if (a < 0 || b < 0)
            {
                return;
            }

            _edgeDragIndex = edgeIndex;
            _edgeDragStartA = area.Vertices[a];
            _edgeDragStartB = area.Vertices[b];
            _edgeDragMouseStart = new Vector2(mouseWorldXZ.x, mouseWorldXZ.z);

            Vector2 edgeDir = _edgeDragStartB - _edgeDragStartA;
            float edgeLen = edgeDir.magnitude;
            if (edgeLen < 0.0001f)
            {
                _edgeDragNormal = new Vector2(1f, 0f);
            }
            else
            {
                edgeDir /= edgeLen;
                _edgeDragNormal = new Vector2(-edgeDir.y, edgeDir.x);
            }

            area.SetDraggingEdge(edgeIndex);
        }

        /// <summary>
        /// Moves both endpoints by the part of the mouse movement that lies along the normal.
        /// Example: delta (3,4) with normal (0,1) gives projection 4 and offset (0,4). Snapping is
        /// then applied to the midpoint, and the same correction moves both ends, which keeps the
        /// edge's length and direction.
        /// </summary>
        void UpdateEdgeDrag()
        {
            Manager.InputConsumed = true;
            GroundArea.GroundArea area = GroundAreaManager.Exists ? GroundAreaManager.Instance.SelectedArea : null;
            if (area == null)
            {
                _edgeDragIndex = -1;
                return;
            }

            (int i1, int i2) = area.GetEdgeVertexIndices(_edgeDragIndex);
            // If the edge stops resolving mid-drag, the drag ends without a command.
            if (i1 < 0 || i2 < 0)
            {
                area.SetDraggingEdge(-1);
                _edgeDragIndex = -1;
                return;
            }

            if (RaycastGround(Input.mousePosition, out Vector3 worldXZ))
            {
                Vector2 xz = new Vector2(worldXZ.x, worldXZ.z);
                Vector2 delta = xz - _edgeDragMouseStart;
                float projection = Vector2.Dot(delta, _edgeDragNormal);
                Vector2 offset = _edgeDragNormal * projection;
                Vector2 newA = _edgeDragStartA + offset;
                Vector2 newB = _edgeDragStartB + offset;

                Vector2 mid = (newA + newB) * 0.5f;
                Vector2 snappedMid = SnapIfNeeded(mid);
                Vector2 snapDelta = snappedMid - mid;
                newA += snapDelta;
                newB += snapDelta;

                area.SetVertex(i1, newA);
                area.SetVertex(i2, newB);
            }

            if (Input.GetMouseButtonUp(0))
            {
                Vector2 newA = area.Vertices[i1];
                Vector2 newB = area.Vertices[i2];

                area.SetDraggingEdge(-1);
                // The command is executed if either endpoint moved more than 0.001.
                bool changed = Vector2.Distance(_edgeDragStartA, newA) > 0.001f || Vector2.Distance(_edgeDragStartB, newB) > 0.001f;

                if (changed)
                {
                    area.SetVertex(i1, _edgeDragStartA);
                    area.SetVertex(i2, _edgeDragStartB);
                    CommandManager.Instance.Execute(new MoveVerticesCommand(area, new[] { i1, i2 }, new[] { _edgeDragStartA, _edgeDragStartB }, new[] { newA, newB }));
                }

                _edgeDragIndex = -1;
                _isMouseDown = false;
            }
        }

        /// <summary>
        /// Snaps a ground-plane point to the grid only while the primary modifier is held and a
        /// grid exists. The point is lifted to y=0 for SnapToGrid, and its x and z are read back.
        /// </summary>
        Vector2 SnapIfNeeded(Vector2 xzPoint)
        {
            if (Utilities.InputUtil.IsPrimaryModifierHeld() && Grid != null)
            {
                Vector3 snapped = Grid.SnapToGrid(new Vector3(xzPoint.x, 0f, xzPoint.y), false);
                return new Vector2(snapped.x, snapped.z);
            }
            return xzPoint;
        }

        /// <summary>
        /// Promotes a pending drag once the screen distance from the press exceeds ClickThreshold.
        /// It then sets every vertex to its original position plus the ground-point delta from the
        /// press. No snapping is applied here.
        /// </summary>
        void UpdateAreaDrag()
        {
            if (_areaDrag == AreaDragState.None)
            {
                return;
            }

            GroundArea.GroundArea area = GroundAreaManager.Exists ? GroundAreaManager.Instance.SelectedArea : null;
            if (area == null)
            {
                _areaDrag = AreaDragState.None;
                return;
            }

            if (_areaDrag == AreaDragState.Maybe && Vector2.Distance(Input.mousePosition, _mouseDownPos) > ClickThreshold)
            {
                _areaDrag = AreaDragState.Active;
            }

            if (_areaDrag == AreaDragState.Active)
            {
                Manager.InputConsumed = true;

                if (RaycastGround(Input.mousePosition, out Vector3 worldPos) && _areaDragOriginalVerts != null)
                {
                    Vector2 xz = new Vector2(worldPos.x, worldPos.z);
                    Vector2 delta = xz - _areaDragStart;
                    for (int i = 0; i < _areaDragOriginalVerts.Count; i++)
                    {
                        area.SetVertex(i, _areaDragOriginalVerts[i] + delta);
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (_areaDrag == AreaDragState.Active && _areaDragOriginalVerts != null && area.VertexCount > 0)
                {
                    // Every vertex moved by the same delta, so comparing vertex 0 with its
                    // original gives the whole move. The VertexCount guard keeps index 0 valid.
                    Vector2 delta = area.Vertices[0] - _areaDragOriginalVerts[0];
                    // A squared threshold of 0.0001 means a move shorter than 0.01 executes no
                    // command.
                    if (delta.sqrMagnitude > 0.0001f)
                    {
                        for (int i = 0; i < _areaDragOriginalVerts.Count; i++)
                        {
                            area.SetVertex(i, _areaDragOriginalVerts[i]);
                        }
                        CommandManager.Instance.Execute(new MoveAreaCommand(area, delta));
                    }
                }

                // Only an Active drag clears _isMouseDown. A pending drag keeps it, so UpdateClick
                // still treats that release as a click.
                if (_areaDrag == AreaDragState.Active)
                {
                    _isMouseDown = false;
                }
                _areaDrag = AreaDragState.None;
                _areaDragOriginalVerts = null;
            }
        }

        /// <summary>
        /// Intersects the mouse ray with the ground plane y=0 using t = -origin.y / direction.y.
        /// Example: origin y=10 and direction y=-0.5 give t=20. It returns false with a zero point
        /// when there is no main camera, when the ray is almost parallel to the plane, or when the
        /// plane is behind the camera.
        /// </summary>
        static bool RaycastGround(Vector2 screenPos, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Camera cam = Camera.main;
            if (cam == null)
            {
                return false;
            }
            Ray ray = cam.ScreenPointToRay(screenPos);
            if (Mathf.Abs(ray.direction.y) < 1e-6f)
            {
                return false;
            }
            float t = -ray.origin.y / ray.direction.y;
            if (t < 0f)
            {
                return false;
            }
            worldPoint = ray.origin + ray.direction * t;
            return true;
        }

        /// <summary>
        /// With Shift or the primary modifier held, clicking an object toggles it in the current
        /// selection and clicking empty space changes nothing. Without a modifier, the selection
        /// becomes just the hit object, or empty. A command is executed only when the selection
        /// would change.
        /// </summary>
        void PerformSelection(SceneObject hitObj)
        {
            HashSet<SceneObject> prev = SelectionManager.Instance.GetSelectionSnapshot();
            HashSet<SceneObject> next = new HashSet<SceneObject>();

            bool isMultiSelect = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Utilities.InputUtil.IsPrimaryModifierHeld();

            if (hitObj != null)
            {
                if (isMultiSelect)
                {
                    next = new HashSet<SceneObject>(prev);
                    if (next.Contains(hitObj))
                    {
                        next.Remove(hitObj);
                    }
                    else
                    {
                        next.Add(hitObj);
                    }
                }
                else
                {
                    next.Add(hitObj);
                }
            }
            else if (isMultiSelect)
            {
                return;
            }

            SelectionCommand cmd = new SelectionCommand(prev, next);
            if (!cmd.IsNoOp())
            {
                CommandManager.Instance.Execute(cmd);
            }
        }

        /// <summary>
        /// Looks up the camera controller on every call and frames the object's bounds; it does
        /// nothing if no controller exists.
        /// </summary>
        static void FocusObject(SceneObject obj)
        {
            CADCameraController cam = Object.FindFirstObjectByType<CADCameraController>();
            if (cam != null)
            {
                cam.FrameBounds(obj.Bounds);
            }
        }

        /// <summary>
        /// Returns the nearest pickable SceneObject whose hit point passes the safezone check.
        /// RaycastAll does not return hits in a guaranteed order, so they are sorted by distance
        /// first. Colliders in front that fail the checks are skipped rather than blocking the hits
        /// behind them.
        /// </summary>
        SceneObject RaycastSceneObject()
        {
            Ray ray = MouseRay();
            // MouseRay returns a default ray with zero direction when there is no main camera.
            if (ray.direction == Vector3.zero)
            {
                return null;
            }

            RaycastHit[] hits = Physics.RaycastAll(ray);
            if (hits.Length == 0)
            {
                return null;
            }

            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            SafezoneManager safezoneMgr = SafezoneManager.Instance;

            foreach (RaycastHit hit in hits)
            {
                SceneObject candidate = hit.collider.GetComponentInParent<SceneObject>();
                if (candidate == null || !candidate.IsPickable)
                {
                    continue;
                }
                if (!safezoneMgr.ContainsWorldPoint(candidate, hit.point))
                {
                    continue;
                }
                return candidate;
            }

            return null;
        }
    }
}
