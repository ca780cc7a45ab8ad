/*
 * Collects snap targets from the imported drawing's shapes. It reads the active drawing through
 * DwgImportManager and stops quietly when any link in the chain is missing. Each shape point is
 * mapped from drawing space to the ground plane, and that mapped point becomes a vertex target.
 * Each pair of consecutive points becomes an edge target. The dragged-object set is accepted to
 * fit the provider signature.
 */
using System.Collections.Generic;
using UIOverhaul.DwgImport;
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // Contributes snap targets for every point of the imported DWG
    // drawing's shapes. Each point is centered on the drawing bounds,
    // converted to meters, mapped through the drawing renderer's
    // transform and flattened onto the ground plane. Consecutive points
    // form edges; closed shapes also get their last->first seam edge.
    public class DwgTargets : ISnapTargetProvider
    {
        /// <summary>
        /// Tags every vertex and edge added here, so the engine's tie-break and the overlay color
        /// treat them as drawing geometry.
        /// </summary>
        public SnapProviderKind Kind => SnapProviderKind.Dwg;

        public void Collect(HashSet<SceneObject> draggedExclusions,
                            List<SnapVertex> vertices, List<SnapEdge> edges)
        {
            // Each link from the manager down to the shape list is checked in turn, so a missing
            // drawing adds no targets rather than failing.
            DwgImportManager mgr = DwgImportManager.Instance;
            if (mgr == null || !mgr.HasDrawing) return;
            DwgDrawingRenderer rend = mgr.ActiveDrawing;
            if (rend == null) return;
            DwgData drawing = rend.Data;
            if (drawing == null || drawing.Shapes == null) return;

            // Center the drawing on its bounds and convert drawing units
            // to meters (millimeters when the unit scale is unknown).
            Vector2 center = (drawing.BoundsMin + drawing.BoundsMax) * 0.5f;
            // Example: a point (1200, 500) with bounds center (1000, 0) and unknown units (0.001)
            // maps to local (0.2, 0, 0.5) before the renderer transform is applied; drawing Y
            // becomes world Z.
            float u2m = drawing.UnitsToMeters > 0f ? drawing.UnitsToMeters : 0.001f;

            // The renderer's transform is applied so the targets follow wherever the drawing has
            // been moved, rotated or scaled in the scene.
            Transform dt = rend.transform;

            foreach (DwgShape shape in drawing.Shapes)
            {
                if (shape == null)                       continue;
                if (shape.Points == null)                continue;
                // Null shapes, shapes without a point list and empty shapes add nothing.
                if (shape.Points.Count == 0)             continue;

                int pointCount = shape.Points.Count;

                Vector3 prevWorld = Vector3.zero;
                // No edge is added for the first point; every later point closes an edge back to
                // the point before it.
                bool    havePrev  = false;

                for (int i = 0; i < pointCount; i++)
                {
                    Vector2 p = shape.Points[i];

                    Vector3 localPoint = new Vector3(
                        (p.x - center.x) * u2m,
                        0f,
                        (p.y - center.y) * u2m);
                    Vector3 world = dt.TransformPoint(localPoint);
                    // Snap targets live on the ground plane.
                    world.y = 0f;

                    vertices.Add(new SnapVertex(world, Kind));

                    // A shape with n points gives n vertices and n-1 open edges; a single-point
                    // shape gives one vertex and no edge.
                    if (havePrev)
                        edges.Add(new SnapEdge(prevWorld, world, Kind));

                    prevWorld = world;
                    havePrev  = true;
                }

                // Closed shape: add the seam edge from the last point
                // back to the first.
                if (shape.IsClosed && pointCount > 2)
                {
                    // The first point goes through the same centering, scaling and transform as in
                    // the loop, so the seam meets the first vertex exactly.
                    Vector2 firstPoint = shape.Points[0];
                    Vector3 firstLocalPoint = new Vector3(
                        (firstPoint.x - center.x) * u2m,
                        0f,
                        (firstPoint.y - center.y) * u2m);
                    Vector3 firstWorld = dt.TransformPoint(firstLocalPoint);
                    firstWorld.y = 0f;
                    edges.Add(new SnapEdge(prevWorld, firstWorld, Kind));
                }
            }
        }
    }
}
