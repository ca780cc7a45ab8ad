/*
 * Every drag gets a fresh engine. All target and source points are gathered once at construction
 * and kept in private lists, so later scene changes are not seen during that drag. Solve runs two
 * separate passes: a nearest-vertex search and a nearest-point-on-edge search. It then chooses
 * between the two and turns the winner into a corrected movement delta whose Y is zero. Distances
 * are measured in screen space through the supplied camera, so the result depends on the camera
 * used for each call.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UIOverhaul.Safezone;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // Per-drag snap solver. Built once when a drag starts:
    //   - every supplied provider contributes its vertices and edges,
    //     with the dragged objects passed as exclusions;
    //   - the dragged objects contribute source points: their pivot,
    //     their bounds corners and edge midpoints, and every point and
    //     edge midpoint of their world safezone polygon.
    // Solve then compares each moved source point against every target
    // in SCREEN pixels, so the threshold feels the same at any zoom.
    public class SnapEngine
    {
        /// <summary>
        /// The pixel radius inside which a target can catch a source point.
        /// </summary>
        public const float ScreenThresholdPx = 12f;

        // A vertex match is preferred over an edge match unless the edge
        // is closer by more than this many pixels.
        private const float VertexBiasPx = 1.5f;

        /// <summary>
        /// Source points are the dragged objects' own snap-able points at drag start; Solve offsets
        /// each by the requested delta.
        /// </summary>
        private readonly List<Vector3>    _sourcePoints = new List<Vector3>();
        private readonly List<SnapVertex> _vertices     = new List<SnapVertex>();
        private readonly List<SnapEdge>   _edges        = new List<SnapEdge>();

        /// <summary>
        /// Exclusions are built before providers run so that SafezoneTargets can skip the dragged
        /// objects' own polygons; source points are captured last from the same list.
        /// </summary>
        public SnapEngine(IReadOnlyList<SceneObject> draggedObjects,
                          IReadOnlyList<ISnapTargetProvider> providers)
        {
            HashSet<SceneObject> exclusions = new HashSet<SceneObject>();
            if (draggedObjects != null)
            {
                foreach (SceneObject so in draggedObjects)
                {
                    // Null dragged entries are dropped here and again in CaptureSourcePoints.
                    if (so != null) exclusions.Add(so);
                }
            }

            if (providers != null)
            {
                foreach (ISnapTargetProvider provider in providers)
                {
                    if (provider != null) provider.Collect(exclusions, _vertices, _edges);
                }
            }

            if (draggedObjects != null)
                CaptureSourcePoints(draggedObjects);
        }

        /// <summary>
        /// These counts report how much geometry was gathered.
        /// </summary>
        public int VertexCount => _vertices.Count;
        public int EdgeCount   => _edges.Count;
        public int SourceCount => _sourcePoints.Count;

        // Finds the best snap for the dragged objects moved by
        // `desiredDelta`. On equal distance the lower provider kind wins.
        // Returns SnapResult.None when nothing lies within the threshold.
        public SnapResult Solve(Vector3 desiredDelta, Camera cam)
        {
            // With no camera, no source points or no targets there is nothing to compare, so no
            // snap is reported.
            if (cam == null || _sourcePoints.Count == 0) return SnapResult.None;
            if (_vertices.Count == 0 && _edges.Count == 0) return SnapResult.None;

            // Vertex pass.
            bool       hasVertex      = false;
            // Starting the best distance at the threshold means a match must come within 12 px;
            // one at exactly 12 px can still win through the approximate-equality tie branch,
            // since any kind beats int.MaxValue.
            float      bestVertexPx   = ScreenThresholdPx;
            int        bestVertexKind = int.MaxValue;
            Vector3    vertexSource   = default(Vector3);
            SnapVertex bestVertex     = default(SnapVertex);

            for (int s = 0; s < _sourcePoints.Count; s++)
            {
                Vector3 moved       = _sourcePoints[s] + desiredDelta;
                Vector2 movedScreen = WorldToScreen2D(cam, moved);

                for (int v = 0; v < _vertices.Count; v++)
                {
                    SnapVertex vertex = _vertices[v];
                    // Every vertex is projected again for each source point, so the cost grows
                    // with sources times targets.
                    Vector2 vertexScreen = WorldToScreen2D(cam, vertex.World);
                    float dist = Vector2.Distance(movedScreen, vertexScreen);
                    int kind = (int)vertex.Kind;
                    // A strictly closer match always wins; on a near-tie, the smaller
                    // provider-kind enum value wins.
                    if (dist < bestVertexPx ||
                        (Mathf.Approximately(dist, bestVertexPx) && kind < bestVertexKind))
                    {
                        hasVertex      = true;
                        bestVertexPx   = dist;
                        bestVertexKind = kind;
                        // The moved source is stored so the correction can later be taken from the
                        // exact point that matched.
                        vertexSource   = moved;
                        bestVertex     = vertex;
                    }
                }
            }

            // Edge pass: project each moved source point onto every edge.
            bool             hasEdge      = false;
            float            bestEdgePx   = ScreenThresholdPx;
            int              bestEdgeKind = int.MaxValue;
            Vector3          edgeSource   = default(Vector3);
            Vector3          edgePoint    = default(Vector3);
            // This placeholder kind is read only when hasEdge is true, so its initial value never
            // reaches a result.
            SnapProviderKind edgeKind     = SnapProviderKind.GroundArea;

            for (int s = 0; s < _sourcePoints.Count; s++)
            {
                Vector3 moved       = _sourcePoints[s] + desiredDelta;
                Vector2 movedScreen = WorldToScreen2D(cam, moved);

                for (int e = 0; e < _edges.Count; e++)
                {
                    SnapEdge edge = _edges[e];
                    // The closest point on the edge is found in world XZ first, and only then is
                    // the gap measured in pixels.
                    Vector3 onEdge = ProjectOntoSegmentXZ(moved, edge.A, edge.B);
                    Vector2 onEdgeScreen = WorldToScreen2D(cam, onEdge);
                    float dist = Vector2.Distance(movedScreen, onEdgeScreen);
                    int kind = (int)edge.Kind;
                    if (dist < bestEdgePx ||
                        (Mathf.Approximately(dist, bestEdgePx) && kind < bestEdgeKind))
                    {
                        hasEdge      = true;
                        bestEdgePx   = dist;
                        bestEdgeKind = kind;
                        edgeSource   = moved;
                        edgePoint    = onEdge;
                        edgeKind     = edge.Kind;
                    }
                }
            }

            // Vertices get a 1.5 px head start. Example: vertex 6 px and edge 5 px gives 6 <= 6.5,
            // so the vertex wins; vertex 8 px and edge 5 px gives 8 > 6.5, so the edge wins. With
            // only one kind found, that kind is used.
            bool useVertex = hasVertex && hasEdge
                ? bestVertexPx <= bestEdgePx + VertexBiasPx
                : hasVertex;

            if (useVertex)
            {
                // Example: the desired delta (1, 0, 0) moves a source to (3.1, 0, 2); with the
                // vertex at (3, 0, 2), the correction is (-0.1, 0, 0) and the snapped delta is
                // (0.9, 0, 0).
                Vector3 correction = bestVertex.World - vertexSource;
                correction.y = 0f;
                Vector3 snapped = desiredDelta + correction;
                snapped.y = 0f;
                // Source and target are both reported as the vertex, because after the correction
                // the matched source sits on it.
                return new SnapResult(snapped, bestVertex.World, bestVertex.World, bestVertex.Kind, true);
            }

            if (hasEdge)
            {
                Vector3 correction = edgePoint - edgeSource;
                correction.y = 0f;
                Vector3 snapped = desiredDelta + correction;
                snapped.y = 0f;
                // Both reported points are the projected edge point, matching the vertex case.
                return new SnapResult(snapped, edgePoint, edgePoint, edgeKind, false);
            }

            return SnapResult.None;
        }

        /// <summary>
        /// Each dragged object adds 1 pivot, 8 bounds points and 2 points per safezone polygon
        /// point; a 4-point polygon gives 1 + 8 + 8 = 17 source points.
        /// </summary>
        private void CaptureSourcePoints(IReadOnlyList<SceneObject> dragged)
        {
            SafezoneManager sz = SafezoneManager.Instance;

            foreach (SceneObject so in dragged)
            {
                if (so == null) continue;

                Vector3 pivot = so.transform.position;
                // The pivot is flattened to the ground plane like every target, so only XZ offsets
                // matter.
                pivot.y = 0f;
                _sourcePoints.Add(pivot);

                AddBoundsCornersAndMidpoints(so.Bounds);

                PathD poly = sz.GetWorldPolygon(so);
                // A null polygon skips only the polygon points; the pivot and bounds points are
                // already added.
                if (poly == null) continue;

                for (int i = 0; i < poly.Count; i++)
                {
                    PointD p  = poly[i];
                    // The modulo pairs the last point with the first, so the closing side also
                    // gets its midpoint.
                    PointD pn = poly[(i + 1) % poly.Count];
                    _sourcePoints.Add(new Vector3((float)p.x, 0f, (float)p.y));
                    _sourcePoints.Add(new Vector3(
                        (float)(p.x + pn.x) * 0.5f,
                        0f,
                        (float)(p.y + pn.y) * 0.5f));
                }
            }
        }

        /// <summary>
        /// Only the XZ footprint of the bounds is used; the bounds height is dropped.
        /// </summary>
        private void AddBoundsCornersAndMidpoints(Bounds b)
        {
            float minX = b.min.x;
            float maxX = b.max.x;
            float minZ = b.min.z;
            float maxZ = b.max.z;

            // The corners are added in order around the rectangle, and the side midpoints after
            // them.
            _sourcePoints.Add(new Vector3(minX, 0f, minZ));
            _sourcePoints.Add(new Vector3(maxX, 0f, minZ));
            _sourcePoints.Add(new Vector3(maxX, 0f, maxZ));
            _sourcePoints.Add(new Vector3(minX, 0f, maxZ));

            float midX = (minX + maxX) * 0.5f;
            float midZ = (minZ + maxZ) * 0.5f;

            _sourcePoints.Add(new Vector3(midX, 0f, minZ));
            _sourcePoints.Add(new Vector3(maxX, 0f, midZ));
            _sourcePoints.Add(new Vector3(midX, 0f, maxZ));
            _sourcePoints.Add(new Vector3(minX, 0f, midZ));
        }

        /// <summary>
        /// Screen depth is discarded, so only the pixel X and Y take part in distance checks.
        /// </summary>
        private static Vector2 WorldToScreen2D(Camera cam, Vector3 world)
        {
            Vector3 screen = cam.WorldToScreenPoint(world);
            return new Vector2(screen.x, screen.y);
        }

        // Closest point to `p` on segment [a, b] in the XZ plane (Y=0).
        // A degenerate segment returns `a`.
        private static Vector3 ProjectOntoSegmentXZ(Vector3 p, Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x;
            float dz = b.z - a.z;
            float lengthSq = dx * dx + dz * dz;
            // Segments shorter than about 1e-5 units are treated as a point, which avoids dividing
            // by a near-zero length.
            if (lengthSq < 1e-10f) return a;

            float px = p.x - a.x;
            float pz = p.z - a.z;
            // Example: a=(0,0,0), b=(10,0,0), p=(4,0,3) gives t=0.4 and returns (4,0,0);
            // p=(-2,0,1) gives t=-0.2, clamped to 0, which returns a.
            float t = (px * dx + pz * dz) / lengthSq;
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + dx * t, 0f, a.z + dz * t);
        }
    }
}
