/*
 * Keeps a dictionary from shape ID to each closed DWG shape with at least three points, storing
 * its outline in the same centred, meter-scaled X/Z coordinates that DwgDrawingRenderer uses, plus
 * its area. Initialize must run with the loaded DwgData before any lookup finds anything, and it
 * replaces all earlier entries. HitTestWorldXZ checks a point against every stored outline and
 * returns the ID of the smallest one containing it, so a room inside a larger outline wins over
 * that outline.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Builds a flat registry of fillable DWG shapes (closed polygons) so the rest of
    /// the app can resolve a shape by its derived ID and hit-test world clicks against
    /// them. The DwgDrawingRenderer is responsible for drawing the geometry; this class
    /// adds zero GameObjects.
    ///
    /// Fillable criteria: Shape.IsClosed == true AND vertex count >= 3.
    /// </summary>
    public class DwgFillRenderer : MonoBehaviour
    {
        // Rebuilds the registry from the given drawing.
        public void Initialize(DwgData data)
        {
            // Clearing first means null data, or data without shapes, leaves the registry empty
            // rather than stale.
            Clear();
            if (data == null || data.Shapes == null) return;

            Vector2 centerDwg = (data.BoundsMin + data.BoundsMax) * 0.5f;
            float toMeters = data.UnitsToMeters > 0f ? data.UnitsToMeters : 0.001f;

            foreach (var shape in data.Shapes)
            {
                if (!IsFillable(shape)) continue;
                string id = DwgShapeId.Derive(shape);
                // Shapes whose ID cannot be derived are skipped, since they could never be looked
                // up.
                if (string.IsNullOrEmpty(id)) continue;

                // First shape wins: if two shapes derive to the same ID, keep the first.
                if (_entries.ContainsKey(id)) continue;

                var polyXZ = new List<Vector2>(shape.Points.Count);
                for (int i = 0; i < shape.Points.Count; i++)
                {
                    // Same conversion as the line meshes. Example: point (2000, 500) with centre
                    // (1000, 1000) and factor 0.001 gives (1.0, −0.5).
                    float x = (shape.Points[i].x - centerDwg.x) * toMeters;
                    float z = (shape.Points[i].y - centerDwg.y) * toMeters;
                    polyXZ.Add(new Vector2(x, z));
                }

                // The area is computed once here so that each hit test only compares stored
                // numbers.
                _entries[id] = new Entry
                {
                    Shape = shape,
                    PolygonXZ = polyXZ,
                    PolygonArea = UIOverhaul.GroundArea.PolygonTriangulator.Area(polyXZ),
                };
            }
        }

        // Iterate all derived shape IDs. Useful for debugging / overlay rendering.
        public IEnumerable<string> ShapeIds => _entries.Keys;

        /// <summary>
        /// Resolve a shape by its derived ID. Returns null if not found.
        /// </summary>
        public DwgShape TryGetShape(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return _entries.TryGetValue(id, out var e) ? e.Shape : null;
        }

        /// <summary>
        /// Get the XZ-plane polygon (meters) for a shape ID. Handy for hit-testing.
        /// </summary>
        public IReadOnlyList<Vector2> TryGetPolygonXZ(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return _entries.TryGetValue(id, out var e) ? e.PolygonXZ : null;
        }

        /// <summary>
        /// Return the smallest enclosing fillable shape ID for a world XZ coordinate.
        /// Prefers smaller nested polygons.
        /// </summary>
        public string HitTestWorldXZ(Vector2 worldXZ)
        {
            // Returns null when no outline contains the point.
            string best = null;
            float bestArea = float.PositiveInfinity;

            foreach (var kv in _entries)
            {
                var poly = kv.Value.PolygonXZ;
                if (!PointInPolygon(worldXZ, poly)) continue;
                // The comparison is strict, so among equal areas the first entry met during
                // enumeration is kept. Example: a point inside a 12 m² room and a 200 m² outline
                // returns the room.
                if (kv.Value.PolygonArea < bestArea)
                {
                    bestArea = kv.Value.PolygonArea;
                    best = kv.Key;
                }
            }
            return best;
        }

        // Public maintenance hook: clear all entries. Used when a new DWG is loaded.
        public void Clear() => _entries.Clear();

        private readonly Dictionary<string, Entry> _entries = new();

        private static bool IsFillable(DwgShape shape)
        {
            return shape != null && shape.IsClosed && shape.Points != null && shape.Points.Count >= 3;
        }

        // Standard ray-cast point-in-polygon for simple closed polygons.
        private static bool PointInPolygon(Vector2 point, IReadOnlyList<Vector2> polygon)
        {
            // Even-odd rule: each edge crossed by a ray running from the point toward +x flips
            // inside. An edge counts only when exactly one endpoint lies above point.y, so
            // horizontal edges never count and the division never has a zero denominator. Example:
            // square (0,0),(2,0),(2,2),(0,2) and point (1,1): only the edge at x = 2 lies to the
            // right, giving one flip, so the point is inside.
            bool inside = false;
            int n = polygon.Count;
            // j starts at the last vertex so the first edge tested closes the ring from the last
            // point back to the first; the list need not repeat its first point.
            int j = n - 1;
            for (int i = 0; i < n; i++)
            {
                if (((polygon[i].y > point.y) != (polygon[j].y > point.y)) &&
                    (point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x))
                {
                    inside = !inside;
                }
                j = i;
            }
            return inside;
        }

        /// <summary>
        /// Per-shape record: the source shape, its converted outline and its precomputed area.
        /// </summary>
        private sealed class Entry
        {
            public DwgShape Shape;
            public IReadOnlyList<Vector2> PolygonXZ;
            public float PolygonArea;
        }
    }
}
