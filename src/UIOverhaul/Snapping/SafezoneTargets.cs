/*
 * Adds the world-space safezone polygon of every registered scene object as snap targets. Objects
 * in the dragged set are left out. Each polygon point becomes a vertex, and each point also starts
 * an edge to the next point, wrapping at the end. Coordinates come from Clipper2 double-precision
 * points and are narrowed to float on the ground plane.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // Contributes vertices and edges from every registered SceneObject's
    // world-space safezone polygon (`SafezoneManager.GetWorldPolygon`).
    // Skips null entries and empty polygons.
    //
    // Dragged-object exclusion: an object being dragged must not snap to
    // its OWN polygon, which moves with it. The engine passes the set of
    // dragged objects (possibly empty) and this provider skips them.
    public class SafezoneTargets : ISnapTargetProvider
    {
        public SnapProviderKind Kind => SnapProviderKind.Safezone;

        public void Collect(HashSet<SceneObject> draggedExclusions,
                            List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            // The registry's full collection is walked, so every registered object is considered
            // unless excluded below.
            IReadOnlyCollection<SceneObject> all = SceneObjectRegistry.All;
            if (all == null) return;

            SafezoneManager sz = SafezoneManager.Instance;

            foreach (SceneObject so in all)
            {
                if (so == null) continue;
                // A null exclusion set is treated as excluding nothing.
                if (draggedExclusions != null && draggedExclusions.Contains(so)) continue;

                PathD poly = sz.GetWorldPolygon(so);
                if (poly == null || poly.Count == 0) continue;

                // Each polygon is always treated as closed: n points give n vertices and n edges,
                // the last one from point n-1 back to point 0.
                for (int i = 0; i < poly.Count; i++)
                {
                    PointD p  = poly[i];
                    PointD pn = poly[(i + 1) % poly.Count];
                    // Polygon 2D Y maps to world Z, and the doubles are cast to float.
                    vertices.Add(new SnapVertex(
                        new Vector3((float)p.x, 0f, (float)p.y),
                        Kind));
                    edges.Add(new SnapEdge(
                        new Vector3((float)p.x,  0f, (float)p.y),
                        new Vector3((float)pn.x, 0f, (float)pn.y),
                        Kind));
                }
            }
        }
    }
}
