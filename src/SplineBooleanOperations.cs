/*
 * Computes 2D boolean combinations and offsets of Unity spline shapes by flattening them to
 * polygons in the world XZ plane, running them through Clipper2, and rebuilding closed Bezier
 * splines from the output. PerformBooleanOperation samples both input containers into scaled
 * PathsD and clips them with an even-odd fill rule. It then hands the polygons to a rebuild step
 * that simplifies each one with Douglas-Peucker and gives every knot a mirrored tangent sized from
 * its neighbouring segments. OffsetSpline follows the same sample-and-rebuild route but goes
 * through the integer ClipperOffset. Coordinates stay multiplied by scale from sampling until
 * rebuilding, so each step that reads or writes them must use the same factor.
 */
using UnityEngine;
using UnityEngine.Splines;
using Clipper2Lib;
using Unity.Mathematics;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Polygon-based boolean operations for Unity splines using Clipper2.
/// This version works specifically with 2D shapes in the XZ plane ignoring Y as up axis
/// </summary>
public class SplineBooleanOperations : MonoBehaviour
{
    [Header("Spline Containers")]
    [SerializeField] private SplineContainer splineA;
    /// <summary>
    /// splineA is added as the Clipper subject and splineB as the clip, so Difference yields A
    /// minus B; if either is unassigned, PerformBooleanOperation logs an error and stops.
    /// </summary>
    [SerializeField] private SplineContainer splineB;
    
    [Header("Operation Settings")]
    [SerializeField] private BooleanOperation operation = BooleanOperation.Union;
    /// <summary>
    /// Number of samples taken per Bezier curve; a closed spline with 4 knots yields 4 × 100 = 400
    /// polygon points before simplification.
    /// </summary>
    [SerializeField] private int splineResolution = 100;
    /// <summary>
    /// Multiplier applied to world X and Z before clipping and divided out on rebuild, so a world X
    /// of 1.234 becomes 1234. The same factor also scales the duplicate-point threshold, the
    /// simplification tolerance and the offset distance.
    /// </summary>
    [SerializeField] private float scale = 1000f; // Clipper2 works with integers, scale for precision
    
    [Header("Result")]
    [SerializeField] private SplineContainer resultSpline;
    
    /// <summary>
    /// Given in world units and multiplied by scale before use, so 0.1 lets vertices within 0.1
    /// world units of the simplified outline be dropped.
    /// </summary>
    [SerializeField] private float simplificationTolerance = 0.1f; // Tolerance for path simplification

    /// <summary>
    /// Maps one to one onto Clipper2's ClipType through GetClipType.
    /// </summary>
    public enum BooleanOperation
    {
        Union,
        Intersection,
        Difference,
        Xor
    }

    /// <summary>
    /// Both inputs must yield at least one polygon of three or more points before clipping; an
    /// empty Clipper result still runs the rebuild, which clears the result container and leaves it
    /// with no splines.
    /// </summary>
    public void PerformBooleanOperation()
    {
        if (splineA == null || splineB == null)
        {
            Debug.LogError("Both spline containers must be assigned!");
            return;
        }

        // Convert splines to Clipper2 paths (XZ plane)
        PathsD pathsA = SplineToClipperPaths(splineA);
        PathsD pathsB = SplineToClipperPaths(splineB);

        if (pathsA.Count == 0 || pathsB.Count == 0)
        {
            Debug.LogError("No valid paths found in input splines!");
            return;
        }

        // Perform boolean operation using ClipperD with 2 decimal precision
        PathsD result = new PathsD();
        ClipType clipType = GetClipType(operation);

        // ClipperD(2) rounds to two decimal places of the already scaled coordinates, which is
        // 0.00001 world units at scale 1000, and PreserveCollinear false lets Clipper merge the
        // collinear vertices that dense sampling produces.
        ClipperD clipper = new ClipperD(2);
        clipper.PreserveCollinear = false;
        clipper.AddSubject(pathsA);
        clipper.AddClip(pathsB);
        // EvenOdd counts a region as filled when an odd number of edges enclose it, so
        // self-overlapping loops inside one input cancel rather than add up.
        if (!clipper.Execute(clipType, FillRule.EvenOdd, result))
        {
            Debug.LogError("Boolean operation failed!");
            return;
        }
        
        // Convert result back to Unity splines with optimized knots
        CreateOptimizedSplineFromPaths(result);
        Debug.Log($"Boolean operation completed. Result has {result.Count} path(s) with optimized knots.");
    }

