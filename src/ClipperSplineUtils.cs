/*
 * Runs a 2D polygon boolean (union, difference, intersection or xor) on two closed splines in the
 * XZ plane and turns the result back into a closed spline. Each spline is sampled at steps+1
 * evenly spaced parameter values, and its XZ coordinates become a Clipper PathD. The two paths go
 * to the matching Clipper call as subject and clip. The result is simplified and only its first
 * polygon is kept. Neighbouring points that are too close are dropped, and the rest become knots
 * at height zero. One overload samples in world space through each container's transform, and the
 * other uses the splines' own coordinates.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UnityEngine;
using UnityEngine.Splines;

public static class ClipperSplineUtils
{
    /// <summary>
    /// Samples spline splineIndexX of containerX as the subject and spline splineIndexY of
    /// containerY as the clip, both in world space. The default minKnotDistance here is 1.5,
    /// against 0.1 in the other overload.
    /// </summary>
    public static Spline PerformBoolOnTwoSplines(
        SplineContainer containerX,
        int splineIndexX,
        SplineContainer containerY,
        int splineIndexY,
        ClipType operationType,
        int steps = 10,
        FillRule fillRule = FillRule.NonZero,
        float minKnotDistance = 1.5f
    )
    {
        var (subjectPath, clipPath) = ConvertSplinesToPathD(containerX, splineIndexX, containerY, splineIndexY, steps);

        // This stays null for any operation outside the four cases, such as ClipType.NoClip, which
        // leads to an empty spline below.
        PathsD result = null;

        switch (operationType)
        {
            case ClipType.Union:
                PathsD subJectUnionPath = new PathsD { subjectPath };
                PathsD clipUnionPath = new PathsD { clipPath };
                result = Clipper.Union(subJectUnionPath, clipUnionPath, fillRule);
                break;

            case ClipType.Difference:
                PathsD subJectDifferencePath = new PathsD { subjectPath };
                PathsD clipDifferencePath = new PathsD { clipPath };
                result = Clipper.Difference(subJectDifferencePath, clipDifferencePath, fillRule);
                break;

            case ClipType.Intersection:
                PathsD subJectIntersectPath = new PathsD { subjectPath };
                PathsD clipIntersectPath = new PathsD { clipPath };
                result = Clipper.Intersect(subJectIntersectPath, clipIntersectPath, fillRule);
                break;

            case ClipType.Xor:
                PathsD subJectXorPath = new PathsD { subjectPath };
                PathsD clipXorPath = new PathsD { clipPath };
                result = Clipper.Xor(subJectXorPath, clipXorPath, fillRule);
                break;
        }

        // An empty result, for example the intersection of two disjoint shapes, gives a spline
        // with no knots instead of an exception.
        if (result == null || result.Count == 0)
        {
            return new Spline();
        }

        result = Clipper.SimplifyPaths(result, 0.025); // Use for fine-tuning the knots. Smaller values will create more knots.

        // Only result[0] is used, so when a difference or xor yields several separate polygons,
        // all but the first are discarded.
        return CreateSplineFromPath(result[0], minKnotDistance);
    }
    /// <summary>
    /// Same pipeline for loose splines, whose positions are used as they are, with no transform
    /// applied.
    /// </summary>
    public static Spline PerformBoolOnTwoSplines(
    Spline x, Spline y, ClipType operationType, int steps = 10, FillRule fillRule = FillRule.NonZero, float minKnotDistance = 0.1f
)
    {
        var (subjectPath, clipPath) = ConvertSplinesToPathD(x, y, steps);
        PathsD result = null;

        switch (operationType)
        {
            case ClipType.Union:
                PathsD subJectUnionPath = new PathsD { subjectPath };
                PathsD clipUnionPath = new PathsD { clipPath };
                result = Clipper.Union(subJectUnionPath, clipUnionPath, fillRule);
                break;

            case ClipType.Difference:
                PathsD subJectDifferencePath = new PathsD { subjectPath };
                PathsD clipDifferencePath = new PathsD { clipPath };
                result = Clipper.Difference(subJectDifferencePath, clipDifferencePath, fillRule);
                break;

            case ClipType.Intersection:
                PathsD subJectIntersectPath = new PathsD { subjectPath };
                PathsD clipIntersectPath = new PathsD { clipPath };
                result = Clipper.Intersect(subJectIntersectPath, clipIntersectPath, fillRule);
                break;

            case ClipType.Xor:
                PathsD subJectXorPath = new PathsD { subjectPath };
                PathsD clipXorPath = new PathsD { clipPath };
                result = Clipper.Xor(subJectXorPath, clipXorPath, fillRule);
                break;
        }

        if (result == null || result.Count == 0)
        {
            return new Spline();
        }

        result = Clipper.SimplifyPaths(result, 0.025); //Use for fine tuning the knots. Smaller values will create more knots.

        return CreateSplineFromPath(result[0], minKnotDistance);
    }

    /// <summary>
    /// Maps path points back to XZ with y = 0 and drops points too close to their successor. The
    /// path is treated as a ring, so the last point is compared with the first.
    /// </summary>
    private static Spline CreateSplineFromPath(PathD path, float minKnotDistance)
    {
        Spline spline = new Spline();

        if (path.Count == 0)
        {
            return spline; 
        }

        Vector3[] newPoints = new Vector3[path.Count];
        bool[] removed = new bool[path.Count];

        for (int i = 0; i < path.Count; i++)
        {
            var point = path[i];
            newPoints[i] = new Vector3((float)point.x, 0, (float)point.y);
        }

        // Worked case with minKnotDistance 1.5 and points A(0,0), B(1,0), C(5,0), D(5,5). A is 1
        // from B, so A is removed. B to C is 4 and C to D is 5, so both are kept. D's successor A
        // is already removed, so D is kept without a comparison. Knots B, C and D remain.
        for (int i = 0; i < newPoints.Length; i++)
        {
            if (removed[i])
            {
                continue; 
            }

            int current = i;
            int next = (i+1) % newPoints.Length; 

            // A removed successor is not compared, so the current point survives even when it lies
            // within minKnotDistance of that removed point.
            if(removed[next]) continue;

            if (Vector3.Distance(newPoints[current], newPoints[next]) < minKnotDistance)
            {
                removed[current] = true;
            }
        }
        
        for (int i = 0; i < newPoints.Length; i++)
        {
            if (!removed[i])
            {
                // Each knot gets only a position with zero tangents, so each segment is a straight
                // line between knots.
                spline.Add(new BezierKnot(newPoints[i]));
            }
        }

        // Closed, so the last knot links back to the first, matching the ring Clipper returns.
        spline.Closed = true; 
        return spline;
    }


    /// <summary>
    /// Both splines are sampled in world space before conversion, so zones with different
    /// transforms meet in one shared frame.
    /// </summary>
    private static (PathD, PathD) ConvertSplinesToPathD(
        SplineContainer containerX,
        int splineIndexX,
        SplineContainer containerY,
        int splineIndexY,
        int steps)
    {
        List<Vector2> subjectPoints = SampleSplineInWorldSpace(containerX, splineIndexX, steps);
        List<Vector2> clipPoints = SampleSplineInWorldSpace(containerY, splineIndexY, steps);

        PathD subjectPath = ConvertToPathD(subjectPoints);
        PathD clipPath = ConvertToPathD(clipPoints);

        return (subjectPath, clipPath);
    }

    private static (PathD, PathD) ConvertSplinesToPathD(
        Spline x,
        Spline y, 
        int steps)
    {
        List<Vector2> subjectPoints = SampleSpline2D(x, steps);
        List<Vector2> clipPoints = SampleSpline2D(y, steps);

        PathD subjectPath = ConvertToPathD(subjectPoints);
        PathD clipPath = ConvertToPathD(clipPoints);

        return (subjectPath, clipPath);
    }


    /// <summary>
    /// Evaluates at steps+1 parameters from 0 to 1 inclusive. With steps 10, t runs 0, 0.1, ...
    /// 1.0. For a closed spline, t = 0 and t = 1 give the same position, so the first point repeats
    /// at the end. Each position is moved to world space and projected onto XZ, which drops the
    /// height.
    /// </summary>
    private static List<Vector2> SampleSplineInWorldSpace(
        SplineContainer container,
        int splineIndex,
        int steps)
    {
        List<Vector2> points = new List<Vector2>();

        Spline spline = container[splineIndex];
        Transform transform = container.transform;

        for (int s = 0; s <= steps; s++)
        {
            float t = s / (float)steps;

            SplineUtility.Evaluate(
                spline,
                t,
                out Unity.Mathematics.float3 localPos,
                out Unity.Mathematics.float3 _,
                out Unity.Mathematics.float3 __
            );

            Vector3 worldPos = transform.TransformPoint(localPos);

            points.Add(new Vector2(worldPos.x, worldPos.z));
        }

        return points;
    }

    /// <summary>
    /// Same sampling without a transform, so the XZ values stay in the spline's own space.
    /// </summary>
    private static List<Vector2> SampleSpline2D(Spline spline, int steps)
    {
        List<Vector2> points = new List<Vector2>();

        for (int s = 0; s <= steps; s++)
        {
            float t = s / (float)steps;

            SplineUtility.Evaluate(
                spline,
                t,
                out Unity.Mathematics.float3 position,
                out Unity.Mathematics.float3 _,
                out Unity.Mathematics.float3 __
            );

            // Z becomes the 2D y value, and CreateSplineFromPath maps it back to Z.
            points.Add(new Vector2(position.x, position.z));
        }

        return points;
    }
    /// <summary>
    /// Copies the samples in order into Clipper PointD values, widening floats to doubles.
    /// </summary>
    private static PathD ConvertToPathD(List<Vector2> points)
    {
        PathD path = new PathD();
        foreach (var p in points)
        {
            path.Add(new PointD(p.x, p.y));
        }
        return path;
    }
}
