// Stand-in for Radishmouse's UILineRenderer: a uGUI Graphic that builds one quad of the given thickness per
// segment between consecutive points (local coordinates of its RectTransform).
using UnityEngine;
using UnityEngine.UI;

namespace Radishmouse
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] points = new Vector2[2];
        public float thickness = 10f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (points == null)
            {
                return;
            }
            for (var i = 0; i + 1 < points.Length; i++)
            {
                var a = points[i];
                var b = points[i + 1];
                var direction = (b - a).normalized;
                var side = new Vector2(-direction.y, direction.x) * (thickness / 2f);
                var start = vh.currentVertCount;
                foreach (var corner in new[] { a - side, a + side, b + side, b - side })
                {
                    var vertex = UIVertex.simpleVert;
                    vertex.position = corner;
                    vertex.color = color;
                    vh.AddVert(vertex);
                }
                vh.AddTriangle(start, start + 1, start + 2);
                vh.AddTriangle(start + 2, start + 3, start);
            }
        }
    }
}