    /// <summary>
    /// Convert Unity spline to Clipper2 PathsD (XZ plane)
    /// </summary>
    private PathsD SplineToClipperPaths(SplineContainer container)
    {
        // Each spline in the container becomes its own path, sampled in world space so the
        // container's transform is baked into the X and Z values; world Y is discarded.
        PathsD paths = new PathsD();
        
        foreach (var spline in container.Splines)
        {
            PathD path = new PathD();
            
            for (int k = 0; k < spline.Count; k++)
            {
                // Closed splines sample every curve, including the closing one, at t = 0, 0.01, …
                // 0.99 when splineResolution is 100. Open splines do that for all but the last
                // index, where one sample at t = 0 adds the final knot's position, so four open
                // knots give 3 × 100 + 1 = 301 points.
                int steps = spline.Closed || k < spline.Count - 1 ? splineResolution : 1;
                for (int i = 0; i < steps; i++)
                {
                    // t is divided by splineResolution rather than steps, so the single step for
                    // the last open curve still lands on t = 0.
                    float3 samplePos = CurveUtility.EvaluatePosition(spline.GetCurve(k), i / (float)splineResolution);
                    Vector3 worldPos = container.transform.TransformPoint(samplePos);
                    path.Add(new PointD(worldPos.x * scale, worldPos.z * scale));
                }
            }
            
            if (spline.Closed && path.Count > 0)
            {
                // Drops the last sample when it lies within 0.001 world units (1 scaled unit at
                // scale 1000) of the first, so the closing edge is not degenerate.
                if (Vector2.Distance(new Vector2((float)path[0].x, (float)path[0].y), 
                                     new Vector2((float)path[path.Count-1].x, (float)path[path.Count-1].y)) < 0.001f * scale)
                {
                    path.RemoveAt(path.Count - 1);
                }
            }
            
            // Fewer than three points cannot bound an area, so such splines are skipped. A
            // container whose splines are all skipped returns an empty collection:
            // PerformBooleanOperation then aborts, while OffsetSpline carries on and produces no
            // splines.
            if (path.Count >= 3)
            {
                paths.Add(path);
            }
        }
        
        return paths;
    }

    /// <summary>
    /// Create optimized Unity spline from Clipper2 paths
    /// </summary>
    private void CreateOptimizedSplineFromPaths(PathsD paths)
    {
        // A missing result container is created on a new GameObject and stored in the field, so
        // later calls reuse it.
        if (resultSpline == null)
        {
            GameObject go = new GameObject("Boolean Result Spline");
            resultSpline = go.AddComponent<SplineContainer>();
        }
        
        // Removing from the end keeps the remaining indices valid while the old splines are
        // cleared.
        for (int i = resultSpline.Splines.Count - 1; i >= 0; i--)
        {
            resultSpline.RemoveSplineAt(i);
        }
        
        // Calculate the center position
        Vector3 centerPosition = CalculateCombinedCenter();
        
        // Position and rotate container at the combined center
        resultSpline.transform.position = centerPosition;
        // The container sits at the midpoint of the inputs' knot bounds, rotated halfway between
        // them. Points are converted into this local frame, so apart from the shared height their
        // world positions do not depend on this transform.
        resultSpline.transform.rotation = CalculateCombinedRotation();
        
        foreach (var path in paths)
        {
            // Paths under three points, either from Clipper or after simplification, are skipped,
            // so the result can hold fewer splines than Clipper returned.
            if (path.Count >= 3)
            {
                // Simplify path using Douglas-Peucker algorithm
                PathD simplifiedPath = SimplifyPath(path);
                
                if (simplifiedPath.Count >= 3)
                {
                    Spline spline = new Spline();
                    
                    // Convert points back to world space with the result positioned at the center height
                    for (int i = 0; i < simplifiedPath.Count; i++)
                    {
                        // Every knot gets the same world Y, the averaged bounds-centre height, so
                        // the output is flat even when the inputs sit at different heights.
                        Vector3 worldPoint = new Vector3(
                            (float)simplifiedPath[i].x / scale,
                            centerPosition.y, // Position the result at the center height
                            (float)simplifiedPath[i].y / scale
                        );
                        
                        // Convert to spline's local space
                        Vector3 localPoint = resultSpline.transform.InverseTransformPoint(worldPoint);
                        
                        BezierKnot knot = new BezierKnot(localPoint);
                        
                        // Calculate smooth Bezier tangents for better curvature
                        if (simplifiedPath.Count > 2)
                        {
                            // The tangent is built as a world-space XZ direction and turned into
                            // the container's local frame, so it still follows the outline once
                            // the container rotation is applied.
                            Vector3 tangent = CalculateSmoothTangent(simplifiedPath, i, scale);
                            tangent = resultSpline.transform.InverseTransformDirection(tangent);
                            
                            // Adaptive tangent strength based on local geometry
                            float tangentStrength = CalculateAdaptiveTangentStrength(simplifiedPath, i, scale);
                            
                            // TangentIn is the negated TangentOut, which keeps the curve direction
                            // continuous through every knot.
                            knot.TangentIn = -tangent * tangentStrength;
                            knot.TangentOut = tangent * tangentStrength;
                        }
                        
                        spline.Add(knot);
                    }
                    
                    // Clipper output polygons are closed, so the rebuilt spline is closed to join
                    // the last knot back to the first.
                    spline.Closed = true;
                    resultSpline.AddSpline(spline);
                }
            }
        }
        
    }

