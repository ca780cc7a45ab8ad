/*
 * Samples polylines. Sample returns a copy of the knots, and ArcLength sums segment lengths.
 * SampleEquidistant walks the segments, placing a point every spacing units of arc length together
 * with that segment's direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// Samples polyline paths into polygon vertices and evenly spaced
    /// positions along the path.
    /// </summary>
    public static class SplineSampler
    {
        /// <summary>
        /// Returns the knot positions as polygon vertices, unchanged.
        /// </summary>
        public static List<Vector2> Sample(IList<Vector2> knots, bool closed, int samplesPerSegment = 1)
        {
            var result = new List<Vector2>(knots.Count);
            for (int i = 0; i < knots.Count; i++)
                result.Add(knots[i]);

            return result;
        }

        /// <summary>
        /// Computes the total arc-length of a polyline (closed paths include the closing segment).
        /// </summary>
        public static float ArcLength(IReadOnlyList<Vector2> points, bool closed)
        {
            float total = 0f;
            int n = points.Count;
            // Example: a unit square has length 4 when closed and 3 when open.
            int segCount = closed ? n : n - 1;
            for (int i = 0; i < segCount; i++)
            {
                int j = (i + 1) % n;
                total += Vector2.Distance(points[i], points[j]);
            }
            return total;
        }

        /// <summary>
        /// Samples evenly-spaced positions along a polyline.
        /// Returns empty lists if spacing is too small or polyline too short.
        /// </summary>
        public static void SampleEquidistant(IReadOnlyList<Vector2> polyline, bool closed,
            float spacing, out List<Vector2> positions, out List<Vector2> forwards)
        {
            positions = new List<Vector2>();
            forwards = new List<Vector2>();

            if (polyline.Count < 2 || spacing <= 0.01f)
                return;

            float total = ArcLength(polyline, closed);
            // Paths shorter than one spacing produce no samples.
            if (total < spacing)
                return;

            int n = polyline.Count;
            int segCount = closed ? n : n - 1;

            float accumulated = 0f;
            float nextTarget = 0f;

            for (int seg = 0; seg < segCount; seg++)
            {
                int iA = seg;
                int iB = (seg + 1) % polyline.Count;

                Vector2 a = polyline[iA];
                Vector2 b = polyline[iB];
                float segment_len = Vector2.Distance(a, b);

                Vector2 dir = (b - a).normalized;

                // nextTarget advances across the whole path while accumulated marks the start of
                // the current segment, so the spacing carries across corners. The 0.001 slack lets
                // a target that lands on a segment end be placed there. Example: closed unit
                // square with spacing 1.5: targets 0, 1.5 and 3 fall on segments 0, 1 and 2, then
                // 4.5 exceeds 4 and sampling stops.
                while (nextTarget <= accumulated + segment_len + 0.001f)
                {
                    if (closed && nextTarget >= total - 0.001f)
                        break;
                    float segT = nextTarget - accumulated;
                    // Guards against float rounding that would put a target just before the
                    // segment start.
                    if (segT < 0f) segT = 0f;

                    Vector2 pos = a + dir * segT;
                    positions.Add(pos);
                    forwards.Add(dir);

                    nextTarget += spacing;
                    if (nextTarget > total)
                        break;
                }

                accumulated += segment_len;
                if (nextTarget > total)
                    break;
            }
        }
    }
}
