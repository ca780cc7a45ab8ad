/*
 * Turns extracted DWG shapes into one Unity mesh per layer, drawing every segment as a flat quad
 * on a horizontal plane at groundY. Shapes are first grouped by layer name. Their segments are
 * counted so the vertex, color and index arrays can be sized exactly. Each segment is then widened
 * by lineHalfWidth on both sides of its direction. Each result keeps its layer name, its mesh, and
 * the color array the mesh was built from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Per-layer mesh data holder. One DwgLayerMesh instance is emitted per
    /// DWG layer (rather than one per shape) to collapse draw calls.
    /// </summary>
    public class DwgLayerMesh
    {
        public string LayerName;
        public Mesh Mesh;
        /// <summary>
        /// The same array passed to SetColors: four entries per segment, in shape order.
        /// </summary>
        public Color32[] OriginalColors;
    }

    /// <summary>
    /// Builds per-layer meshes as world-space quads offset perpendicular to
    /// each segment (thickness in meters).
    /// </summary>
    public static class DwgMeshBuilder
    {
        // Pivot = drawing center, converted to meters via unitsToMeters.
        // Each segment becomes its own quad (4 vertices, 2 triangles).
        //
        // Meshes are bucketed by DWG layer: every shape on a given layer
        // contributes its quads to one shared mesh. Unity's 16-bit default
        // indexFormat handles 65,535 vertices per mesh; when a layer exceeds
        // that we promote that mesh to 32-bit indices.
        public static List<DwgLayerMesh> Build(
            List<DwgShape> shapes,
            Vector2 centerDwg,
            float unitsToMeters,
            float lineHalfWidth,
            float groundY)
        {
            var byLayer = new Dictionary<string, List<DwgShape>>();
            foreach (var shape in shapes)
            {
                // Open shapes need two points. A closed one-point shape passes and yields one
                // zero-length segment, drawn as a collapsed quad.
                if (shape.Points.Count < 2 && !shape.IsClosed) continue;
                if (shape.Points.Count < 1) continue;

                // Shapes with a null layer share one bucket, whose key also ends up in the mesh
                // name.
                string key = shape.LayerName ?? "(no layer)";
                if (!byLayer.TryGetValue(key, out var bucket))
                {
                    bucket = new List<DwgShape>();
                    byLayer[key] = bucket;
                }
                bucket.Add(shape);
            }

            var result = new List<DwgLayerMesh>(byLayer.Count);

            foreach (var kvp in byLayer)
            {
                int totalSegments = 0;
                foreach (var shape in kvp.Value)
                {
                    int n = shape.Points.Count;
                    // Closed shapes add a wrap-around segment from the last point to the first, so
                    // 4 points give 4 segments when closed and 3 when open.
                    totalSegments += shape.IsClosed ? n : System.Math.Max(0, n - 1);
                }
                if (totalSegments == 0) continue;

                // These counts must match the fill loop exactly, since the arrays are written by
                // running offsets and never resized.
                int vertCount = totalSegments * 4;
                int triIndexCount = totalSegments * 6;

                var verts = new Vector3[vertCount];
                var colors = new Color32[vertCount];
                var indices = new int[triIndexCount];
                int vo = 0;
                int to = 0;

                foreach (var shape in kvp.Value)
                {
                    var pts = shape.Points;
                    int segCount = shape.IsClosed ? pts.Count : pts.Count - 1;
                    Color32 c = shape.Color;

                    for (int i = 0; i < segCount; i++)
                    {
                        Vector2 aDwg = pts[i];
                        Vector2 bDwg = pts[(i + 1) % pts.Count];

                        // DWG X maps to world X and DWG Y maps to world Z, relative to centerDwg.
                        // For example, (1500, 500) with center (1000, 0) and factor 0.001 lands at
                        // x 0.5, z 0.5.
                        float x0 = (aDwg.x - centerDwg.x) * unitsToMeters;
                        float z0 = (aDwg.y - centerDwg.y) * unitsToMeters;
                        float x1 = (bDwg.x - centerDwg.x) * unitsToMeters;
                        float z1 = (bDwg.y - centerDwg.y) * unitsToMeters;

                        float dx = x1 - x0, dz = z1 - z0;
                        float len = Mathf.Sqrt(dx * dx + dz * dz);
                        // Near-zero segments collapse to a single point, which avoids dividing by
                        // len; four vertices are still written so the index offsets stay aligned.
                        if (len < 1e-7f)
                        {
                            var p0 = new Vector3(x0, groundY, z0);
                            verts[vo + 0] = p0;
                            verts[vo + 1] = p0;
                            verts[vo + 2] = p0;
                            verts[vo + 3] = p0;
                        }
                        else
                        {
                            // Uses the unit perpendicular (-dz, dx) scaled by the half-width. A
                            // segment along +X with half-width 0.05 gets offset (0, 0.05), giving
                            // a 0.1 m wide quad.
                            float px = -dz / len * lineHalfWidth;
                            float pz = dx / len * lineHalfWidth;

                            verts[vo + 0] = new Vector3(x0 + px, groundY, z0 + pz);
                            verts[vo + 1] = new Vector3(x0 - px, groundY, z0 - pz);
                            verts[vo + 2] = new Vector3(x1 + px, groundY, z1 + pz);
                            verts[vo + 3] = new Vector3(x1 - px, groundY, z1 - pz);
                        }

                        colors[vo + 0] = c;
                        colors[vo + 1] = c;
                        colors[vo + 2] = c;
                        colors[vo + 3] = c;

                        // Triangles (0,2,1) and (1,2,3) split the quad along the diagonal between
                        // vertices 1 and 2.
                        indices[to + 0] = vo + 0;
                        indices[to + 1] = vo + 2;
                        indices[to + 2] = vo + 1;
                        indices[to + 3] = vo + 1;
                        indices[to + 4] = vo + 2;
                        indices[to + 5] = vo + 3;

                        vo += 4;
                        to += 6;
                    }
                }

                var mesh = new Mesh();
                mesh.name = "DwgLayer_" + kvp.Key;
                if (vertCount > 65535)
                    mesh.indexFormat = IndexFormat.UInt32;
                mesh.SetVertices(verts);
                mesh.SetColors(colors);
                mesh.SetTriangles(indices, 0);
                mesh.RecalculateBounds();

                result.Add(new DwgLayerMesh
                {
                    LayerName = kvp.Key,
                    Mesh = mesh,
                    OriginalColors = colors,
                });
            }

            return result;
        }
    }
}