    /// <summary>
    /// Simplify path using Douglas-Peucker algorithm
    /// </summary>
    private PathD SimplifyPath(PathD path)
    {
        // Paths of three or fewer points are returned as the same instance, unsimplified.
        if (path.Count <= 3)
            return path;
            
        // Convert to Vector2 for easier computation
        var points = path.Select(p => new Vector2((float)p.x, (float)p.y)).ToList();
        
        // Apply Douglas-Peucker simplification
        var simplified = DouglasPeucker(points, simplificationTolerance * scale);
        
        // Convert back to PathD
        PathD result = new PathD();
        // The recursion always keeps the first and last input points, so the simplified outline
        // starts where the Clipper path started.
        foreach (var point in simplified)
        {
            result.Add(new PointD(point.x, point.y));
        }
        
        return result;
    }

    /// <summary>
    /// Douglas-Peucker line simplification algorithm
    /// </summary>
    private List<Vector2> DouglasPeucker(List<Vector2> points, float tolerance)
    {
        // Returns the input list itself for two or fewer points, which ends the recursion.
        if (points.Count <= 2)
            return points;
            
        // Find the point with the maximum distance
        float maxDistance = 0;
        int maxIndex = 0;
        
        Vector2 start = points[0];
        Vector2 end = points[points.Count - 1];
        
        // Only interior points are tested; the loop finds the one farthest from the chord between
        // the current endpoints.
        for (int i = 1; i < points.Count - 1; i++)
        {
            float distance = PointToLineDistance(points[i], start, end);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                maxIndex = i;
            }
        }
        
        List<Vector2> result = new List<Vector2>();
        
        // Example with tolerance 100: endpoints (0,0) and (1000,0) with interior points (500,30)
        // and (700,250) keep (700,250) as a split point and recurse on both halves. If the
        // farthest point were only 30 away, just the two endpoints would remain.
        if (maxDistance > tolerance)
        {
            // Recursively simplify
            var leftPart = points.GetRange(0, maxIndex + 1);
            // The split point is the last item of the left range and the first of the right, so it
            // appears in both sub-results.
            var rightPart = points.GetRange(maxIndex, points.Count - maxIndex);
            
            var leftResult = DouglasPeucker(leftPart, tolerance);
            var rightResult = DouglasPeucker(rightPart, tolerance);
            
            // Combine results, removing duplicate middle point
            result.AddRange(leftResult.GetRange(0, leftResult.Count - 1));
            // Dropping the last left item before appending the right result keeps that shared
            // split point only once.
            result.AddRange(rightResult);
        }
        else
        {
            result.Add(start);
            result.Add(end);
        }
        
