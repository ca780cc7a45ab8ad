// Stand-in for Unity.Mathematics.quaternion (float4 value; conversions to and from UnityEngine.Quaternion).
#pragma warning disable CS8981 // Unity.Mathematics type names are lower case
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Holds x, y, z, w in one float4, with w the scalar part.
    /// </summary>
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) => value = new float4(x, y, z, w);

        public quaternion(float4 value) => this.value = value;

        /// <summary>
        /// Normalizes the axis first, unlike Unity.Mathematics, which uses it as given.
        /// </summary>
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = (float)System.Math.Sin(0.5 * angle);
            return new quaternion(new float4(math.normalize(axis) * s, (float)System.Math.Cos(0.5 * angle)));
        }

        public static quaternion LookRotationSafe(float3 forward, float3 up)
            => UnityEngine.Quaternion.LookRotation(forward, up);

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public bool Equals(quaternion x) => value.Equals(x.value);
        public override bool Equals(object x) => x is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString()
            => string.Format(System.Globalization.CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }
}
