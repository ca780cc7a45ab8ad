/*
 * Builds a text key for an imported shape from its layer name, the mean of its points and its
 * point count; Centroid only serves Derive.
 */
using System.Collections.Generic;
using System.Globalization;
using Unity.Mathematics;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    public static class DwgShapeId
    {
        public static string Derive(DwgShape shape)
        {
            if (shape == null || shape.Points == null || shape.Points.Count == 0)
            {
                return null;
            }

            Vector2 centroid = Centroid(shape.Points);

            string layer = string.IsNullOrEmpty(shape.LayerName) ? "(no layer)" : shape.LayerName;
            // Example: layer "Walls" with corners (0,0), (2,0), (2,2), (0,2) gives
            // "Walls|1.000|1.000|4". Invariant culture keeps a dot as the decimal mark.
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1:F3}|{2:F3}|{3}", layer, centroid.x, centroid.y, shape.Points.Count);
        }

        private static Vector2 Centroid(IList<Vector2> points)
        {
            float sx = 0f;
            float sy = 0f;
            int n = points.Count;

            for (int i = 0; i < n; i++)
            {
                sx += points[i].x;
                sy += points[i].y;
            }

            return new Vector2(sx / n, sy / n);
        }
    }
}