        return result;
    }

    /// <summary>
    /// Calculate perpendicular distance from point to line
    /// </summary>
    private float PointToLineDistance(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
    {
        // Measures distance to the segment, not the infinite line, because the projection is
        // clamped to [0, length]. Start (0,0), end (10,0) and point (15,3) give a projection of
        // 15, clamped to 10, and a distance of about 5.83 to (10,0).
        Vector2 line = lineEnd - lineStart;
        float lineLength = line.magnitude;
        
        // Coincident endpoints have no direction, so plain point distance is used.
        if (lineLength == 0)
            return Vector2.Distance(point, lineStart);
            
        Vector2 unitLine = line / lineLength;
        float projection = Vector2.Dot(point - lineStart, unitLine);
        projection = Mathf.Clamp(projection, 0, lineLength);
        
        Vector2 closestPoint = lineStart + unitLine * projection;
        return Vector2.Distance(point, closestPoint);
    }

    /// <summary>
    /// Calculate smooth tangent direction for better curvature
    /// </summary>
    private Vector3 CalculateSmoothTangent(PathD path, int index, float scale)
    {
        int pathCount = path.Count;
        // Indices wrap because the rebuilt outline is closed, so the first knot's neighbours are
        // the last and second points.
        int prevIndex = (index - 1 + pathCount) % pathCount;
        int nextIndex = (index + 1) % pathCount;
        
        Vector3 prev = new Vector3((float)path[prevIndex].x / scale, 0, (float)path[prevIndex].y / scale);
        Vector3 next = new Vector3((float)path[nextIndex].x / scale, 0, (float)path[nextIndex].y / scale);
        
        // Tangent follows the direction from the previous to the next point
        Vector3 tangent = (next - prev) * 0.5f;
        // Only the direction is returned; its length comes from CalculateAdaptiveTangentStrength.
        // Equal neighbours give a zero vector, which leaves that knot without tangents.
        return tangent.normalized;
    }

    /// <summary>
    /// Calculate adaptive tangent strength based on local geometry
    /// </summary>
    private float CalculateAdaptiveTangentStrength(PathD path, int index, float scale)
    {
        // Same wrapped neighbours as CalculateSmoothTangent, so the tangent direction and strength
        // describe the same pair of segments.
        int pathCount = path.Count;
        int prevIndex = (index - 1 + pathCount) % pathCount;
        int nextIndex = (index + 1) % pathCount;
        
        Vector2 prev = new Vector2((float)path[prevIndex].x / scale, (float)path[prevIndex].y / scale);
        Vector2 current = new Vector2((float)path[index].x / scale, (float)path[index].y / scale);
        Vector2 next = new Vector2((float)path[nextIndex].x / scale, (float)path[nextIndex].y / scale);
        
        float incomingDist = Vector2.Distance(prev, current);
        float outgoingDist = Vector2.Distance(current, next);
        float avgDist = (incomingDist + outgoingDist) * 0.5f;
        
        // Adaptive tangent strength based on segment lengths
        // More conservative multiplier for smaller segments, larger for longer segments
        float tangentStrength = Mathf.Clamp(avgDist * 0.25f, 0.05f, 2.0f);
        
        return tangentStrength;
    }

    private Vector3 CalculateCombinedCenter()
    {
        // Uses knot positions rather than sampled curve points, so curve segments that bulge past
        // their knots do not widen the bounds; an unassigned input contributes Vector3.zero to the
        // average.
        Vector3 centerA = Vector3.zero;
        Vector3 centerB = Vector3.zero;
        
        if (splineA != null)
        {
            Bounds boundsA = GetSplineBounds(splineA);
            centerA = boundsA.center;
        }
        
        if (splineB != null)
        {
            Bounds boundsB = GetSplineBounds(splineB);
            centerB = boundsB.center;
        }
        
        return (centerA + centerB) * 0.5f;
    }
    
    private Quaternion CalculateCombinedRotation()
    {
        if (splineA != null && splineB != null)
        {
            // Slerp at 0.5 gives the rotation halfway along the shortest arc between the two
            // container rotations.
            return Quaternion.Slerp(splineA.transform.rotation, splineB.transform.rotation, 0.5f);
        }
        else if (splineA != null)
        {
            return splineA.transform.rotation;
        }
        else if (splineB != null)
        {
            return splineB.transform.rotation;
        }
        return Quaternion.identity;
    }

    private Bounds GetSplineBounds(SplineContainer container)
    {
        // Bounds starts at the first world-space knot with zero size and grows by encapsulating
        // the rest; a container with no knots returns a default Bounds centred at the origin.
        Bounds bounds = new Bounds();
        bool first = true;
        
        foreach (var spline in container.Splines)
        {
            for (int i = 0; i < spline.Count; i++)
            {
                Vector3 point = container.transform.TransformPoint(spline[i].Position);
                if (first)
                {
                    bounds = new Bounds(point, Vector3.zero);
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(point);
                }
            }
        }
        
        return bounds;
    }

    private ClipType GetClipType(BooleanOperation op)
    {
        switch (op)
        {
            case BooleanOperation.Union: return ClipType.Union;
            case BooleanOperation.Intersection: return ClipType.Intersection;
            case BooleanOperation.Difference: return ClipType.Difference;
            case BooleanOperation.Xor: return ClipType.Xor;
            // Any unlisted value falls back to Union.
            default: return ClipType.Union;
        }
    }

    /// <summary>
    /// Offset a spline inward or outward by a specified distance
    /// </summary>
    /// <param name="inputSpline">Source spline to offset</param>
    /// <param name="offsetDistance">Distance to offset (positive = outward, negative = inward)</param>
    /// <param name="outputSpline">Target container for result (creates new if null)</param>
    public void OffsetSpline(SplineContainer inputSpline, float offsetDistance, SplineContainer outputSpline = null)
    {
        // A null input returns without creating or clearing any output container.
        if (inputSpline == null) return;

        // Convert input spline to Clipper2 paths
        PathsD inputPaths = SplineToClipperPaths(inputSpline);
        
        // Perform offset operation on integer paths
        PathsD offsetPaths = new PathsD();
        
        // Sampled coordinates are already multiplied by scale, so casting to long only truncates
        // the fraction: 1234.56 becomes 1234.
        Paths64 int64Paths = new Paths64();
        foreach (var path in inputPaths)
        {
            Path64 int64Path = new Path64();
            foreach (var point in path)
            {
                int64Path.Add(new Point64((long)point.x, (long)point.y));
            }
            int64Paths.Add(int64Path);
        }
        
        // Arguments are miter limit 2.0, arc tolerance 0.0, preserve collinear false and reverse
        // solution false.
        ClipperOffset clipperOffset = new ClipperOffset(2.0, 0.0, false, false);
        // Round joins smooth the corners as the outline moves, and EndType.Polygon treats every
        // path as closed, including paths sampled from open splines.
        clipperOffset.AddPaths(int64Paths, JoinType.Round, EndType.Polygon);
        
        Paths64 resultPaths = new Paths64();
        // The distance is scaled like the coordinates, so an offset of 0.5 world units becomes a
        // delta of 500 at scale 1000.
        clipperOffset.Execute((long)(offsetDistance * scale), resultPaths);
        
        // Convert result back to PathD
        foreach (var path in resultPaths)
        {
            PathD doublePath = new PathD();
            foreach (var point in path)
            {
                doublePath.Add(new PointD(point.X, point.Y));
            }
            offsetPaths.Add(doublePath);
        }
        
        // Create output container if not provided
        if (outputSpline == null)
        {
            GameObject go = new GameObject("Offset Spline");
            outputSpline = go.AddComponent<SplineContainer>();
        }
        
        // Clear existing splines
        for (int i = outputSpline.Splines.Count - 1; i >= 0; i--)
        {
            // Clearing backward keeps indices valid; a passed-in output container loses any
            // splines it already held.
            outputSpline.RemoveSplineAt(i);
        }
        
        // Convert offset paths back to spline with optimized knots
        CreateOptimizedSplineFromPathsForOffset(offsetPaths, outputSpline, inputSpline);
    }
    
    /// <summary>
    /// Create optimized spline from Clipper2 paths for offset operations (XZ plane)
    /// </summary>
    private void CreateOptimizedSplineFromPathsForOffset(PathsD paths, SplineContainer targetContainer, SplineContainer sourceContainer)
    {
        // Only the height of the source's knot-bounds centre is used; X and Z come from the offset
        // polygons.
        Vector3 centerPosition = GetSplineBounds(sourceContainer).center;
        
        // Position container at the same location as source spline
        targetContainer.transform.position = sourceContainer.transform.position;
        // The output copies the source transform, and points are converted into its local space,
        // so their world positions are unaffected by it.
        targetContainer.transform.rotation = sourceContainer.transform.rotation;
        
        foreach (var path in paths)
        {
            if (path.Count >= 3)
            {
                // Simplify path using Douglas-Peucker algorithm
                PathD simplifiedPath = SimplifyPath(path);
                
                if (simplifiedPath.Count >= 3)
                {
                    Spline spline = new Spline();
                    
                    // Convert points back to world space with shape positioned at the center (XZ plane)
                    for (int i = 0; i < simplifiedPath.Count; i++)
                    {
                        Vector3 worldPoint = new Vector3(
                            (float)simplifiedPath[i].x / scale,
                            centerPosition.y, // Keep Y coordinate from source
                            (float)simplifiedPath[i].y / scale // Note: PointD.y corresponds to world Z
                        );
                        
                        // Convert to spline's local space
                        Vector3 localPoint = targetContainer.transform.InverseTransformPoint(worldPoint);
                        
                        BezierKnot knot = new BezierKnot(localPoint);
                        
                        // Calculate smooth Bezier tangents for better curvature
                        if (simplifiedPath.Count > 2)
                        {
                            Vector3 tangent = CalculateSmoothTangent(simplifiedPath, i, scale);
                            tangent = targetContainer.transform.InverseTransformDirection(tangent);
                            
                            // Adaptive tangent strength based on local geometry
                            float tangentStrength = CalculateAdaptiveTangentStrength(simplifiedPath, i, scale);
                            
                            // Same mirrored tangents as the boolean rebuild, so both operations
                            // produce outlines of the same smoothness.
                            knot.TangentIn = -tangent * tangentStrength;
                            knot.TangentOut = tangent * tangentStrength;
                        }
                        
                        spline.Add(knot);
                    }
                    
                    spline.Closed = true;
                    targetContainer.AddSpline(spline);
                }
            }
        }
        
    }

    // Context menu methods for easy testing
    [ContextMenu("Perform Union")]
    private void TestUnion() { operation = BooleanOperation.Union; PerformBooleanOperation(); }
    
    /// <summary>
    /// Each menu entry stores its operation in the serialized field before running, so the choice
    /// stays set after the call.
    /// </summary>
    [ContextMenu("Perform Intersection")]
    private void TestIntersection() { operation = BooleanOperation.Intersection; PerformBooleanOperation(); }
    
    [ContextMenu("Perform Difference")]
    private void TestDifference() { operation = BooleanOperation.Difference; PerformBooleanOperation(); }
    
    [ContextMenu("Perform XOR")]
    private void TestXOR() { operation = BooleanOperation.Xor; PerformBooleanOperation(); }
}

