/*
 * Reads a DWG file through DwgParser.Parse and takes the largest closed shape on the layer named
 * by SafezoneLayer as the safezone polygon. It then finds model bounds, first from the longest
 * horizontal and vertical dimensions and, only if that fails, from the remaining shapes' points
 * with percentile trimming. The raw millimetre polygon and those bounds are written to a version-2
 * JSON string. The polygon is also returned recentred on the bounds' midpoint, or on the vertex
 * average when there are no bounds, and scaled by 0.001.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UIOverhaul.DwgImport;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Extracts safezone/keepout polygons from AutoCAD DWG files.
    /// Uses DwgParser.Parse() to extract all entities, then filters
    /// for closed polylines on Layer "0" — matching the safezone block convention.
    ///
    /// Also extracts:
    /// - Full model geometry bounding box (non-safezone entities) from DWG
    /// - Dimension bounding box from DWG dimensions, preferred as the alignment
    ///   reference when available, since the safezone may be offset from the actual model
    ///
    /// Coordinates are in millimeters (AutoCAD native), converted to meters (Unity convention)
    /// on output.
    /// </summary>
    public static class DwgSafezoneParser
    {
        /// <summary>
        /// Shapes are matched by exact string equality on this name. Shapes on other layers can
        /// never become the safezone, but they still feed the fallback bounds.
        /// </summary>
        private const string SafezoneLayer = "0";

        /// <summary>
        /// Parse a DWG file and extract the safezone polygon and model bounds.
        /// Finds the largest closed polyline on Layer "0" as the safezone.
        /// Model bounds come from the dimensions, or else from all non-safezone geometry.
        /// </summary>
        public static bool TryParse(string dwgPath, out List<Vector2> polygon, out string json)
        {
            // Both outs are set to null first, so every false return leaves them null.
            polygon = null;
            json = null;

            DwgData dwg = DwgParser.Parse(dwgPath);
            if (dwg == null)
                return false;

            Debug.Log($"[DwgSafezoneParser] Parsed DWG: {dwg.Shapes.Count} shapes, " +
                      $"{dwg.Dimensions.Count} dimensions, version {dwg.Version}");

            // Only 4 and 0 pass without a warning. Any other value just logs a warning, and
            // parsing continues with coordinates treated as millimetres.
            if (dwg.InsUnits != 4 && dwg.InsUnits != 0)
            {
                Debug.LogWarning($"[DwgSafezoneParser] DWG units={dwg.InsUnits} (not mm). " +
                                 "Safezone coordinates may be incorrect.");
            }

            // Find the safezone: largest closed polyline on Layer "0"
            DwgShape bestShape = null;
            // Because maxArea starts at 0 and the comparison is strict, a zero-area shape (for
            // example, collinear points) is never chosen, and on equal areas the earlier shape
            // wins.
            double maxArea = 0;

            foreach (var shape in dwg.Shapes)
            {
                if (shape.LayerName != SafezoneLayer)
                    continue;
                if (!shape.IsClosed || shape.Points.Count < 3)
                    continue;

                // The shoelace sign depends on vertex order, so Abs makes clockwise and
                // counter-clockwise shapes comparable.
                double area = Math.Abs(ShoelaceArea(shape.Points));
                if (area > maxArea)
                {
                    maxArea = area;
                    bestShape = shape;
                }
            }

            if (bestShape == null)
            {
                Debug.LogWarning($"[DwgSafezoneParser] No closed entity found on Layer '{SafezoneLayer}'");
                return false;
            }

            List<Vector2> mmPts = bestShape.Points;
            Debug.Log($"[DwgSafezoneParser] Safezone polygon: {mmPts.Count} vertices " +
                      $"({bestShape.EntityType})");

            if (mmPts.Count < 3)
            {
                Debug.LogWarning($"[DwgSafezoneParser] Polygon has fewer than 3 points");
                return false;
            }

            // Extract model bounds (dimensions first, then everything that isn't the safezone)
            Vector2 modelMinMm, modelMaxMm;
            // When the dimensions yield bounds, the entity scan below is skipped entirely.
            bool hasModelBounds = ExtractDimensionBounds(dwg, out modelMinMm, out modelMaxMm);

            if (!hasModelBounds)
            {
                hasModelBounds = ComputeModelBounds(dwg, bestShape, out modelMinMm, out modelMaxMm);
                if (hasModelBounds)
                    Debug.Log("[DwgSafezoneParser] No dimension bounds, using percentile-filtered entity bounds");
            }

            if (hasModelBounds)
            {
                Vector2 modelSizeM = (modelMaxMm - modelMinMm) * 0.001f;
                Debug.Log("[DwgSafezoneParser] Model geometry bounds: " +
                          $"({modelMinMm.x:F1}, {modelMinMm.y:F1}) to ({modelMaxMm.x:F1}, {modelMaxMm.y:F1}) mm, " +
                          $"size: {modelSizeM.x:F2} x {modelSizeM.y:F2} m");
            }
            else
            {
                Debug.Log("[DwgSafezoneParser] No model geometry found in DWG");
            }

            // Build v2 JSON
            Vector2? boundsMin = hasModelBounds ? modelMinMm : (Vector2?)null;
            Vector2? boundsMax = hasModelBounds ? modelMaxMm : (Vector2?)null;
            json = BuildJsonV2(mmPts, boundsMin, boundsMax);

            // Output polygon centered at origin and converted to meters
            Vector2 centerMm = hasModelBounds ? (modelMinMm + modelMaxMm) * 0.5f : ComputeCentroid(mmPts);
            polygon = new List<Vector2>(mmPts.Count);
            foreach (var p in mmPts)
                polygon.Add((p - centerMm) * 0.001f);

            Debug.Log($"[DwgSafezoneParser] Output: {mmPts.Count} vertices, v2 JSON with model bounds");
            return true;
        }

        /// <summary>
        /// Extract bounding box from the dimensions in the DWG.
        /// Uses the longest horizontal and the longest vertical dimension to approximate the model bounds.
        /// </summary>
        private static bool ExtractDimensionBounds(DwgData data, out Vector2 boundsMin, out Vector2 boundsMax)
        {
            // Both outs are zeroed so that a false return leaves them at zero.
            boundsMin = boundsMax = Vector2.zero;

            // Find the outer-most horizontal dimension (longest)
            // and outer-most vertical dimension (longest)
            DwgDimension outerH = null;
            DwgDimension outerV = null;
            double maxH = 0;
            double maxV = 0;

            foreach (var dim in data.Dimensions)
            {
                double angleDeg = dim.RotationRad * Mathf.Rad2Deg;
                // The double modulo maps any angle into [0,360), including negative ones. Example:
                // −90° gives −90 % 360 = −90, +360 = 270, % 360 = 270, which counts as vertical.
                angleDeg = ((angleDeg % 360) + 360) % 360;

                // Horizontal means strictly within 10° of 0° or 180°, and vertical means strictly
                // within 10° of 90° or 270°. Any other angle, including exactly 10°, is ignored.
                bool isH = (angleDeg < 10) || (angleDeg > 170 && angleDeg < 190) || (angleDeg > 350);
                bool isV = (angleDeg > 80 && angleDeg < 100) || (angleDeg > 260 && angleDeg < 280);

                // Only the longest dimension of each orientation is kept. A measurement of zero or
                // less never qualifies because both maxima start at 0.
                if (isH && dim.Measurement > maxH)
                {
                    outerH = dim;
                    maxH = dim.Measurement;
                }
                else if (isV && dim.Measurement > maxV)
                {
                    outerV = dim;
                    maxV = dim.Measurement;
                }
            }

            // Both orientations are required. One axis alone gives no bounds, and the caller falls
            // back to ComputeModelBounds.
            if (outerH == null || outerV == null)
            {
                Debug.Log($"[DwgSafezoneParser] Dimension bounds: " +
                          $"H={outerH != null}, V={outerV != null} — insufficient for bounds");
                return false;
            }

            // The x range comes only from the horizontal dimension's two points and the y range
            // only from the vertical one's. The other coordinate of each is not used.
            double xMin = Math.Min(outerH.FirstPoint.x, outerH.SecondPoint.x);
            double xMax = Math.Max(outerH.FirstPoint.x, outerH.SecondPoint.x);
            double yMin = Math.Min(outerV.FirstPoint.y, outerV.SecondPoint.y);
            double yMax = Math.Max(outerV.FirstPoint.y, outerV.SecondPoint.y);

            boundsMin = new Vector2((float)xMin, (float)yMin);
            boundsMax = new Vector2((float)xMax, (float)yMax);

            Debug.Log($"[DwgSafezoneParser] Dimension bounds: " +
                      $"({xMin:F1}, {yMin:F1}) to ({xMax:F1}, {yMax:F1}) mm, " +
                      $"size: {(xMax - xMin) * 0.001:F2} x {(yMax - yMin) * 0.001:F2} m " +
                      $"(H={maxH * 0.001:F2}m, V={maxV * 0.001:F2}m)");
            return true;
        }

        /// <summary>
        /// Compute model bounds from all DWG geometry, excluding the safezone shape.
        /// Uses percentile filtering (P01–P99) to discard text/callout outliers.
        /// </summary>
        private static bool ComputeModelBounds(DwgData data, DwgShape excludeShape,
                                                out Vector2 boundsMin, out Vector2 boundsMax)
        {
            List<double> allXs = new List<double>();
            List<double> allYs = new List<double>();

            foreach (var shape in data.Shapes)
            {
                // The exclusion is by reference to the chosen safezone shape. Other closed shapes
                // on the safezone layer still contribute points here.
                if (shape == excludeShape)
                    continue;
                foreach (var pt in shape.Points)
                {
                    allXs.Add(pt.x);
                    allYs.Add(pt.y);
                }
            }

            if (allXs.Count == 0)
            {
                boundsMin = boundsMax = Vector2.zero;
                return false;
            }

            // Compute percentile bounds (P01–P99)
            allXs.Sort();
            allYs.Sort();

            int n = allXs.Count;
            double rawMinX = allXs[0];
            double rawMaxX = allXs[n - 1];
            double rawMinY = allYs[0];
            double rawMaxY = allYs[n - 1];
            double rawW = rawMaxX - rawMinX;
            double rawH = rawMaxY - rawMinY;

            // Example: n = 250 gives lo = 2 and hi = 247. For n ≤ 100, lo ≤ 1 and hi is n−1, so
            // the upper end is never trimmed until n exceeds 100.
            int lo = Math.Max(0, (int)(n * 0.01));
            int hi = Math.Min(n - 1, (int)(n * 0.99));

            double trimMinX = allXs[lo];
            double trimMaxX = allXs[hi];
            double trimMinY = allYs[lo];
            double trimMaxY = allYs[hi];
            double trimW = trimMaxX - trimMinX;
            double trimH = trimMaxY - trimMinY;

            // Use trimmed bounds if the trim changes the result meaningfully
            if ((trimW > 1.0 && rawW > trimW * 2.0) || (trimH > 1.0 && rawH > trimH * 2.0))
            {
                boundsMin = new Vector2((float)trimMinX, (float)trimMinY);
                boundsMax = new Vector2((float)trimMaxX, (float)trimMaxY);
                Debug.Log($"[DwgSafezoneParser] Outlier filtering: raw size " +
                          $"{rawW * 0.001:F1}x{rawH * 0.001:F1}m → " +
                          $"trimmed to {trimW * 0.001:F1}x{trimH * 0.001:F1}m");
            }
            else
            {
                boundsMin = new Vector2((float)rawMinX, (float)rawMinY);
                boundsMax = new Vector2((float)rawMaxX, (float)rawMaxY);
            }

            Debug.Log($"[DwgSafezoneParser] Model bounds computed from {n} geometry samples");
            return true;
        }

        /// <summary>
        /// This is the plain average of the vertices, not an area centroid. TryParse only calls it
        /// with three or more points.
        /// </summary>
        private static Vector2 ComputeCentroid(List<Vector2> points)
        {
            Vector2 sum = Vector2.zero;
            foreach (var p in points)
                sum += p;
            return sum / points.Count;
        }

        /// <summary>
        /// This returns a signed area. Example: the square (0,0),(10,0),(10,10),(0,10) gives terms
        /// 0, 0, −200 and 0, so the result is −100. Fewer than three points return 0.
        /// </summary>
        private static double ShoelaceArea(List<Vector2> points)
        {
            int n = points.Count;
            if (n < 3)
                return 0;
            double area = 0;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                area += ((double)points[j].x + points[i].x) * ((double)points[j].y - points[i].y);
            }
            return area * 0.5;
        }

        private static string BuildJsonV2(List<Vector2> polygonMm,
                                          Vector2? modelBoundsMin,
                                          Vector2? modelBoundsMax)
        {
            // The invariant culture keeps '.' as the decimal separator whatever the system locale,
            // so the numbers stay valid JSON. F4 writes four decimals.
            CultureInfo inv = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"version\": 2,");

            // Safezone polygon
            sb.AppendLine("  \"polygonMm\": [");
            for (int i = 0; i < polygonMm.Count; i++)
            {
                Vector2 p = polygonMm[i];
                // The last vertex gets no trailing comma, keeping the array valid JSON.
                string comma = i < polygonMm.Count - 1 ? "," : "";
                sb.AppendLine($"    [{p.x.ToString("F4", inv)}, {p.y.ToString("F4", inv)}]{comma}");
            }
            sb.AppendLine("  ],");

            // Model geometry bounds
            if (modelBoundsMin.HasValue && modelBoundsMax.HasValue)
            {
                Vector2 bMin = modelBoundsMin.Value;
                Vector2 bMax = modelBoundsMax.Value;
                // The min line ends with a comma and the max line does not, because the max field
                // is the object's last member in both branches.
                sb.AppendLine($"  \"modelBoundsMinMm\": [{bMin.x.ToString("F4", inv)}, {bMin.y.ToString("F4", inv)}],");
                sb.AppendLine($"  \"modelBoundsMaxMm\": [{bMax.x.ToString("F4", inv)}, {bMax.y.ToString("F4", inv)}]");
            }
            else
            {
                sb.AppendLine("  \"modelBoundsMinMm\": null,");
                sb.AppendLine("  \"modelBoundsMaxMm\": null");
            }

            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
