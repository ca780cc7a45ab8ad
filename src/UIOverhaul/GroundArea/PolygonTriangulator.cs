/*
 * Provides polygon geometry in the XY plane: ear-clipping triangulation, shoelace signed area and
 * Ramer-Douglas-Peucker simplification. Triangulate uses SignedArea to find the winding and walks
 * the vertices counterclockwise. At each corner it asks IsEar, which is built on Cross and
 * PointInTriangle, whether that corner can be cut off. SimplifyPath stands apart from the rest and
 * measures deviation with PerpendicularDistance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// Ear-clipping triangulation for simple (non-self-intersecting) polygons in local XY space.
    /// Winding order agnostic; returns triangle indices that reference the *input* vertex order sequence.
    /// </summary>
    public static class PolygonTriangulator
    {
        /// <summary>
        /// Triangulates a simple polygon. The input must have at least 3 unique vertices.
        /// Returns triangle indices so that (indices[3*t], indices[3*t+1], indices[3*t+2]) are the t-th triangle
        /// in order of the original vertex arrangement.
        /// </summary>
        public static int[] Triangulate(IList<Vector2> polygon)
        {
            int count = polygon.Count;
            if (count < 3)
                return new int[0];

            var result = new List<int>();

            var remaining = new List<int>(count);
            // Clockwise input is walked in reverse so the working list is always counterclockwise,
            // which IsEar's convexity test assumes. Example: a clockwise quad gives remaining = 3,
            // 2, 1, 0.
            bool ccw = SignedArea(polygon) > 0f;

            for (int i = 0; i < count; i++)
            {
                remaining.Add(ccw ? i : count - 1 - i);
            }

            // The guard caps the loop at count² ear checks. Input with no valid ear therefore ends
            // the loop and returns the triangles found so far.
            int iterationGuard = count * count;
            int cursor = 0;

            while (remaining.Count > 2 && iterationGuard-- > 0)
            {
                int n = remaining.Count;
                int i0 = remaining[(cursor - 1 + n) % n];
                int i1 = remaining[cursor % n];
                int i2 = remaining[(cursor + 1) % n];

                if (IsEar(polygon, remaining, i0, i1, i2))
                {
                    // For clockwise input each triangle is written in reverse, so the emitted
                    // triangles keep the input's winding.
                    if (ccw)
                    {
                        result.Add(i0);
                        result.Add(i1);
                        result.Add(i2);
                    }
                    else
                    {
                        result.Add(i2);
                        result.Add(i1);
                        result.Add(i0);
                    }

                    // After a cut, the scan restarts at the first remaining vertex.
                    remaining.RemoveAt(cursor % n);
                    cursor = 0;
                }
                else
                {
                    cursor++;
                    if (cursor >= remaining.Count)
                        cursor = 0;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Signed area of a polygon (positive = CCW in Unity XY).
        /// </summary>
        public static float SignedArea(IList<Vector2> polygon)
        {
            float sum = 0f;
            int n = polygon.Count;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // Shoelace sum. Example: the unit square (0,0),(1,0),(1,1),(0,1) gives 0 + 1 + 1 +
                // 0 = 2, halved to 1. The result is positive because the square runs
                // counterclockwise.
                sum += polygon[i].x * polygon[j].y;
                sum -= polygon[j].x * polygon[i].y;
            }

            return sum * 0.5f;
        }

        /// <summary>
        /// Absolute (unsigned) area of a polygon.
        /// </summary>
        public static float Area(IList<Vector2> polygon)
        {
            return Mathf.Abs(SignedArea(polygon));
        }

        /// <summary>
        /// Ramer-Douglas-Peucker simplification. Removes nodes that deviate by
        /// less than <paramref name="epsilon"/> world units from the polyline.
        /// Returned points are in the same world space. Input is NOT modified.
        /// </summary>
        public static List<Vector2> SimplifyPath(List<Vector2> points, float epsilon)
        {
            if (points.Count <= 2)
                return new List<Vector2>(points);

            float maxDist = 0f;
            int maxIndex = 0;
            Vector2 start = points[0];
            Vector2 end = points[points.Count - 1];

            for (int i = 1; i < points.Count - 1; i++)
            {
                float d = PerpendicularDistance(points[i], start, end);
                if (d > maxDist)
                {
                    maxDist = d;
                    maxIndex = i;
                }
            }

            // Example: for (0,0),(1,0.05),(2,0) with epsilon 0.1, the largest deviation is 0.05,
            // so only the two endpoints are kept. With epsilon 0.01 the path splits at index 1 and
            // all three points survive.
            if (maxDist > epsilon)
            {
                List<Vector2> left = SimplifyPath(points.GetRange(0, maxIndex + 1), epsilon);
                List<Vector2> right = SimplifyPath(points.GetRange(maxIndex, points.Count - maxIndex), epsilon);

                // The split point ends the left half and also starts the right half, so one copy
                // is dropped to avoid a duplicate.
                left.RemoveAt(left.Count - 1);
                left.AddRange(right);
                return left;
            }

            return new List<Vector2> { start, end };
        }

        private static bool IsEar(IList<Vector2> poly, List<int> remaining, int a, int b, int c)
        {
            Vector2 pa = poly[a];
            Vector2 pb = poly[b];
            Vector2 pc = poly[c];

            // Must be convex at this vertex (assuming CCW overall).
            float cross = Cross(pb - pa, pc - pb);
            // A zero or negative cross product means a reflex or collinear corner, which cannot be
            // cut as an ear.
            if (cross <= 0f)
                return false;

            // No other remaining vertex inside this triangle.
            for (int i = 0; i < remaining.Count; i++)
            {
                int k = remaining[i];
                if (k == a || k == b || k == c)
                    continue;

                if (PointInTriangle(poly[k], pa, pb, pc))
                    return false;
            }

            return true;
        }

        private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = Cross(b - a, p - a);
            float d2 = Cross(c - b, p - b);
            float d3 = Cross(a - c, p - c);

            bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;

            // A point on an edge gives a zero term and counts as inside, so a vertex that touches
            // the candidate triangle also blocks the ear.
            return !(hasNeg && hasPos);
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        /// <summary>
        /// Shortest distance from <paramref name="point"/> to the line segment
        /// (<paramref name="lineStart"/>, <paramref name="lineEnd"/>).
        /// </summary>
        private static float PerpendicularDistance(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
        {
            Vector2 line = lineEnd - lineStart;
            float lineLengthSqr = line.sqrMagnitude;

            // A degenerate segment falls back to plain point distance instead of dividing by a
            // length near zero.
            if (lineLengthSqr < 1e-10f)
                return Vector2.Distance(point, lineStart);

            // Clamping t measures against the segment, not the infinite line, so a point beyond an
            // endpoint uses its distance to that endpoint.
            float t = Mathf.Clamp01(Vector2.Dot(point - lineStart, line) / lineLengthSqr);
            Vector2 projection = lineStart + line * t;

            return Vector2.Distance(point, projection);
        }
    }
}
