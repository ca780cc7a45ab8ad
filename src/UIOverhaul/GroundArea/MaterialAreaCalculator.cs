/*
 * Measures ground area per material in two ways. Gross adds up each visible, closed area's own
 * polygon. Net credits each area only with the part that areas above it do not already cover.
 * GetAreasInZOrder filters the areas and orders them top-down. The loop then grows a Clipper2
 * union of everything processed so far. Each area's net share is its polygon minus that union,
 * measured by PathsAreaShoelace. The area of the final union is the total net, so overlaps count
 * once.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// Calculates area per material type, deduplicating overlaps using
    /// Z-order (draw stack) — the topmost area is kept, lower ones are
    /// clipped by the accumulated union.
    /// </summary>
    public static class MaterialAreaCalculator
    {
        // Clipper2 double precision: 8 = 10^-8 = 100nm accuracy,
        // effectively lossless at real-world scales.
        private const int ClipperPrecision = 8;

        /// <summary>
        /// Example: area A (10 m², processed first) overlaps 4 m² of area B (10 m²) of the same
        /// material. A adds 10 to net and becomes the covered union. B adds 10 − 4 = 6. Gross is 20
        /// and net is 16, and the total net (the union's area) is also 16.
        /// </summary>
        public static AreaSummary Calculate(IReadOnlyList<GroundArea> areas)
        {
            if (areas == null || areas.Count == 0)
                return AreaSummary.Empty;

            var orderedAreas = GetAreasInZOrder(areas);

            // The filter may drop every area as hidden, open or degenerate, and that case also
            // yields the empty summary.
            if (orderedAreas.Count == 0)
                return AreaSummary.Empty;

            // Per-material gross sums and deduplicated sums.
            var gross = new Dictionary<GroundMaterialType, float>();
            var net = new Dictionary<GroundMaterialType, float>();
            var counts = new Dictionary<GroundMaterialType, int>();

            // Accumulated union of all processed (higher) areas.
            PathsD covered = new PathsD();

            foreach (var area in orderedAreas)
            {
                GroundMaterialType mat = area.MaterialType;
                // Gross uses the area's own measurement, so overlaps are counted in full here.
                float geo = area.CalculateArea();

                if (!gross.ContainsKey(mat))
                {
                    gross[mat] = 0f;
                    net[mat] = 0f;
                    counts[mat] = 0;
                }

                gross[mat] += geo;
                counts[mat]++;

                // Polygon → PathsD
                var subject = new PathsD { ToPathD(area.SampledPoints) };

                // contribution = subject MINUS covered
                PathsD contrib = Clipper.Difference(subject, covered, FillRule.NonZero, ClipperPrecision);
                // Each area is differenced against the union before it is added to it. Doing the
                // union first would make every contribution empty.
                net[mat] += PathsAreaShoelace(contrib);

                // covered = covered UNION subject
                covered = Clipper.Union(covered, subject, FillRule.NonZero, ClipperPrecision);
            }

            // Build per-material results sorted by enum order.
            var materials = new List<MaterialAreaResult>();
            float totalGross = 0f;

            // Walking the fixed material list instead of the dictionaries gives a stable order.
            // Materials with no areas are skipped, so Materials can be shorter than that list.
            foreach (GroundMaterialType kind in System.Enum.GetValues(typeof(GroundMaterialType)))
            {
                if (!counts.TryGetValue(kind, out int cnt))
                    continue;

                float g = gross[kind];
                float n = net[kind];
                materials.Add(new MaterialAreaResult(kind, g, n, cnt));
                totalGross += g;
            }

            float totalNet = PathsAreaShoelace(covered);

            return new AreaSummary(materials.ToArray(), totalGross, totalNet);
        }

        /// <summary>
        /// Returns open areas in the same depth-first order as LayerTree,
        /// guaranteeing the Z-filter matches what the user sees in the Layer
        /// tab. Falls back to active+close order if LayerManager is unavailable.
        /// </summary>
        private static List<GroundArea> GetAreasInZOrder(IReadOnlyList<GroundArea> areas)
        {
            // The set drops duplicate references and lets the layer walk below claim each area
            // once.
            var filtered = new HashSet<GroundArea>();
            foreach (var a in areas)
            {
                if (a == null) continue;
                // Hidden areas, open (unclosed) areas and areas with fewer than three points have
                // no measurable surface, so they are left out.
                if (!a.gameObject.activeInHierarchy || !a.IsVisible) continue;
                if (a.IsOpen) continue;
                if (a.SampledPoints.Count < 3) continue;
                filtered.Add(a);
            }

            if (filtered.Count == 0)
                return new List<GroundArea>();

            var result = new List<GroundArea>();

            // Depth-first traversal of LayerTree → matches Layer tab Z-order.
            if (UIOverhaul.Layers.LayerManager.Instance != null)
            {
                foreach (var item in UIOverhaul.Layers.LayerManager.Instance.DepthFirstTraversal())
                {
                    if (item.NodeType != UIOverhaul.UI.Shell.LayerNodeType.Area)
                        continue;

                    GroundArea ga = item.AreaRef;
                    if (ga == null || !filtered.Contains(ga))
                        continue;

                    result.Add(ga);
                    // Claimed areas are removed so that only areas the layer tree did not list
                    // remain; these are appended afterwards in set order.
                    filtered.Remove(ga);
                }
            }

            // Areas not yet in LayerTree (just created, tree hasn't refreshed).
            foreach (var a in filtered)
                result.Add(a);

            return result;
        }

        /// <summary>
        /// Shoelace area of a PathsD, summed over all paths (respects clipper2-c#
        /// hole orientation). Returns the absolute value.
        /// </summary>
        private static float PathsAreaShoelace(PathsD paths)
        {
            float sum = 0f;
            foreach (var path in paths)
            {
                var pts = new List<Vector2>(path.Count);
                for (int i = 0; i < path.Count; i++)
                    pts.Add(new Vector2((float)path[i].x, (float)path[i].y));

                // Clipper2 returns holes wound opposite to their outer paths, so summing signed
                // areas subtracts the holes before the absolute value is taken.
                sum += PolygonTriangulator.SignedArea(pts);
            }

            return Mathf.Abs(sum);
        }

        /// <summary>
        /// Copies the sampled points into Clipper2's double-precision path type without closing or
        /// reordering them.
        /// </summary>
        private static PathD ToPathD(IReadOnlyList<Vector2> points)
        {
            var path = new PathD(points.Count);
            for (int i = 0; i < points.Count; i++)
                path.Add(new PointD(points[i].x, points[i].y));

            return path;
        }
    }
}