/// <summary>
/// Extension methods for easier use
/// </summary>
public static class SplineBooleanExtensions
{
    /// <summary>
    /// resolution replaces splineResolution, the per-curve sample count; the other settings keep
    /// the component's field defaults, scale 1000 and tolerance 0.1.
    /// </summary>
    public static SplineContainer Union(this SplineContainer splineA, SplineContainer splineB, int resolution = 100)
    {
        return PerformOperation(splineA, splineB, SplineBooleanOperations.BooleanOperation.Union, resolution);
    }

    public static SplineContainer Intersection(this SplineContainer splineA, SplineContainer splineB, int resolution = 100)
    {
        return PerformOperation(splineA, splineB, SplineBooleanOperations.BooleanOperation.Intersection, resolution);
    }

    public static SplineContainer Difference(this SplineContainer splineA, SplineContainer splineB, int resolution = 100)
    {
        return PerformOperation(splineA, splineB, SplineBooleanOperations.BooleanOperation.Difference, resolution);
    }

    private static SplineContainer PerformOperation(SplineContainer splineA, SplineContainer splineB, 
        SplineBooleanOperations.BooleanOperation operation, int resolution)
    {
        // A throwaway component is created on a new GameObject because the operation reads its
        // inputs from serialized fields.
        GameObject tempObj = new GameObject("Temp Boolean Operator");
        SplineBooleanOperations booleanOp = tempObj.AddComponent<SplineBooleanOperations>();
        
        // Use reflection to set private fields
        var splineAField = typeof(SplineBooleanOperations).GetField("splineA", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var splineBField = typeof(SplineBooleanOperations).GetField("splineB", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var operationField = typeof(SplineBooleanOperations).GetField("operation", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var resolutionField = typeof(SplineBooleanOperations).GetField("splineResolution", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        // The null-conditional calls skip a field lookup that found nothing instead of throwing.
        splineAField?.SetValue(booleanOp, splineA);
        splineBField?.SetValue(booleanOp, splineB);
        operationField?.SetValue(booleanOp, operation);
        resolutionField?.SetValue(booleanOp, resolution);

        // The fresh component has no result container, so this call creates one on its own
        // GameObject, which survives the destruction of the temporary object below.
        booleanOp.PerformBooleanOperation();
        
        var resultField = typeof(SplineBooleanOperations).GetField("resultSpline", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Null when the operation stopped early, because no result container was created in that
        // case.
        SplineContainer result = resultField?.GetValue(booleanOp) as SplineContainer;

        // DestroyImmediate removes the temporary object at once, in edit mode as well as in play
        // mode.
        Object.DestroyImmediate(tempObj);
        return result;
    }
}
