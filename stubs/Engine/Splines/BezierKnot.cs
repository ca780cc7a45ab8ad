// Stand-in for Unity Splines' BezierKnot, TangentMode, BezierTangent, BezierCurve and CurveUtility (real cubic Bezier maths).
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public enum TangentMode
    {
        AutoSmooth = 0,
        Linear = 1,
        Mirrored = 2,
        Continuous = 3,
        Broken = 4
    }

    public enum BezierTangent
    {
        In = 0,
        Out = 1
    }

    // Tangents are in the knot's local space (rotated by Rotation), as in Unity Splines.
    [Serializable]
    public struct BezierKnot : IEquatable<BezierKnot>
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position) : this(position, float3.zero, float3.zero, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut) : this(position, tangentIn, tangentOut, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }

        // A default (all zero) rotation counts as identity.
        internal static quaternion SafeRotation(quaternion q)
        {
            float4 v = q.value;
            return v.x == 0f && v.y == 0f && v.z == 0f && v.w == 0f ? quaternion.identity : q;
        }

        internal float3 WorldTangentIn => math.rotate(SafeRotation(Rotation), TangentIn);
        internal float3 WorldTangentOut => math.rotate(SafeRotation(Rotation), TangentOut);

        public bool Equals(BezierKnot other)
            => Position.Equals(other.Position) && TangentIn.Equals(other.TangentIn) && TangentOut.Equals(other.TangentOut)
               && Rotation.Equals(other.Rotation);

        public override bool Equals(object obj) => obj is BezierKnot k && Equals(k);

        public override int GetHashCode() => HashCode.Combine(Position, TangentIn, TangentOut, Rotation);

        public override string ToString() => "{" + Position + ", " + TangentIn + ", " + TangentOut + ", " + Rotation + "}";
    }

    [Serializable]
    public struct BezierCurve : IEquatable<BezierCurve>
    {
        public float3 P0;
        public float3 P1;
        public float3 P2;
        public float3 P3;

        public BezierCurve(float3 p0, float3 p1)
        {
            P0 = p0;
            P3 = p1;
            float3 d = p1 - p0;
            P1 = p0 + d / 3f;
            P2 = p0 + d * (2f / 3f);
        }

        public BezierCurve(float3 p0, float3 p1, float3 p2, float3 p3)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }

        public BezierCurve(BezierKnot a, BezierKnot b)
            : this(a.Position, a.Position + a.WorldTangentOut, b.Position + b.WorldTangentIn, b.Position) { }

        public float3 Tangent0
        {
            get => P1 - P0;
            set => P1 = P0 + value;
        }

        public float3 Tangent1
        {
            get => P2 - P3;
            set => P2 = P3 + value;
        }

        internal BezierCurve Transform(Matrix4x4 matrix) => new BezierCurve(
            matrix.MultiplyPoint3x4(P0), matrix.MultiplyPoint3x4(P1), matrix.MultiplyPoint3x4(P2), matrix.MultiplyPoint3x4(P3));

        public static bool operator ==(BezierCurve left, BezierCurve right) => left.Equals(right);
        public static bool operator !=(BezierCurve left, BezierCurve right) => !left.Equals(right);

        public bool Equals(BezierCurve other) => P0.Equals(other.P0) && P1.Equals(other.P1) && P2.Equals(other.P2) && P3.Equals(other.P3);
        public override bool Equals(object obj) => obj is BezierCurve c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(P0, P1, P2, P3);
    }

    public static class CurveUtility
    {
        public static float3 EvaluatePosition(BezierCurve curve, float t)
        {
            t = math.clamp(t, 0f, 1f);
            float u = 1f - t;
            return u * u * u * curve.P0 + 3f * u * u * t * curve.P1 + 3f * u * t * t * curve.P2 + t * t * t * curve.P3;
        }

        // The derivative dP/dt; where it vanishes (zero-length handles at an end) the direction comes from the other points.
        public static float3 EvaluateTangent(BezierCurve curve, float t)
        {
            t = math.clamp(t, 0f, 1f);
            float u = 1f - t;
            float3 d = 3f * u * u * (curve.P1 - curve.P0) + 6f * u * t * (curve.P2 - curve.P1) + 3f * t * t * (curve.P3 - curve.P2);
            if (math.lengthsq(d) > 1e-12f)
            {
                return d;
            }
            float3 alt = t < 0.5f ? curve.P2 - curve.P0 : curve.P3 - curve.P1;
            if (math.lengthsq(alt) <= 1e-12f)
            {
                alt = curve.P3 - curve.P0;
            }
            return alt;
        }

        // Sum of the chords of `resolution` equal steps in t.
        public static float CalculateLength(BezierCurve curve, int resolution = 30)
        {
            resolution = Math.Max(resolution, 1);
            float len = 0f;
            float3 prev = curve.P0;
            for (int i = 1; i <= resolution; i++)
            {
                float3 p = EvaluatePosition(curve, i / (float)resolution);
                len += math.distance(prev, p);
                prev = p;
            }
            return len;
        }
    }
}
