// Stand-in for Unity.Mathematics float2/float3/float4/bool3 (component-wise maths, conversions to and from UnityEngine vectors).
#pragma warning disable CS8981 // Unity.Mathematics type names are lower case
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    /// <summary>
    /// Plain value structs for two, three and four floats plus a three-bool mask; their operators
    /// work component by component, float3 == gives a bool3 rather than a bool, and each float type
    /// converts implicitly to and from the matching UnityEngine vector.
    /// </summary>
    [Serializable]
    public struct bool3
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => string.Format("bool3({0}, {1}, {2})", x, y, z);
    }

    [Serializable]
    public struct float2 : IEquatable<float2>, IFormattable
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float v) : this(v, v) { }

        public static readonly float2 zero;

        public float this[int index]
        {
            // An out-of-range index throws ArgumentOutOfRangeException here in every build;
            // Unity.Mathematics checks the index only when collection checks are enabled, and then
            // throws ArgumentException.
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float b, float2 a) => new float2(a.x * b, a.y * b);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);

        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

        public bool Equals(float2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded per process, so these hashes change between runs;
        /// Unity.Mathematics hashes with math.hash, which gives the same value every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <summary>
        /// Formats with the invariant culture; Unity.Mathematics passes no culture here and so uses
        /// the current one, which writes a comma decimal separator in some locales.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
        public string ToString(string format, IFormatProvider formatProvider)
            => string.Format("float2({0}f, {1}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider));
    }

    [Serializable]
    public struct float3 : IEquatable<float3>, IFormattable
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float2 xy, float z) : this(xy.x, xy.y, z) { }

        public float3(float v) : this(v, v, v) { }

        public static readonly float3 zero;

        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float2 yz => new float2(y, z);

        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else if (index == 2) z = value;
                else throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float b, float3 a) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);

        public static implicit operator float3(float v) => new float3(v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public bool Equals(float3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
        public string ToString(string format, IFormatProvider formatProvider)
            => string.Format("float3({0}f, {1}f, {2}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
                z.ToString(format, formatProvider));
    }

    [Serializable]
    public struct float4 : IEquatable<float4>, IFormattable
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        public float4(float v) : this(v, v, v, v) { }

        public static readonly float4 zero;

        public float3 xyz => new float3(x, y, z);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
        public static float4 operator *(float b, float4 a) => a * b;
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

        public static implicit operator float4(float v) => new float4(v);
        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);

        public bool Equals(float4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float4({0}f, {1}f, {2}f, {3}f)", x, y, z, w);
        public string ToString(string format, IFormatProvider formatProvider)
            => string.Format("float4({0}f, {1}f, {2}f, {3}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
                z.ToString(format, formatProvider), w.ToString(format, formatProvider));
    }
}
