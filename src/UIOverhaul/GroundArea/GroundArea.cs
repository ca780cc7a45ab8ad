using System;
using System.Collections.Generic;
using UIOverhaul.Layers;
using UnityEngine;
using UnityEngine.Rendering;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// A single closed (or open) spline area on the ground. Holds the anchor vertices,
    /// a sampled perimeter, a colored fill mesh, a border LineRenderer, an optional
    /// border strip mesh, and a mesh collider for click detection.
    ///
    /// Areas live in the world XZ plane: a Vector2 vertex (x, y) maps to world (x, GroundY, y).
    /// </summary>
    public class GroundArea : MonoBehaviour
    {
        // Stores the authored ground material choice so rebuilds can
        // restore the same fill / border appearance after visibility or serialization changes.
        private GroundMaterialType _materialType;
        // Custom material-library override. Stores the CustomMaterialEntry id;
        // when set (and _materialType == GroundMaterialType.Custom), the fill uses the
        // library entry's built material instead of the generic fill.
        private string _customMaterialId;
        private bool _isOpen;
        private List<Vector2> _vertices = new();
        // User-editable name shown in the sidebar. Serialized via GroundAreaManager's save JSON.
        private string _areaName = "Area";
        private List<Vector2> _sampledPoints = new();
        private bool _samplesDirty = true;

        // Runtime-only tangent hover/drag state for the Bezier tangent
        // line handles. Not serialized.
        private int _hoveredTangentAnchor = -1;
        private int _draggingTangentAnchor = -1;

        // When false, the entire visual group (fill + border) is hidden.
        // Used by the group eye toggle in the sidebar so the user can isolate
        // a subset of areas without deleting them.
        private bool _isVisible = true;

        /// <summary>
        /// When true, the continuous border strip mesh is shown around the area.
        /// </summary>
        public bool HasBorder
        {
            get => _hasBorder;
            set
            {
                if (_hasBorder == value) return;
                _hasBorder = value;
                RebuildBorderStripMesh();
            }
        }

        public IReadOnlyList<Vector2> Vertices => _vertices;
        public int VertexCount => _vertices.Count;
        public GroundMaterialType MaterialType => _materialType;
        public string CustomMaterialId => _customMaterialId;
        public string AreaName
        {
            get => _areaName;
            set
            {
                if (_areaName == value) return;
                _areaName = value;
                GroundAreaManager.Instance?.NotifyAreaMetadataChanged();
            }
        }
        public bool IsVisible => _isVisible;
        public bool IsSelected => _isSelected;
        public bool IsHovered => _isHovered;

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                _samplesDirty = true;
            }
        }

        public string DwgShapeId { get; set; }

        /// <summary>When false, the area exposes no per-edge midpoint handles.</summary>
        public bool SupportsEdgeHandles { get; set; }

        // Runtime-only state
        private int _hoveredVertexIndex = -1;
        private int _draggingVertexIndex = -1;
        private int _hoveredEdgeIndex = -1;
        private int _draggingEdgeIndex = -1;

        // Bezier anchors. Parallel to _vertices: anchor i has the cubic
        // control handles of segment i → i+1 (out = bend toward next anchor, in = bend at
        // next anchor). Null when this is a plain polyline area; non-null only after a
        // path that calls SetBezierAnchors converts it.
        private List<BezierAnchor> _bezierAnchors;
        private const int BezierSamplesPerSegment = 16;
        private bool _hoveredTangentIsOut;
        private bool _draggingTangentIsOut;

        // Renderers, meshes and materials
        private MeshFilter _fillMeshFilter;
        private MeshRenderer _fillRenderer;
        private MeshCollider _meshCollider;
        private LineRenderer _borderRenderer;
        private Material _fillMaterial;
        private MeshFilter _borderStripMeshFilter;
        private MeshRenderer _borderStripRenderer;
        private Material _borderStripMaterial;
        private const float BorderStripWidth = 0.25f;

        private static Mesh _handleMesh;
        private static Material _handleMaterial;
        private static Mesh _tangentLineMesh;
        private MaterialPropertyBlock _handleMPB;

        public struct BezierAnchor
        {
            public Vector2 InHandle;   // absolute world position of the incoming handle
            public Vector2 OutHandle;  // absolute world position of the outgoing handle
        }

        /// <summary>True when this area carries per-vertex Bezier handles.
        /// The polyline vertices still drive vertex hit-testing.</summary>
        public bool IsBezier => _bezierAnchors != null && _bezierAnchors.Count == _vertices.Count;

        /// <summary>Read-only view over the anchors list (or null). Used by
        /// the drag controller to capture original state before a gesture, and by serialization
        /// to preserve Bezier handles across save/load.</summary>
        public IReadOnlyList<BezierAnchor> BezierAnchorsList => _bezierAnchors;

        /// <summary>Installs a full set of Bezier anchors (one per vertex),
        /// or null to revert to the plain polyline representation. Caller is responsible for
        /// snapshotting the original state for undo before calling this.</summary>
        public void SetBezierAnchors(List<BezierAnchor> anchors)
        {
            if (anchors == null || anchors.Count != _vertices.Count)
            {
                _bezierAnchors = null;
            }
            else
            {
                _bezierAnchors = new List<BezierAnchor>(anchors);
            }
            _samplesDirty = true;
            RebuildVisuals();
            GroundAreaManager.Instance?.NotifyAreaModified();
        }

        /// <summary>Sets one of anchor.InHandle/OutHandle. No-op if not a Bezier area.</summary>
        public void SetBezierHandle(int anchorIndex, bool isOut, Vector2 worldPos)
        {
            if (!IsBezier) return;
            if (anchorIndex < 0 || anchorIndex >= _bezierAnchors.Count) return;

            var a = _bezierAnchors[anchorIndex];
            if (isOut)
            {
                a.OutHandle = worldPos;
            }
            else
            {
                a.InHandle = worldPos;
            }
            _bezierAnchors[anchorIndex] = a;
            _samplesDirty = true;
            RebuildVisuals();
            GroundAreaManager.Instance?.NotifyAreaModified();
        }

        public void SetHoveredTangent(int anchorIndex, bool isOut)
        {
            _hoveredTangentAnchor = anchorIndex;
            _hoveredTangentIsOut = isOut;
        }

        public void SetDraggingTangent(int anchorIndex, bool isOut)
        {
            _draggingTangentAnchor = anchorIndex;
            _draggingTangentIsOut = isOut;
        }

        public int HoveredVertexIndex => _hoveredVertexIndex;
        public int HoveredEdgeIndex => _hoveredEdgeIndex;

        // Per-instance placement buffer for the border's placed prefab geometry.
        // Lives as its own component on the GroundArea root GameObject; null until EnsureComponents runs.
        private PrefabBorderPlacer _borderPlacer;
        public PrefabBorderPlacer BorderPlacer => _borderPlacer;

        // Stacking/rendering state. Layer Manager sets this via SetGroundY so a group
        // can render above another group.
        private float _groundY = DefaultGroundY;
        public float GroundY => _groundY;

        /// <summary>Used by LayerRenderer to move groups up/down by one increment.</summary>
        public void SetGroundY(float y)
        {
            if (Mathf.Approximately(_groundY, y)) return;
            _groundY = y;
            RebuildVisuals();
        }

        public IReadOnlyList<Vector2> SampledPoints
        {
            get { EnsureSamples(); return _sampledPoints; }
        }

        private bool _isSelected;
        private bool _isHovered;
        private bool _hasBorder; // Core border toggle state

        private const float DefaultGroundY = 0.005f;
        private float HandleY => _groundY + HandleYOffset; // Tracks the area's stacking slot so handles ride along when a group is elevated.

        // Vertex/edge handles for selected areas are placed slightly above _groundY
        // so they never sit inside the border/fill.
        private const float HandleYOffset = 0.015f;

        private const float HandleWorldRadius = 0.25f; // disc dot radius in world units

        private const float BorderWidth = 0.07f;
        private const float SelectedBorderWidth = 0.1f;

        // ══════════════════════════════════════════════════════════════
        //  Initialization
        // ══════════════════════════════════════════════════════════════

        public void Init(List<Vector2> vertices, GroundMaterialType material, string areaName, bool isOpen = false, string customMaterialId = null)
        {
            _vertices = new List<Vector2>(vertices);
            _materialType = material;
            _customMaterialId = customMaterialId;
            _areaName = areaName;
            _isOpen = isOpen;
            _handleMPB ??= new MaterialPropertyBlock();

            EnsureComponents();
            _samplesDirty = true;
            RebuildVisuals();
            // Fresh user-drawn area — mark manager dirty so Layer Manager picks it up on next refresh.
            GroundAreaManager.Instance?.NotifyAreaModified();
        }

        /// <summary>Called by GroundAreaManager when layer visibility changes.</summary>
        public void SetVisible(bool visible)
        {
            if (_isVisible == visible) return;
            _isVisible = visible;
            ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            EnsureSamples();
            bool fillVisible = _isVisible && !_isOpen && _sampledPoints.Count >= 3;

            if (_fillRenderer != null)
                _fillRenderer.enabled = fillVisible;

            if (_meshCollider != null)
                _meshCollider.enabled = fillVisible;

            // The LineRenderer border only shows as the selection / hover highlight.
            if (_borderRenderer != null)
                _borderRenderer.enabled = _isVisible && (_isSelected || _isHovered);

            // Core border toggle logic
            if (_borderStripRenderer != null)
                _borderStripRenderer.enabled = _isVisible && _hasBorder;

            if (_borderPlacer != null)
                _borderPlacer.SetInstancesVisible(_isVisible);
        }

        /// <summary>Set or clear the selected visual highlight.
        /// This function only flips the visual state and refreshes renderer visibility.</summary>
        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            UpdateBorderAppearance();
            ApplyVisibility();
        }

        /// <summary>Set or clear the hovered visual highlight.
        /// This function only flips the visual state and refreshes renderer visibility.</summary>
        public void SetHovered(bool hovered)
        {
            _isHovered = hovered;
            UpdateBorderAppearance();
            ApplyVisibility();
        }

        public void SetHoveredVertex(int index) => _hoveredVertexIndex = index;
        public void SetDraggingVertex(int index) => _draggingVertexIndex = index;
        public void SetHoveredEdge(int index) => _hoveredEdgeIndex = index;
        public void SetDraggingEdge(int index) => _draggingEdgeIndex = index;

        /// <summary>Number of edges. For a closed polygon = vertexCount, for an open polyline = vertexCount - 1.</summary>
        public int EdgeCount
        {
            get
            {
                // Areas opt in to per-edge handles via SupportsEdgeHandles.
                if (!SupportsEdgeHandles) return 0;
                if (IsBezier) return 0; // Curved areas don't expose edge-midpoint insert handles
                if (_vertices.Count < 2) return 0;
                return _isOpen ? _vertices.Count - 1 : _vertices.Count;
            }
        }

        /// <summary>Returns the pair of vertex indices that form edge {index}.</summary>
        public (int a, int b) GetEdgeVertexIndices(int edgeIndex)
        {
            if (edgeIndex < 0 || edgeIndex >= EdgeCount) return (-1, -1);
            int a = edgeIndex;
            int b = _isOpen ? edgeIndex + 1 : (edgeIndex + 1) % _vertices.Count;
            return (a, b);
        }

        /// <summary>Move a single vertex to a new position and rebuild the visuals.</summary>
        public void SetVertex(int index, Vector2 position)
        {
            if (index < 0 || index >= _vertices.Count) return;

            if (IsBezier && index < _bezierAnchors.Count)
            {
                // Translate both authored handles by the same delta as the anchor so
                // dragging a vertex drags its bend tangents along with it.
                Vector2 delta = position - _vertices[index];
                var a = _bezierAnchors[index];
                a.InHandle += delta;
                a.OutHandle += delta;
                _bezierAnchors[index] = a;
            }

            _vertices[index] = position;
            _samplesDirty = true;
            RebuildVisuals();
            GroundAreaManager.Instance?.NotifyAreaModified();
        }

        /// <summary>Translate all vertices by a delta (for body drag).</summary>
        public void TranslateAll(Vector2 delta)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                _vertices[i] += delta;
            }
            // Bezier handles travel with their anchors, as in SetVertex.
            for (int i = 0; _bezierAnchors != null && i < _bezierAnchors.Count; i++)
            {
                var a = _bezierAnchors[i];
                a.InHandle += delta;
                a.OutHandle += delta;
                _bezierAnchors[i] = a;
            }
            _samplesDirty = true;
            RebuildVisuals();
            GroundAreaManager.Instance?.NotifyAreaModified();
        }

        /// <summary>Change the material type and rebuild visuals.</summary>
        public void SetMaterial(GroundMaterialType type, string customMaterialId = null)
        {
            if (_materialType == type && _customMaterialId == customMaterialId) return;
            _materialType = type;
            _customMaterialId = customMaterialId;
            UpdateFillMaterial();
            UpdateBorderAppearance();
            var manager = GroundAreaManager.Instance;
            manager?.NotifyAreaModified();
            // Material is real data (controls rendered fill + border color),
            // so it must mark the manager dirty for map-save.
            manager?.NotifyAreaMetadataChanged();
        }

        // ══════════════════════════════════════════════════════════════
        //  Queries
        // ══════════════════════════════════════════════════════════════

        public float CalculateArea()
        {
            if (_isOpen) return 0f;
            EnsureSamples();
            return PolygonTriangulator.Area(_sampledPoints);
        }

        /// <summary>Returns the length of segment (index → index+1) in world meters.</summary>
        public float GetSegmentLength(int index)
        {
            EnsureSamples();
            int nextIndex = (index + 1) % _vertices.Count;
            return Vector2.Distance(_vertices[index], _vertices[nextIndex]);
        }

        /// <summary>Midpoint of segment in world space.</summary>
        public Vector3 GetSegmentMidpoint(int index)
        {
            int nextIndex = (_isOpen && index == _vertices.Count - 1) ? index : (index + 1) % _vertices.Count;
            Vector2 mid = (_vertices[index] + _vertices[nextIndex]) / 2f;
            return new Vector3(mid.x, HandleY, mid.y);
        }

        /// <summary>Centroid in world space.</summary>
        public Vector3 GetCentroid()
        {
            if (_vertices.Count == 0) return Vector3.zero;
            Vector2 sum = Vector2.zero;
            foreach (var v in _vertices) sum += v;
            var c = sum / _vertices.Count;
            return new Vector3(c.x, HandleY, c.y);
        }

        /// <summary>Total length in world meters (sum of segments, includes closing edge if closed).</summary>
        public float GetTotalLength()
        {
            EnsureSamples();
            return SplineSampler.ArcLength(_sampledPoints, !_isOpen);
        }

        // ══════════════════════════════════════════════════════════════
        //  Hit testing (returns vertex index if within screenRadius)
        // ══════════════════════════════════════════════════════════════

        public int HitTestVertex(Vector2 screenPos, float screenRadius = 12f)
        {
            if (!_isVisible) return -1; // hidden layer — no interaction
            var cam = Camera.main;
            if (cam == null) return -1;

            float bestDist = screenRadius;
            int best = -1;
            for (int i = 0; i < _vertices.Count; i++)
            {
                Vector3 worldPos = new Vector3(_vertices[i].x, HandleY, _vertices[i].y);
                Vector3 sp = cam.WorldToScreenPoint(worldPos);
                if (sp.z < 0) continue;
                float d = Vector2.Distance(screenPos, new Vector2(sp.x, sp.y));
                if (d < bestDist) { bestDist = d; best = i; }
            }
            return best;
        }

        /// <summary>Hit test the midpoint handles of edges. Returns edge index within screenRadius, or -1.
        /// Uses a slightly smaller on-screen threshold than vertices so vertex grabs win if they coincide.</summary>
        public int HitTestEdge(Vector2 screenPos, float screenRadius = 10f)
        {
            if (!_isVisible) return -1; // hidden layer — no interaction
            // Bezier areas don't expose edge-handle insert points — see EdgeCount.
            if (IsBezier) return -1;
            int count = EdgeCount;
            if (count == 0) return -1;

            var cam = Camera.main;
            if (cam == null) return -1;

            float bestDist = screenRadius;
            int best = -1;
            for (int e = 0; e < count; e++)
            {
                var (a, b) = GetEdgeVertexIndices(e);
                Vector2 mid = (_vertices[a] + _vertices[b]) * 0.5f;
                Vector3 worldPos = new Vector3(mid.x, HandleY, mid.y);
                Vector3 sp = cam.WorldToScreenPoint(worldPos);
                if (sp.z < 0) continue;
                float d = Vector2.Distance(screenPos, new Vector2(sp.x, sp.y));
                if (d < bestDist) { bestDist = d; best = e; }
            }
            return best;
        }

        /// <summary>Hit-tests the small "tangent" dot at the end of a
        /// Bezier handle line. Returns (anchorIndex, isOut) for the nearest handle within
        /// screenRadius, so the user can grab and reposition handles to bend curves.</summary>
        public (int anchor, bool isOut) HitTestBezierHandle(Vector2 screenPos, float screenRadius = 10f)
        {
            if (!IsBezier || !_isVisible) return (-1, false);
            var cam = Camera.main;
            if (cam == null) return (-1, false);

            float best = screenRadius;
            int bestAnchor = -1;
            bool bestIsOut = false;
            for (int i = 0; i < _bezierAnchors.Count; i++)
            {
                var a = _bezierAnchors[i];
                var inSp = new Vector3(a.InHandle.x, HandleY, a.InHandle.y);
                Vector3 inScreen = cam.WorldToScreenPoint(inSp);
                if (inScreen.z >= 0)
                {
                    float d = Vector2.Distance(screenPos, new Vector2(inScreen.x, inScreen.y));
                    if (d < best) { best = d; bestAnchor = i; bestIsOut = false; }
                }
                var outSp = new Vector3(a.OutHandle.x, HandleY, a.OutHandle.y);
                Vector3 outScreen = cam.WorldToScreenPoint(outSp);
                if (outScreen.z >= 0)
                {
                    float d = Vector2.Distance(screenPos, new Vector2(outScreen.x, outScreen.y));
                    if (d < best) { best = d; bestAnchor = i; bestIsOut = true; }
                }
            }
            return (bestAnchor, bestIsOut);
        }

        /// <summary>Hit test the polygon fill with XZ ray-cast. Used when fill is visible.</summary>
        public bool HitTestFill(Vector2 screenPos)
        {
            if (!_isVisible) return false; // hidden layer — no interaction
            if (_isOpen) return false;
            EnsureSamples();
            if (_sampledPoints.Count < 3) return false;

            var cam = Camera.main;
            if (cam == null) return false;

            Ray ray = cam.ScreenPointToRay(screenPos);
            // Intersect the horizontal plane at y = 0.
            if (Mathf.Abs(ray.direction.y) < 1e-6f) return false;
            float t = -ray.origin.y / ray.direction.y;
            if (t < 0) return false;

            Vector3 worldHit = ray.origin + ray.direction * t;
            return PointInPolygon(new Vector2(worldHit.x, worldHit.z), _sampledPoints);
        }

        private static bool PointInPolygon(Vector2 point, IReadOnlyList<Vector2> polygon)
        {
            bool inside = false;
            int count = polygon.Count;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                if ((polygon[i].y > point.y) != (polygon[j].y > point.y) &&
                    point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) /
                              (polygon[j].y - polygon[i].y) + polygon[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public bool HitTestBorder(Vector2 screenPos, float screenRadius = 8f)
        {
            if (!_isVisible) return false;
            var cam = Camera.main;
            if (cam == null) return false;

            // Hit-test against the rendered perimeter: the sampled curve, not the raw
            // vertices, so empty stroke between vertices bends with the visible border.
            EnsureSamples();
            int curveCount = _isOpen ? _sampledPoints.Count - 1 : _sampledPoints.Count;
            for (int i = 0; i < curveCount; i++)
            {
                int nextIndex = (i + 1) % _sampledPoints.Count;
                Vector3 w1 = new Vector3(_sampledPoints[i].x, _groundY, _sampledPoints[i].y);
                Vector3 w2 = new Vector3(_sampledPoints[nextIndex].x, _groundY, _sampledPoints[nextIndex].y);
                Vector3 s1 = cam.WorldToScreenPoint(w1);
                Vector3 s2 = cam.WorldToScreenPoint(w2);
                if (s1.z < 0 && s2.z < 0) continue;

                if (DistancePointToSegment(screenPos, new Vector2(s1.x, s1.y), new Vector2(s2.x, s2.y)) < screenRadius)
                    return true;
            }
            return false;
        }

        // ══════════════════════════════════════════════════════════════
        //  Selection handles
        // ══════════════════════════════════════════════════════════════

        private void LateUpdate()
        {
            // Don't draw handles for hidden areas (layer visibility toggle).
            if (_isSelected && _isVisible) DrawHandles();
        }

        private void OnDisable()
        {
            // Keep the layer's group list in sync when this area is removed.
            if (GroundAreaManager.Exists)
            {
                // Suppress during Layer Manager recalc — internal
                // hierarchy manipulation isn't a user-driven delete.
                if (LayerManager.Exists && LayerManager.Instance.IsRecalculating) return;
                GroundAreaManager.Instance.NotifyAreaDisabled(this);
            }
        }

        private void OnEnable()
        {
            // Symmetric recalc guard for re-enable, so a Layer Manager recalc doesn't
            // add the same area to a group twice.
            if (GroundAreaManager.Exists)
            {
                if (LayerManager.Exists && LayerManager.Instance.IsRecalculating) return;
                GroundAreaManager.Instance.NotifyAreaEnabled(this);
            }
        }

        private void OnDestroy()
        {
            if (_fillMaterial != null) Destroy(_fillMaterial);
            if (_borderStripMaterial != null) Destroy(_borderStripMaterial);
            if (_borderRenderer != null && _borderRenderer.sharedMaterial != null) Destroy(_borderRenderer.sharedMaterial);
            if (_fillMeshFilter != null && _fillMeshFilter.sharedMesh != null) Destroy(_fillMeshFilter.sharedMesh);
            if (_borderStripMeshFilter != null && _borderStripMeshFilter.sharedMesh != null) Destroy(_borderStripMeshFilter.sharedMesh);
        }

        // ══════════════════════════════════════════════════════════════
        //  Internal — visuals
        // ══════════════════════════════════════════════════════════════

        public void RebuildVisuals()
        {
            EnsureSamples();
            RebuildFillMesh();
            RebuildBorder();
            UpdateFillMaterial();
            UpdateBorderAppearance();
            UpdatePrefabBorder();
            RebuildBorderStripMesh(); // Rebuild core border mesh
        }

        private void EnsureSamples()
        {
            if (!_samplesDirty) return;
            _samplesDirty = false;

            // Bezier areas chain local cubic Béziers between each pair of
            // adjacent anchors, using the authored in/out handles. Falls back to the
            // spline sampler only when the area has no Bezier anchors.
            if (IsBezier)
            {
                _sampledPoints = SampleBezierFromAnchors();
                return;
            }

            _sampledPoints = SplineSampler.Sample(_vertices, !_isOpen, 1);
        }

        /// <summary>Walks each anchor-to-anchor segment as a cubic Bézier:
        /// P(t) = (1-t)³·A + 3(1-t)²·t·OutHandle + 3(1-t)·t²·InHandle + t³·B
        /// Each segment contributes BezierSamplesPerSegment samples; open areas add the final endpoint.
        /// Closed areas wrap back from the last anchor to the first.</summary>
        private List<Vector2> SampleBezierFromAnchors()
        {
            int n = _vertices.Count;
            if (n < 2) return new List<Vector2>(_vertices);

            int segmentCount = _isOpen ? n - 1 : n;
            var pts = new List<Vector2>(segmentCount * BezierSamplesPerSegment + 1);

            for (int i = 0; i < segmentCount; i++)
            {
                Vector2 a = _vertices[i];
                Vector2 b = _vertices[(i + 1) % n];
                Vector2 aOut = _bezierAnchors[i].OutHandle;
                Vector2 bIn = _bezierAnchors[(i + 1) % n].InHandle;

                for (int s = 0; s < BezierSamplesPerSegment; s++)
                {
                    float t = (float)s / BezierSamplesPerSegment;
                    float mt = 1f - t;
                    Vector2 p =
                        (mt * mt * mt) * a
                        + (3f * mt * mt * t) * aOut
                        + (3f * mt * t * t) * bIn
                        + (t * t * t) * b;
                    pts.Add(p);
                }
            }

            if (_isOpen) pts.Add(_vertices[n - 1]);
            return pts;
        }

        private static readonly int ColorProp = Shader.PropertyToID("_Color");

        private void EnsureComponents()
        {
            // Fill child
            var fillTransform = transform.Find("__Fill__");
            if (fillTransform == null)
            {
                var go = new GameObject("__Fill__");
                go.transform.SetParent(transform, false);
                go.hideFlags = HideFlags.DontSave;
                fillTransform = go.transform;
            }
            var fillGo = fillTransform.gameObject;

            _fillMeshFilter = fillGo.GetComponent<MeshFilter>();
            if (_fillMeshFilter == null) _fillMeshFilter = fillGo.AddComponent<MeshFilter>();

            _fillRenderer = fillGo.GetComponent<MeshRenderer>();
            if (_fillRenderer == null) _fillRenderer = fillGo.AddComponent<MeshRenderer>();

            _meshCollider = fillGo.GetComponent<MeshCollider>();
            if (_meshCollider == null) _meshCollider = fillGo.AddComponent<MeshCollider>();

            if (_fillMaterial == null)
            {
                var mat = new Material(Shader.Find("Sprites/Default"));
                mat.name = "GroundAreaFill";
                _fillMaterial = mat;
            }
            _fillRenderer.sharedMaterial = _fillMaterial;
            _fillRenderer.shadowCastingMode = ShadowCastingMode.Off;
            _fillRenderer.receiveShadows = false;

            // Border LineRenderer directly on root
            _borderRenderer = GetComponent<LineRenderer>();
            if (_borderRenderer == null) _borderRenderer = gameObject.AddComponent<LineRenderer>();

            var lineMat = new Material(Shader.Find("Sprites/Default"));
            lineMat.name = "GroundAreaBorder";
            _borderRenderer.material = lineMat;
            _borderRenderer.useWorldSpace = false;
            _borderRenderer.shadowCastingMode = ShadowCastingMode.Off;
            _borderRenderer.receiveShadows = false;
            _borderRenderer.allowOcclusionWhenDynamic = false;

            _borderPlacer = GetComponent<PrefabBorderPlacer>();
            if (_borderPlacer == null) _borderPlacer = gameObject.AddComponent<PrefabBorderPlacer>();

            // Core border strip child
            var stripTransform = transform.Find("__BorderStrip__");
            if (stripTransform == null)
            {
                var go = new GameObject("__BorderStrip__");
                go.transform.SetParent(transform, false);
                go.hideFlags = HideFlags.DontSave;
                stripTransform = go.transform;
            }
            var stripGo = stripTransform.gameObject;

            _borderStripMeshFilter = stripGo.GetComponent<MeshFilter>();
            if (_borderStripMeshFilter == null) _borderStripMeshFilter = stripGo.AddComponent<MeshFilter>();

            _borderStripRenderer = stripGo.GetComponent<MeshRenderer>();
            if (_borderStripRenderer == null) _borderStripRenderer = stripGo.AddComponent<MeshRenderer>();

            if (_borderStripMaterial == null)
            {
                var mat = new Material(Shader.Find("Sprites/Default"));
                mat.name = "GroundAreaBorderStrip";
                mat.color = new Color(0.6f, 0.6f, 0.6f, 1f); // Premade color
                _borderStripMaterial = mat;
            }
            _borderStripRenderer.sharedMaterial = _borderStripMaterial;
            _borderStripRenderer.shadowCastingMode = ShadowCastingMode.Off;
            _borderStripRenderer.receiveShadows = false;
            _borderStripRenderer.allowOcclusionWhenDynamic = false;
        }

        private void RebuildFillMesh()
        {
            if (_isOpen || _sampledPoints.Count < 3)
            {
                var m = _fillMeshFilter?.sharedMesh;
                if (m != null) m.Clear();
                if (_meshCollider != null) _meshCollider.sharedMesh = null;
                ApplyVisibility();
                return;
            }

            int[] triangles = PolygonTriangulator.Triangulate(_sampledPoints);

            // Ensure the triangulated face is wound to point UP (+Y). Without this, the
            // fill's normal flips with the polygon's winding, which makes the fill
            // invisible (back-faced) for one of the two drawing directions.
            if (triangles.Length >= 3)
            {
                Vector3 a = new Vector3(_sampledPoints[triangles[0]].x, _groundY, _sampledPoints[triangles[0]].y);
                Vector3 b = new Vector3(_sampledPoints[triangles[1]].x, _groundY, _sampledPoints[triangles[1]].y);
                Vector3 c = new Vector3(_sampledPoints[triangles[2]].x, _groundY, _sampledPoints[triangles[2]].y);
                Vector3 planeNormal = Vector3.Cross(b - a, c - a);
                if (planeNormal.y < 0f)
                {
                    for (int t = 0; t < triangles.Length; t += 3)
                    {
                        int tmp = triangles[t + 1];
                        triangles[t + 1] = triangles[t + 2];
                        triangles[t + 2] = tmp;
                    }
                }
            }

            var mesh = _fillMeshFilter.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh { name = "GroundAreaFillMesh" };
                _fillMeshFilter.sharedMesh = mesh;
            }
            mesh.Clear();

            var verts = new Vector3[_sampledPoints.Count];
            var uv = new Vector2[_sampledPoints.Count];
            for (int i = 0; i < _sampledPoints.Count; i++)
            {
                verts[i] = new Vector3(_sampledPoints[i].x, _groundY, _sampledPoints[i].y);
                uv[i] = new Vector2(_sampledPoints[i].x, _sampledPoints[i].y);
            }
            mesh.vertices = verts;
            mesh.triangles = triangles;
            mesh.uv = uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            // Collider must be rebuilt with fresh mesh data so raycasts go through
            // the triangulated polygon rather than the stale bounding box or null.
            _meshCollider.sharedMesh = null;
            _meshCollider.sharedMesh = mesh;

            ApplyVisibility();
        }

        private void RebuildBorder()
        {
            if (_borderRenderer == null || _sampledPoints.Count < 2) return;

            _borderRenderer.loop = !_isOpen;
            _borderRenderer.positionCount = _sampledPoints.Count;
            for (int i = 0; i < _sampledPoints.Count; i++)
            {
                _borderRenderer.SetPosition(i, new Vector3(_sampledPoints[i].x, _groundY + 0.002f, _sampledPoints[i].y));
            }
        }

        private void UpdateFillMaterial()
        {
            if (_fillMaterial == null) return;

            // If the user picked a library entry, build/fetch the real asset
            // material and paint the area with it directly.
            if (_materialType == GroundMaterialType.Custom && !string.IsNullOrEmpty(_customMaterialId))
            {
                var entry = CustomMaterialLibrary.GetById(_customMaterialId);
                var libMat = entry != null ? CustomMaterialLibrary.GetOrBuildMaterial(entry) : null;
                if (libMat != null)
                {
                    _fillRenderer.sharedMaterial = libMat;
                    return;
                }
            }

            // Authored material asset for this ground type, when one is assigned.
            var asset = GroundMaterialDefs.GetAsset(_materialType);
            if (asset != null && asset.FillMaterial != null)
            {
                _fillRenderer.sharedMaterial = asset.FillMaterial;
                return;
            }

            // Fallback — generic fill material tinted with the type's fill color.
            _fillRenderer.sharedMaterial = _fillMaterial;
            _fillMaterial.color = GroundMaterialDefs.FillColor(_materialType);
        }

        private void UpdateBorderAppearance()
        {
            if (_borderRenderer == null) return;
            Color color;
            float width;
            if (_isSelected)
            {
                color = GroundMaterialDefs.SelectedBorder;
                width = SelectedBorderWidth;
            }
            else if (_isHovered)
            {
                color = GroundMaterialDefs.HoveredBorder;
                width = BorderWidth;
            }
            else
            {
                color = GroundMaterialDefs.BorderColor(_materialType);
                width = BorderWidth;
            }

            _borderRenderer.startColor = color;
            _borderRenderer.endColor = color;
            _borderRenderer.startWidth = width;
            _borderRenderer.endWidth = width;
        }

        // Rebuild the per-instance prefab border placer so vertex/visibility changes propagate.
        private void UpdatePrefabBorder()
        {
            if (_borderPlacer != null)
                _borderPlacer.Rebuild(_sampledPoints, /*isClosed=*/ !_isOpen);
        }

        // Continuous-border mesh: a quad-strip of width BorderStripWidth walked along every
        // edge of the sampled spline, centred on the perimeter.
        private void RebuildBorderStripMesh()
        {
            if (_borderStripMeshFilter == null) return;
            var mesh = _borderStripMeshFilter.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh { name = "GroundAreaBorderStrip" };
                _borderStripMeshFilter.sharedMesh = mesh;
            }
            mesh.Clear();

            int sampleCount = _sampledPoints.Count;
            if (!_hasBorder || sampleCount < 2)
            {
                ApplyVisibility();
                return;
            }

            // Wrap quad joins across the close edge for closed shapes; clamp at the ends for
            // open strokes so we don't generate a degenerate segment back to the start.
            bool wrap = !_isOpen;
            int segCount = wrap ? sampleCount : sampleCount - 1;

            // Per-sample perpendicular: average of the incoming and outgoing segment
            // directions, rotated a quarter turn.
            var dirs = new Vector2[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                Vector2 inDir, outDir;
                if (wrap)
                {
                    inDir = (_sampledPoints[i] - _sampledPoints[(i - 1 + sampleCount) % sampleCount]).normalized;
                    outDir = (_sampledPoints[(i + 1) % sampleCount] - _sampledPoints[i]).normalized;
                }
                else
                {
                    inDir = i == 0
                        ? (_sampledPoints[1] - _sampledPoints[0]).normalized
                        : (_sampledPoints[i] - _sampledPoints[i - 1]).normalized;
                    outDir = i == sampleCount - 1
                        ? (_sampledPoints[sampleCount - 1] - _sampledPoints[sampleCount - 2]).normalized
                        : (_sampledPoints[i + 1] - _sampledPoints[i]).normalized;
                }
                Vector2 avg = (inDir + outDir).normalized;
                dirs[i] = new Vector2(avg.y, -avg.x);
            }

            // Closed shapes: flip the perpendiculars for one winding direction so the
            // strip's sides stay consistent regardless of how the outline was drawn.
            if (wrap)
            {
                float signedArea = 0f;
                for (int i = 0; i < sampleCount; i++)
                {
                    Vector2 p0 = _sampledPoints[i];
                    Vector2 p1 = _sampledPoints[(i + 1) % sampleCount];
                    signedArea += (p1.x - p0.x) * (p1.y + p0.y);
                }
                if (signedArea < 0f)
                {
                    for (int i = 0; i < sampleCount; i++)
                    {
                        dirs[i] = -dirs[i];
                    }
                }
            }

            // Slightly above the fill so the strip draws over it.
            float halfWidth = BorderStripWidth * 0.5f;
            float y = _groundY + 0.001f;

            var verts = new Vector3[sampleCount * 2];
            for (int i = 0; i < sampleCount; i++)
            {
                Vector2 left = _sampledPoints[i] - dirs[i] * halfWidth;
                Vector2 right = _sampledPoints[i] + dirs[i] * halfWidth;
                verts[i * 2]     = new Vector3(left.x, y, left.y);
                verts[i * 2 + 1] = new Vector3(right.x, y, right.y);
            }

            // Triangle indices for each segment's quad.
            var indices = new int[segCount * 6];
            for (int i = 0; i < segCount; i++)
            {
                int iA = i;
                int iB = (i + 1) % sampleCount;
                int aL = iA * 2, aR = iA * 2 + 1;
                int bL = iB * 2, bR = iB * 2 + 1;
                int o = i * 6;
                indices[o + 0] = aL; indices[o + 1] = bR; indices[o + 2] = aR;
                indices[o + 3] = aL; indices[o + 4] = bL; indices[o + 5] = bR;
            }

            mesh.vertices = verts;
            mesh.triangles = indices;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            ApplyVisibility();
        }

        // ══════════════════════════════════════════════════════════════
        //  Handle drawing
        // ══════════════════════════════════════════════════════════════

        private void DrawHandles()
        {
            EnsureHandleResources();
            var cam = Camera.main;
            if (cam == null) return;

            if (IsBezier) DrawBezierTangents(cam);

            // Edge midpoint handles (small dots — under vertex dots in draw order)
            DrawEdgeHandles(cam);

            // Vertex handles
            for (int i = 0; i < _vertices.Count; i++)
            {
                Vector3 pos = new Vector3(_vertices[i].x, HandleY, _vertices[i].y);
                float scale = GetHandleScale(cam, pos);
                Color c = (i == _draggingVertexIndex) ? GroundMaterialDefs.HandleDragging
                          : (i == _hoveredVertexIndex) ? GroundMaterialDefs.HandleHovered
                              : GroundMaterialDefs.HandleNormal;
                DrawDisc(cam, pos, scale, c);
            }
        }

        private void DrawEdgeHandles(Camera cam)
        {
            int count = EdgeCount;
            if (count == 0) return;

            for (int e = 0; e < count; e++)
            {
                var (a, b) = GetEdgeVertexIndices(e);
                Vector2 mid = (_vertices[a] + _vertices[b]) * 0.5f;
                Vector3 pos = new Vector3(mid.x, HandleY, mid.y);
                // Edge handle is ~60% of vertex handle size
                float scale = GetHandleScale(cam, pos) * 0.6f;
                Color c = (e == _draggingEdgeIndex) ? GroundMaterialDefs.HandleDragging
                          : (e == _hoveredEdgeIndex) ? GroundMaterialDefs.HandleHovered
                              : GroundMaterialDefs.HandleNormal;
                DrawDisc(cam, pos, scale, c);
            }
        }

        /// <summary>Renders the per-anchor Bezier tangent "lines". Each authored handle
        /// gets a quad line from its anchor to its bend point, capped with a small dot.</summary>
        private void DrawBezierTangents(Camera cam)
        {
            EnsureBezierTangentResources();
            var lineColor = new Color(1f, 0.85f, 0.2f, 0.95f);
            var handleColor = new Color(1f, 1f, 0.4f, 1f);

            for (int i = 0; i < _bezierAnchors.Count; i++)
            {
                var a = _bezierAnchors[i];
                Vector2 anchor = _vertices[i];

                // In- and out-handle lines
                DrawTangentLine(cam, anchor, a.InHandle, lineColor);
                DrawTangentLine(cam, anchor, a.OutHandle, lineColor);

                // Handle dots
                float scaleIn = GetHandleScale(cam, new Vector3(anchor.x, HandleY, anchor.y)) * 0.65f;
                Color inColor = (i == _draggingTangentAnchor && !_draggingTangentIsOut) ? handleColor
                               : (i == _hoveredTangentAnchor && !_hoveredTangentIsOut) ? handleColor
                               : lineColor;
                Color outColor = (i == _draggingTangentAnchor && _draggingTangentIsOut) ? handleColor
                               : (i == _hoveredTangentAnchor && _hoveredTangentIsOut) ? handleColor
                               : lineColor;
                DrawDisc(cam, new Vector3(a.InHandle.x, HandleY, a.InHandle.y), scaleIn, inColor, null);
                DrawDisc(cam, new Vector3(a.OutHandle.x, HandleY, a.OutHandle.y), scaleIn, outColor, null);
            }
        }

        // Anchor→handle Bézier tangent feeler: a unit quad along +X, rotated to point
        // from→to on the XZ plane, scaled to the line length and a thickness relative to
        // the handle-dot size, and drawn with the shared handle material.
        private void DrawTangentLine(Camera cam, Vector2 from, Vector2 to, Color color)
        {
            Vector2 d = to - from;
            float len = d.magnitude;
            if (len < 0.0001f) return;
            float angle = Mathf.Atan2(-d.y, d.x) * Mathf.Rad2Deg;

            // Thickness in world units — 12% of handle-dot size keeps the line legible.
            float thickness = GetHandleScale(cam, new Vector3(from.x, HandleY, from.y)) * 0.12f;

            var pos = new Vector3(from.x, HandleY - 0.001f, from.y);
            var q = Quaternion.Euler(0f, angle, 0f);
            var s = new Vector3(len, 1f, thickness);
            var matrix = Matrix4x4.TRS(pos, q, s);

            if (_handleMPB == null) _handleMPB = new MaterialPropertyBlock();
            _handleMPB.SetColor(ColorProp, color);
            Graphics.DrawMesh(_tangentLineMesh, matrix, _handleMaterial, 0, cam, 0, _handleMPB);
        }

        private static void EnsureBezierTangentResources()
        {
            if (_tangentLineMesh != null) return;
            _tangentLineMesh = new Mesh { name = "TangentLineQuad" };
            _tangentLineMesh.vertices = new[]
            {
                new Vector3(0f, 0f, -0.5f),
                new Vector3(1f, 0f, -0.5f),
                new Vector3(1f, 0f, 0.5f),
                new Vector3(0f, 0f, 0.5f)
            };
            _tangentLineMesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            _tangentLineMesh.RecalculateNormals();
            _tangentLineMesh.RecalculateBounds();
        }

        private void DrawDisc(Camera cam, Vector3 pos, float scale, Color color, Mesh mesh = null)
        {
            // Immediate Graphics.DrawMesh with a per-call color from the shared property block.
            if (_handleMPB == null) _handleMPB = new MaterialPropertyBlock();
            _handleMPB.SetColor(ColorProp, color);
            var matrix = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * scale);
            Graphics.DrawMesh((mesh ?? _handleMesh), matrix, _handleMaterial, 0, cam, 0, _handleMPB);
        }

        /// <summary>World-space handle-disc scale that follows camera distance (or orthographic
        /// size), with a small floor so handles stay usable when zoomed far out.</summary>
        private float GetHandleScale(Camera cam, Vector3 pos)
        {
            float dist = Vector3.Distance(cam.transform.position, pos);
            float worldRadius = Mathf.Max(cam.orthographic
                ? cam.orthographicSize * 0.012f
                : dist * 0.012f,
                0.125f);
            return worldRadius;
        }

        private static void EnsureHandleResources()
        {
            if (_handleMesh != null) return;

            _handleMesh = CreateDiscMesh(1f, 12);
            var mat = new Material(Shader.Find("Sprites/Default"));
            mat.name = "VertexHandleMat";
            _handleMaterial = mat;
        }

        private static Mesh CreateDiscMesh(float radius, int segments)
        {
            var mesh = new Mesh() { name = $"Handle_{segments}" };
            var verts = new Vector3[segments + 1];
            var tris = new int[segments * 3];

            verts[0] = Vector3.zero;
            for (int i = 0; i < segments; i++)
            {
                float angle = i * Mathf.PI * 2 / segments;
                verts[i + 1] = new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
                tris[i * 3] = 0;
                tris[i * 3 + 1] = i + 1;
                tris[i * 3 + 2] = ((i + 1) % segments) + 1;
            }

            mesh.vertices = verts;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            return mesh;
        }

        // ══════════════════════════════════════════════════════════════
        //  Helpers
        // ══════════════════════════════════════════════════════════════

        private static float DistancePointToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float sqLen = ab.sqrMagnitude;
            if (sqLen < 1e-8f) return Vector2.Distance(p, a);
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / sqLen);
            Vector2 proj = a + ab * t;
            return Vector2.Distance(p, proj);
        }
    }
}
