/*
 * Turns every ground area into snap targets. Each area's ring points are lifted from XZ 2D
 * coordinates onto the ground plane as vertices. Consecutive points are joined into edges. Closed
 * areas also get a wrap-around edge, and open ones do not. Ground areas never move with a drag, so
 * the dragged-object set plays no part here.
 */
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // Contributes vertices and edges from every ground area known to
    // GroundAreaManager. Mirrors SafezoneTargets/DwgTargets.
    public class GroundAreaTargets : ISnapTargetProvider
    {
        public SnapProviderKind Kind => SnapProviderKind.GroundArea;

        public void Collect(HashSet<SceneObject> draggedExclusions,
                            List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            // The manager is checked before the singleton is touched, so a scene without ground
            // areas contributes nothing.
            if (!GroundAreaManager.Exists) return;
            foreach (UIOverhaul.GroundArea.GroundArea area in GroundAreaManager.Instance.Areas)
            {
                if (area == null) continue;

                // Bezier areas snap to their sampled curve points; all
                // other areas snap to their defining vertices.
                IReadOnlyList<Vector2> ringVertices =
                    area.IsBezier ? area.SampledPoints : area.Vertices;
                // Areas with no ring points are skipped, so the edge count below is never computed
                // from an empty ring.
                if (ringVertices == null || ringVertices.Count == 0) continue;

                for (int i = 0; i < ringVertices.Count; i++)
                {
                    Vector2 v = ringVertices[i];
                    // Area 2D Y maps to world Z.
                    vertices.Add(new SnapVertex(new Vector3(v.x, 0f, v.y), Kind));
                }

                // Edge segments. A closed polygon emits (i, i+1) for
                // every i including the closing (n-1, 0) edge; an open
                // polyline skips that closing edge, since it would be a
                // phantom segment across empty space.
                int edgeCount = area.IsOpen
                    ? ringVertices.Count - 1
                    : ringVertices.Count;
                for (int i = 0; i < edgeCount; i++)
                {
                    Vector2 a = ringVertices[i];
                    // The modulo only wraps on the closing edge of a closed ring; for open rings
                    // i+1 never reaches Count.
                    Vector2 b = ringVertices[(i + 1) % ringVertices.Count];
                    edges.Add(new SnapEdge(
                        new Vector3(a.x, 0f, a.y),
                        new Vector3(b.x, 0f, b.y),
                        Kind));
                }
            }
        }
    }
}
