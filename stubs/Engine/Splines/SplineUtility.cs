// Stand-in for Unity Splines' SplineUtility (evaluation by normalised length over the whole spline, lengths, auto-smooth tangents)
// and SplineFactory (shapes).
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>
    /// Spline evaluation turns a normalised t over the whole spline into one curve and that curve's
    /// own t by walking the cumulative curve lengths; a closed spline wraps t and an open one
    /// clamps it. It then evaluates position and tangent on that curve, slerps the rotations of the
    /// curve's two end knots for an up vector, and makes that vector perpendicular to the tangent.
    /// A one-knot spline gives that knot's position, its out tangent and its rotated up. A null or
    /// empty spline gives false and zeros. Open splines have Count-1 curves and closed splines have
    /// Count curves, with none below two knots.
    /// </summary>
    public static class SplineUtility
    {
        public const float DefaultTension = 1f / 3f;
        public const float CatmullRomTension = 0.5f;

        // Tangent at `current`, along previous->next, as long as tension times the distance to next.
        public static float3 GetAutoSmoothTangent(float3 previous, float3 current, float3 next, float tension = DefaultTension)
        {
            float3 dir = next - previous;
            if (math.lengthsq(dir) < 1e-12f)
            {
                return float3.zero;
            }
            return math.normalize(dir) * (math.distance(current, next) * tension);
        }

        static int CurveCount(ISpline spline) => spline.Count < 2 ? 0 : spline.Closed ? spline.Count : spline.Count - 1;

        // Normalised t over the whole spline (by length) to a curve and that curve's own t.
        public static float SplineToCurveT<T>(this T spline, float splineT, out int curveIndex) where T : ISpline
        {
            int curves = CurveCount(spline);
            curveIndex = 0;
            if (curves == 0)
            {
                return 0f;
            }
            if (spline.Closed && (splineT < 0f || splineT > 1f))
            {
                splineT -= (float)Math.Floor(splineT);
            }
            splineT = math.clamp(splineT, 0f, 1f);
            float target = splineT * spline.GetLength();
            float start = 0f;
            for (int i = 0; i < curves; i++)
            {
                float len = spline.GetCurveLength(i);
                if (target <= start + len || i == curves - 1)
                {
                    curveIndex = i;
                    return spline.GetCurveInterpolation(i, target - start);
                }
                start += len;
            }
            return 1f;
        }

        public static float CurveToSplineT<T>(this T spline, float curveT) where T : ISpline
        {
            int curves = CurveCount(spline);
            float total = spline.GetLength();
            if (curves == 0 || total <= 0f)
            {
                return 0f;
            }
            int index = math.clamp((int)Math.Floor(curveT), 0, curves - 1);
            float local = math.clamp(curveT - index, 0f, 1f);
            float start = 0f;
            for (int i = 0; i < index; i++)
            {
                start += spline.GetCurveLength(i);
            }
            float[] lut = Spline.BuildLut(spline.GetCurve(index));
            float pos = local * Spline.k_LutResolution;
            int k = Math.Min((int)pos, Spline.k_LutResolution - 1);
            float d = lut[k] + (lut[k + 1] - lut[k]) * (pos - k);
            return (start + d) / total;
        }

        public static bool Evaluate<T>(this T spline, float t, out float3 position, out float3 tangent, out float3 upVector) where T : ISpline
        {
            position = tangent = upVector = float3.zero;
            if (spline == null || spline.Count == 0)
            {
                return false;
            }
            if (spline.Count == 1)
            {
                BezierKnot k = spline[0];
                position = k.Position;
                tangent = k.WorldTangentOut;
                upVector = math.rotate(BezierKnot.SafeRotation(k.Rotation), new float3(0f, 1f, 0f));
                return true;
            }
            float curveT = SplineToCurveT(spline, t, out int index);
            BezierCurve curve = spline.GetCurve(index);
            position = CurveUtility.EvaluatePosition(curve, curveT);
            tangent = CurveUtility.EvaluateTangent(curve, curveT);
            upVector = EvaluateUp(spline, index, curveT, tangent);
            return true;
        }

        // The knots' up vectors interpolated along the curve, made perpendicular to the tangent.
        static float3 EvaluateUp(ISpline spline, int curveIndex, float curveT, float3 tangent)
        {
            Quaternion a = BezierKnot.SafeRotation(spline[curveIndex].Rotation);
            Quaternion b = BezierKnot.SafeRotation(spline[(curveIndex + 1) % spline.Count].Rotation);
            Vector3 up = Quaternion.Slerp(a, b, curveT) * Vector3.up;
            Vector3 f = ((Vector3)tangent).normalized;
            if (f == Vector3.zero)
            {
                return up;
            }
            Vector3 ortho = up - f * Vector3.Dot(up, f);
            if (ortho.sqrMagnitude < 1e-8f)
            {
                ortho = Vector3.Cross(f, Vector3.right);
                if (ortho.sqrMagnitude < 1e-8f)
                {
                    ortho = Vector3.Cross(f, Vector3.forward);
                }
            }
            return ortho.normalized;
        }

        public static float3 EvaluatePosition<T>(this T spline, float t) where T : ISpline
        {
            Evaluate(spline, t, out float3 p, out _, out _);
            return p;
        }

        public static float3 EvaluateTangent<T>(this T spline, float t) where T : ISpline
        {
            Evaluate(spline, t, out _, out float3 tangent, out _);
            return tangent;
        }

        public static float3 EvaluateUpVector<T>(this T spline, float t) where T : ISpline
        {
            Evaluate(spline, t, out _, out _, out float3 up);
            return up;
        }

        // Length after a transform (world space for a container).
        internal static float CalculateLength(ISpline spline, Matrix4x4 transform)
        {
            float len = 0f;
            for (int i = 0; i < CurveCount(spline); i++)
            {
                len += CurveUtility.CalculateLength(spline.GetCurve(i).Transform(transform), Spline.k_LutResolution);
            }
            return len;
        }
    }

    public static class SplineFactory
    {
        // Four Mirrored knots on the XZ plane, closed; handles of radius*4/3*tan(pi/8) make the quarter arcs nearly circular.
        public static Spline CreateCircle(float radius)
        {
            float handle = radius * 4f / 3f * (float)Math.Tan(Math.PI / 8.0);
            var spline = new Spline(4, true);
            for (int i = 0; i < 4; i++)
            {
                float a = i * Mathf.PI / 2f;
                var position = new float3(radius * Mathf.Cos(a), 0f, radius * Mathf.Sin(a));
                var direction = new float3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
                spline.Add(new BezierKnot(position, new float3(0f, 0f, -handle), new float3(0f, 0f, handle), rotation), TangentMode.Mirrored);
            }
            return spline;
        }
    }
}
