using System.Collections.Generic;
using UnityEngine;
using Clipper2Lib;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Aligns a safezone polygon extracted from a DWG file to match the loaded Unity model.
    ///
    /// Strategy:
    /// 1. Compute DWG model size (from model bounds, mm → m)
    /// 2. Compute Unity model local bounds relative to model position
    /// 3. Compare aspect ratios to choose between the 0°/180° and 90°/270° rotation pairs
    /// 4. Pick the rotation of the pair whose margin (polygon area outside the model) has its centroid closest to the origin
    /// 5. Center-align based on physical dimensions (scale = 1.0)
    /// </summary>
    public static class SafezoneAligner
    {
        /// <summary>
        /// Transform a DWG safezone polygon so it matches the loaded Unity model's bounds.
        /// </summary>
        /// <param name="polygonMm">Raw safezone polygon in DWG millimeters</param>
        /// <param name="dwgModelMinMm">DWG model bounding box min (mm)</param>
        /// <param name="dwgModelMaxMm">DWG model bounding box max (mm)</param>
        /// <param name="unityBounds">Loaded model's Unity world-space bounds</param>
        /// <param name="modelPosition">Unity model transform.position</param>
        /// <returns>Aligned polygon in Unity local coordinates (Y→Z)</returns>
        public static List<Vector2> Align(
            List<Vector2> polygonMm,
            Vector2 dwgModelMinMm,
            Vector2 dwgModelMaxMm,
            Bounds unityBounds,
            Vector3 modelPosition)
        {
            // --- Step 1: Compute DWG model size and center from model bounds ---
            Vector2 dwgCenterMm = (dwgModelMinMm + dwgModelMaxMm) * 0.5f;
            Vector2 dwgSizeM = (dwgModelMaxMm - dwgModelMinMm) * 0.001f;

            // --- Step 2: Compute Unity model local bounds ---
            Vector2 unityMin = new Vector2(unityBounds.min.x - modelPosition.x,
                                           unityBounds.min.z - modelPosition.z);
            Vector2 unityMax = new Vector2(unityBounds.max.x - modelPosition.x,
                                           unityBounds.max.z - modelPosition.z);
            Vector2 unityCenter = (unityMin + unityMax) * 0.5f;
            Vector2 unitySize = unityMax - unityMin;

            Debug.Log($"[SafezoneAligner] DWG model size: {dwgSizeM.x:F2} x {dwgSizeM.y:F2} m, " +
                      $"Unity model size: {unitySize.x:F2} x {unitySize.y:F2} m");

            // --- Step 3: Guard against degenerate sizes ---
            if (dwgSizeM.x < 0.01f || dwgSizeM.y < 0.01f || unitySize.x < 0.01f || unitySize.y < 0.01f)
            {
                Debug.LogWarning("[SafezoneAligner] Degenerate bounding box, falling back to simple centering");
                return FallbackCenter(polygonMm, dwgCenterMm);
            }

            // --- Step 4: Compute aspect ratio mismatch for 0° and 90° ---
            float aspectError0 = AspectError(dwgSizeM.x, dwgSizeM.y, unitySize.x, unitySize.y);
            float aspectError90 = AspectError(dwgSizeM.y, dwgSizeM.x, unitySize.x, unitySize.y);

            bool use90 = aspectError90 < aspectError0;
            float aspectError = use90 ? aspectError90 : aspectError0;

            Debug.Log($"[SafezoneAligner] Aspect error: no-swap={aspectError0:F3}, swap={aspectError90:F3} → " +
                      $"{(use90 ? "90/270°" : "0/180°")}");

            // --- Step 5: Try both rotations ---
            int rot1, rot2;
            if (!use90)
            {
                rot1 = 0;
                rot2 = 180;
            }
            else
            {
                rot1 = 90;
                rot2 = 270;
            }

            // Scale = 1.0 — keep physical dimensions intact.
            // Rotation already fixes the orientation.
            float scale = 1f;
            Debug.Log("[SafezoneAligner] Scale: 1.0 (physical dimensions preserved)");

            List<Vector2> trans1 = TransformPolygon(polygonMm, dwgCenterMm, rot1, scale, unityCenter);
            List<Vector2> trans2 = TransformPolygon(polygonMm, dwgCenterMm, rot2, scale, unityCenter);

            // --- Step 6: Pick rotation by the position of the margin ---
            // The margin is the area inside the safezone but outside the model.
            // Compute it for both rotations and pick the one whose margin centroid
            // lies closer to the origin.

            PathD modelRect = new PathD();
            modelRect.Add(new PointD((double)unityMin.x, (double)unityMin.y));
            modelRect.Add(new PointD((double)unityMax.x, (double)unityMin.y));
            modelRect.Add(new PointD((double)unityMax.x, (double)unityMax.y));
            modelRect.Add(new PointD((double)unityMin.x, (double)unityMax.y));

            // Margin = polygon - model (area in safezone but outside model)
            PathsD poly1 = new PathsD();
            poly1.Add(ToPathD(trans1));
            PathsD model = new PathsD();
            model.Add(modelRect);
            PathsD margin1 = Clipper.Difference(poly1, model, FillRule.NonZero);

            PathsD poly2 = new PathsD();
            poly2.Add(ToPathD(trans2));
            PathsD model2 = new PathsD();
            model2.Add(modelRect);
            PathsD margin2 = Clipper.Difference(poly2, model2, FillRule.NonZero);

            // Compute centroid of the margin region for direction check
            Vector2 margin1Centroid = ComputeMarginCentroid(margin1);
            Vector2 margin2Centroid = ComputeMarginCentroid(margin2);

            float dist1 = margin1Centroid.magnitude;
            float dist2 = margin2Centroid.magnitude;

            // Pick the rotation whose margin centroid is closer to the origin
            int bestRot;
            List<Vector2> bestTrans;
            if (dist1 <= dist2)
            {
                bestRot = rot1;
                bestTrans = trans1;
            }
            else
            {
                bestRot = rot2;
                bestTrans = trans2;
            }

            Debug.Log($"[SafezoneAligner] Best rotation: {bestRot}°, " +
                      $"margin centroid dist: {rot1}°={dist1:F3}m, {rot2}°={dist2:F3}m, " +
                      $"error: {aspectError * 100:F1}%");

            // --- Step 7: Log bounds of the chosen transform ---
            float xMin = float.MaxValue, yMin = float.MaxValue;
            float xMax = float.MinValue, yMax = float.MinValue;
            foreach (var p in bestTrans)
            {
                if (p.x < xMin) xMin = p.x;
                if (p.x > xMax) xMax = p.x;
                if (p.y < yMin) yMin = p.y;
                if (p.y > yMax) yMax = p.y;
            }

            Debug.Log($"[SafezoneAligner] Aligned polygon bounds: " +
                      $"({xMin:F2}, {yMin:F2}) to ({xMax:F2}, {yMax:F2}), " +
                      $"Unity model local bounds: ({unityMin.x:F2}, {unityMin.y:F2}) to ({unityMax.x:F2}, {unityMax.y:F2})");

            return bestTrans;
        }

        /// <summary>
        /// Compute the weighted centroid of a clipper margin result (area inside safezone but
        /// outside model). Each component polygon is weighted by its area.
        /// </summary>
        private static Vector2 ComputeMarginCentroid(PathsD paths)
        {
            double totalArea = 0;
            double weightedX = 0, weightedY = 0;
            if (paths == null) return Vector2.zero;
            foreach (var path in paths)
            {
                if (path.Count < 3) continue;
                double area = System.Math.Abs(Clipper.Area(path));
                if (area < 1e-10) continue;
                var c = PolygonCentroid(path);
                weightedX += c.x * area;
                weightedY += c.y * area;
                totalArea += area;
            }
            if (totalArea < 1e-10) return Vector2.zero;
            return new Vector2((float)(weightedX / totalArea), (float)(weightedY / totalArea));
        }

        /// <summary>
        /// Area centroid of a single polygon.
        /// </summary>
        private static Vector2 PolygonCentroid(PathD path)
        {
            double cx = 0, cy = 0, signedArea = 0;
            int n = path.Count;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double cross = path[i].x * path[j].y - path[j].x * path[i].y;
                signedArea += cross;
                cx += (path[i].x + path[j].x) * cross;
                cy += (path[i].y + path[j].y) * cross;
            }
            signedArea *= 0.5;
            if (System.Math.Abs(signedArea) < 1e-10)
                return Vector2.zero;
            double factor = 1.0 / (6.0 * signedArea);
            return new Vector2((float)(cx * factor), (float)(cy * factor));
        }

        private static float AspectError(float dwgW, float dwgH, float uW, float uH)
        {
            float sx = uW / dwgW;
            float sy = uH / dwgH;
            return Mathf.Abs(sx - sy) / Mathf.Max(sx, sy);
        }

        /// <summary>
        /// Rotate, scale, and translate a polygon so the DWG center aligns with the target center.
        /// </summary>
        private static List<Vector2> TransformPolygon(
            List<Vector2> polygonMm,
            Vector2 dwgCenter,
            int angleDeg,
            float scale,
            Vector2 unityCenter)
        {
            float rad = angleDeg * Mathf.Deg2Rad;
            float cosA = Mathf.Cos(rad);
            float sinA = Mathf.Sin(rad);

            List<Vector2> result = new List<Vector2>(polygonMm.Count);
            foreach (var p in polygonMm)
            {
                float x = (p.x - dwgCenter.x) * 0.001f;
                float y = (p.y - dwgCenter.y) * 0.001f;

                float rx = x * cosA - y * sinA;
                float ry = x * sinA + y * cosA;

                rx *= scale;
                ry *= scale;

                rx += unityCenter.x;
                ry += unityCenter.y;

                result.Add(new Vector2(rx, ry));
            }
            return result;
        }

        private static PathD ToPathD(List<Vector2> polygon)
        {
            PathD path = new PathD(polygon.Count);
            foreach (var p in polygon)
                path.Add(new PointD((double)p.x, (double)p.y));
            return path;
        }

        /// <summary>
        /// Fallback: simple centering without scale/rotation.
        /// </summary>
        private static List<Vector2> FallbackCenter(List<Vector2> polygonMm, Vector2 centerMm)
        {
            List<Vector2> result = new List<Vector2>(polygonMm.Count);
            foreach (var p in polygonMm)
            {
                Vector2 centered = p - centerMm;
                result.Add(centered * 0.001f);
            }
            return result;
        }
    }
}
