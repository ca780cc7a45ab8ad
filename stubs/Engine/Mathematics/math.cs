// Stand-in for Unity.Mathematics.math (the float/float3 functions the stand-ins use).
#pragma warning disable CS8981 // Unity.Mathematics type names are lower case
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Scalar and vector helpers in the shape of Unity.Mathematics, mostly forwarding to
    /// System.Math with float casts.
    /// </summary>
    public static class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float EPSILON = 1.1920928955078125e-7f;

        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => (float)Math.Sqrt(dot(v, v));
        public static float length(float2 v) => (float)Math.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float3 normalize(float3 v) => v * (1f / (float)Math.Sqrt(dot(v, v)));

        public static float3 normalizesafe(float3 v, float3 defaultvalue = default)
        {
            float len = dot(v, v);
            return len > 1.175494351e-38f ? v * (1f / (float)Math.Sqrt(len)) : defaultvalue;
        }

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float clamp(float v, float a, float b) => Math.Max(a, Math.Min(b, v));
        public static int clamp(int v, int a, int b) => Math.Max(a, Math.Min(b, v));
        public static float saturate(float v) => clamp(v, 0f, 1f);
        public static float min(float a, float b) => Math.Min(a, b);
        public static int min(int a, int b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static float3 min(float3 a, float3 b) => new float3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static float abs(float v) => Math.Abs(v);
        public static float3 abs(float3 v) => new float3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        public static float sqrt(float v) => (float)Math.Sqrt(v);
        public static float sin(float v) => (float)Math.Sin(v);
        public static float cos(float v) => (float)Math.Cos(v);
        public static float atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float radians(float degrees) => degrees * 0.0174532925199432957692369076848861271344287188854172545609719144f;
        public static float degrees(float radians) => radians * 57.295779513082320876798154814105170332405472466564321549160243861f;
        public static bool all(bool3 v) => v.x && v.y && v.z;
        public static bool any(bool3 v) => v.x || v.y || v.z;

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static float3 mul(quaternion q, float3 v) => rotate(q, v);

        public static quaternion mul(quaternion a, quaternion b) => (UnityEngine.Quaternion)a * (UnityEngine.Quaternion)b;

        /// <summary>
        /// Only conjugates, which is the inverse just for unit quaternions; Unity.Mathematics also
        /// divides by the squared length, so for (0, 0, 0, 2) Unity gives (0, 0, 0, 0.5) while this
        /// gives (0, 0, 0, 2).
        /// </summary>
        public static quaternion inverse(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);

        public static quaternion normalizesafe(quaternion q)
        {
            float4 v = q.value;
            float len = v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w;
            return len > 1.175494351e-38f ? new quaternion(v * (1f / (float)Math.Sqrt(len))) : quaternion.identity;
        }
    }
}
