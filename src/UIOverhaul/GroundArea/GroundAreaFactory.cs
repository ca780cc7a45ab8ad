/*
 * Builds vertex lists for preset ground shapes, each sized so the polygon covers the requested
 * area in square units and is placed around the origin. Create clamps the area and picks a shape;
 * the per-shape methods can also be called directly, which skips the clamp. All lists run
 * counter-clockwise when x points right and y points up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    public static class GroundAreaFactory
    {
        public enum ShapeType
        {
            Square,
            Rectangle,
            Triangle,
            Circle,
            LShape
        }

        public static List<Vector2> Create(ShapeType type, float targetArea = 50f)
        {
            // Areas below 1, including zero and negative values, become 1, so every shape gets a
            // positive size.
            targetArea = Mathf.Max(targetArea, 1f);

            switch (type)
            {
                case ShapeType.Square:    return CreateSquare(targetArea);
                case ShapeType.Rectangle: return CreateRectangle(targetArea);
                case ShapeType.Triangle:  return CreateTriangle(targetArea);
                case ShapeType.Circle:    return CreateCircle(targetArea);
                case ShapeType.LShape:    return CreateLShape(targetArea);
                // Enum values with no case of their own fall back to a square.
                default:                  return CreateSquare(targetArea);
            }
        }

        public static List<Vector2> CreateSquare(float area)
        {
            // s is half the side. For area 50, s ≈ 3.536, so the side is 7.07 and 7.07² = 50.
            float s = Mathf.Sqrt(area) / 2f;
            return new List<Vector2>
            {
                new Vector2(-s, -s),
                new Vector2( s, -s),
                new Vector2( s,  s),
                new Vector2(-s,  s)
            };
        }

        public static List<Vector2> CreateRectangle(float area)
        {
            // The rectangle is twice as wide as it is tall. Full width is √(2A) and height is half
            // that, so width × height = A; for 50 that is 10 × 5.
            float w = Mathf.Sqrt(2f * area) / 2f;
            float h = w / 2f;
            return new List<Vector2>
            {
                new Vector2(-w, -h),
                new Vector2( w, -h),
                new Vector2( w,  h),
                new Vector2(-w,  h)
            };
        }

        public static List<Vector2> CreateTriangle(float area)
        {
            // This is the side of an equilateral triangle with area A, from A = (√3/4)s². For 50,
            // s ≈ 10.75 and the height is about 9.31.
            float s = Mathf.Sqrt(area * 4f / Mathf.Sqrt(3f));
            float height = s * Mathf.Sqrt(3f) / 2f;
            // Lowering the base by a third of the height puts the triangle's centroid at the
            // origin.
            float cy = height / 3f;
            return new List<Vector2>
            {
                new Vector2(-s / 2f, -cy),
                new Vector2( s / 2f, -cy),
                new Vector2(0f, height - cy)
            };
        }

        public static List<Vector2> CreateCircle(float area, int segments = 24)
        {
            // The radius is taken from a true circle, so the inscribed 24-gon covers about 1.1%
            // less. For 50, r ≈ 3.99 and the polygon covers about 49.4. A segments value of zero
            // gives an empty list.
            float r = Mathf.Sqrt(area / Mathf.PI);
            var verts = new List<Vector2>(segments);
            for (int i = 0; i < segments; i++)
            {
                float angle = i * Mathf.PI * 2f / segments;
                verts.Add(new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r));
            }
            return verts;
        }

        public static List<Vector2> CreateLShape(float area)
        {
            // A 2s × 2s square with one s × s corner removed covers 3s², so s = √(A/3); for area
            // 48, s = 4.
            float s = Mathf.Sqrt(area / 3f);
            var verts = new List<Vector2>
            {
                new Vector2(0f, 0f),
                new Vector2(2f * s, 0f),
                new Vector2(2f * s, s),
                new Vector2(s, s),
                new Vector2(s, 2f * s),
                new Vector2(0f, 2f * s)
            };

            // The plain average of the six vertices is (s, s). Subtracting it moves that point to
            // the origin.
            Vector2 centroid = Vector2.zero;
            foreach (var v in verts) centroid += v;
            centroid /= verts.Count;
            for (int i = 0; i < verts.Count; i++)
                verts[i] -= centroid;

            return verts;
        }
    }
}
