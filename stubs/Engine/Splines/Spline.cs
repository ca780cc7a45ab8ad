// Stand-in for Unity Splines' ISpline and Spline (a knot list with tangent modes enforced on every change, closed or open).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public interface ISpline : IReadOnlyList<BezierKnot>
    {
        bool Closed { get; }
        float GetLength();
        BezierCurve GetCurve(int index);
        float GetCurveLength(int index);
        float GetCurveInterpolation(int curveIndex, float curveDistance);
    }

    [Serializable]
    public class Spline : ISpline, IList<BezierKnot>
    {
        [Serializable]
        struct MetaData
        {
            public TangentMode Mode;
            public float Tension;

            public MetaData(TangentMode mode, float tension)
            {
                Mode = mode;
                Tension = tension;
            }
        }

        const TangentMode k_DefaultTangentMode = TangentMode.Broken;
        internal const int k_LutResolution = 30;

        [SerializeField] List<BezierKnot> m_Knots = new List<BezierKnot>();
        [SerializeField] List<MetaData> m_MetaData = new List<MetaData>();
        [SerializeField] bool m_Closed;

        // Per curve: cumulative chord length at k / k_LutResolution (k = 0..resolution); rebuilt after any change.
        [NonSerialized] float[][] m_Lut;
        [NonSerialized] float m_Length = -1f;

        public Spline() { }

        public Spline(int knotCapacity, bool closed = false)
        {
            m_Knots = new List<BezierKnot>(knotCapacity);
            m_MetaData = new List<MetaData>(knotCapacity);
            m_Closed = closed;
        }

        public Spline(IEnumerable<BezierKnot> knots, bool closed = false)
        {
            foreach (BezierKnot k in knots)
            {
                m_Knots.Add(k);
                m_MetaData.Add(new MetaData(k_DefaultTangentMode, SplineUtility.DefaultTension));
            }
            m_Closed = closed;
        }

        public Spline(IEnumerable<float3> knotPositions, TangentMode tangentMode = TangentMode.AutoSmooth, bool closed = false)
        {
            m_Closed = closed;
            foreach (float3 p in knotPositions)
            {
                m_Knots.Add(new BezierKnot(p));
                m_MetaData.Add(new MetaData(TangentMode.AutoSmooth, SplineUtility.DefaultTension));
            }
            for (int i = 0; i < m_Knots.Count; i++)
            {
                ApplyMode(i, BezierTangent.Out);
            }
            if (tangentMode != TangentMode.AutoSmooth)
            {
                SetTangentMode(tangentMode);
            }
        }

        public Spline(Spline spline)
        {
            m_Knots = new List<BezierKnot>(spline.m_Knots);
            m_MetaData = new List<MetaData>(spline.m_MetaData);
            m_Closed = spline.m_Closed;
        }

        public bool Closed
        {
            get => m_Closed;
            set
            {
                if (m_Closed == value)
                {
                    return;
                }
                m_Closed = value;
                RefreshAutoSmooth(0);
                RefreshAutoSmooth(Count - 1);
                SetDirty();
            }
        }

        public int Count => m_Knots.Count;

        public bool IsReadOnly => false;

        public IEnumerable<BezierKnot> Knots
        {
            get => m_Knots;
            set
            {
                m_Knots = new List<BezierKnot>(value);
                m_MetaData = new List<MetaData>();
                for (int i = 0; i < m_Knots.Count; i++)
                {
                    m_MetaData.Add(new MetaData(k_DefaultTangentMode, SplineUtility.DefaultTension));
                }
                SetDirty();
            }
        }

        public BezierKnot this[int index]
        {
            get => m_Knots[index];
            set => SetKnot(index, value);
        }

        public BezierKnot[] ToArray() => m_Knots.ToArray();

        public IEnumerator<BezierKnot> GetEnumerator() => m_Knots.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Knots.GetEnumerator();

        public bool Contains(BezierKnot item) => m_Knots.Contains(item);

        public int IndexOf(BezierKnot item) => m_Knots.IndexOf(item);

        public void CopyTo(BezierKnot[] array, int arrayIndex) => m_Knots.CopyTo(array, arrayIndex);

        // ---- Adding, inserting, removing ----

        public void Add(BezierKnot item) => Add(item, k_DefaultTangentMode);

        public void Add(BezierKnot item, TangentMode mode) => Insert(Count, item, mode, SplineUtility.DefaultTension);

        public void Add(BezierKnot item, TangentMode mode, float tension) => Insert(Count, item, mode, tension);

        public void Add(float3 knotPosition, TangentMode tangentMode = TangentMode.AutoSmooth)
            => Insert(Count, knotPosition, tangentMode, SplineUtility.DefaultTension);

        public void Add(float3 knotPosition, TangentMode tangentMode, float tension) => Insert(Count, knotPosition, tangentMode, tension);

        public void Add(Spline spline)
        {
            foreach (BezierKnot k in spline)
            {
                Add(k);
            }
        }

        public void Insert(int index, BezierKnot knot) => Insert(index, knot, k_DefaultTangentMode, SplineUtility.DefaultTension);

        public void Insert(int index, BezierKnot knot, TangentMode mode) => Insert(index, knot, mode, SplineUtility.DefaultTension);

        public void Insert(int index, BezierKnot knot, TangentMode mode, float tension)
        {
            m_Knots.Insert(index, knot);
            m_MetaData.Insert(index, new MetaData(mode, tension));
            ApplyMode(index, BezierTangent.Out);
            RefreshNeighbours(index);
            SetDirty();
        }

        // A knot at a position: its tangents start as AutoSmooth ones, then the mode is applied to them.
        public void Insert(int index, float3 knotPosition, TangentMode tangentMode = TangentMode.AutoSmooth, float tension = SplineUtility.DefaultTension)
        {
            m_Knots.Insert(index, new BezierKnot(knotPosition));
            m_MetaData.Insert(index, new MetaData(TangentMode.AutoSmooth, tension));
            ApplyMode(index, BezierTangent.Out);
            if (tangentMode != TangentMode.AutoSmooth)
            {
                m_MetaData[index] = new MetaData(tangentMode, tension);
                ApplyMode(index, BezierTangent.Out);
            }
            RefreshNeighbours(index);
            SetDirty();
        }

        public void RemoveAt(int index)
        {
            m_Knots.RemoveAt(index);
            m_MetaData.RemoveAt(index);
            if (Count > 0)
            {
                RefreshAutoSmooth(index - 1);
                RefreshAutoSmooth(index);
                RefreshAutoSmooth(0);
                RefreshAutoSmooth(Count - 1);
            }
            SetDirty();
        }

        public bool Remove(BezierKnot item)
        {
            int i = IndexOf(item);
            if (i < 0)
            {
                return false;
            }
            RemoveAt(i);
            return true;
        }

        public void Clear()
        {
            m_Knots.Clear();
            m_MetaData.Clear();
            SetDirty();
        }

        public void Resize(int newSize)
        {
            newSize = Math.Max(0, newSize);
            while (Count > newSize)
            {
                m_Knots.RemoveAt(Count - 1);
                m_MetaData.RemoveAt(m_MetaData.Count - 1);
            }
            while (Count < newSize)
            {
                m_Knots.Add(new BezierKnot(float3.zero));
                m_MetaData.Add(new MetaData(k_DefaultTangentMode, SplineUtility.DefaultTension));
            }
            SetDirty();
        }

        // ---- Knot values and tangent modes ----

        public void SetKnot(int index, BezierKnot value, BezierTangent main = BezierTangent.Out)
        {
            m_Knots[index] = value;
            ApplyMode(index, main);
            RefreshNeighbours(index);
            SetDirty();
        }

        /// <summary>
        /// The stub's Spline raises no change events, so this does exactly what SetKnot does. In
        /// Unity Splines, the NoNotify variant differs from SetKnot by not raising the
        /// Spline.Changed event.
        /// </summary>
        public void SetKnotNoNotify(int index, BezierKnot value, BezierTangent main = BezierTangent.Out) => SetKnot(index, value, main);

        public TangentMode GetTangentMode(int index) => m_MetaData[index].Mode;

        public void SetTangentMode(TangentMode mode)
        {
            for (int i = 0; i < Count; i++)
            {
                m_MetaData[i] = new MetaData(mode, m_MetaData[i].Tension);
                ApplyMode(i, BezierTangent.Out);
            }
            SetDirty();
        }

        public void SetTangentMode(int index, TangentMode mode, BezierTangent main = BezierTangent.Out)
        {
            m_MetaData[index] = new MetaData(mode, m_MetaData[index].Tension);
            ApplyMode(index, main);
            RefreshNeighbours(index);
            SetDirty();
        }

        /// <summary>
        /// As with SetKnotNoNotify, this matches SetTangentMode here because the stub has no change
        /// events. In Unity Splines, it sets the mode without raising Spline.Changed.
        /// </summary>
        public void SetTangentModeNoNotify(int index, TangentMode mode, BezierTangent main = BezierTangent.Out) => SetTangentMode(index, mode, main);

        public float GetAutoSmoothTension(int index) => m_MetaData[index].Tension;

        public void SetAutoSmoothTension(int index, float tension)
        {
            m_MetaData[index] = new MetaData(m_MetaData[index].Mode, tension);
            ApplyMode(index, BezierTangent.Out);
            SetDirty();
        }

        int Wrap(int index, out bool valid)
        {
            int n = Count;
            valid = true;
            if (index >= 0 && index < n)
            {
                return index;
            }
            if (m_Closed && n > 0)
            {
                return ((index % n) + n) % n;
            }
            valid = false;
            return index;
        }

        void RefreshNeighbours(int index)
        {
            RefreshAutoSmooth(index - 1);
            RefreshAutoSmooth(index + 1);
        }

        void RefreshAutoSmooth(int index)
        {
            int i = Wrap(index, out bool valid);
            if (valid && m_MetaData[i].Mode == TangentMode.AutoSmooth)
            {
                ApplyMode(i, BezierTangent.Out);
            }
        }

        // Makes the knot's tangents match its mode (tangents stay in the knot's local frame).
        void ApplyMode(int index, BezierTangent main)
        {
            BezierKnot k = m_Knots[index];
            MetaData meta = m_MetaData[index];
            switch (meta.Mode)
            {
                // Here the knot keeps its own rotation (a zero one becomes identity), and the
                // auto-smooth tangents are rotated into that frame. Unity Splines does this
                // differently: it turns an AutoSmooth knot to look along its outgoing tangent and
                // stores both tangents on the knot's local z axis.
                case TangentMode.AutoSmooth:
                {
                    int p = Wrap(index - 1, out bool hasPrev), n = Wrap(index + 1, out bool hasNext);
                    float3 prev = hasPrev ? m_Knots[p].Position : k.Position;
                    float3 next = hasNext ? m_Knots[n].Position : k.Position;
                    quaternion rot = BezierKnot.SafeRotation(k.Rotation);
                    quaternion inv = math.inverse(rot);
                    k.Rotation = rot;
                    k.TangentOut = math.rotate(inv, SplineUtility.GetAutoSmoothTangent(prev, k.Position, next, meta.Tension));
                    k.TangentIn = math.rotate(inv, SplineUtility.GetAutoSmoothTangent(next, k.Position, prev, meta.Tension));
                    break;
                }
                case TangentMode.Linear:
                    k.TangentIn = float3.zero;
                    k.TangentOut = float3.zero;
                    break;
                case TangentMode.Mirrored:
                    if (main == BezierTangent.Out)
                    {
                        k.TangentIn = -k.TangentOut;
                    }
                    else
                    {
                        k.TangentOut = -k.TangentIn;
                    }
                    break;
                case TangentMode.Continuous:
                    if (main == BezierTangent.Out && math.lengthsq(k.TangentOut) > 0f)
                    {
                        k.TangentIn = -math.normalize(k.TangentOut) * math.length(k.TangentIn);
                    }
                    else if (main == BezierTangent.In && math.lengthsq(k.TangentIn) > 0f)
                    {
                        k.TangentOut = -math.normalize(k.TangentIn) * math.length(k.TangentOut);
                    }
                    break;
            }
            m_Knots[index] = k;
        }

        // ---- Curves and lengths ----

        internal void SetDirty()
        {
            m_Lut = null;
            m_Length = -1f;
        }

        internal int CurveCount => Count < 2 ? 0 : m_Closed ? Count : Count - 1;

        public BezierCurve GetCurve(int index) => new BezierCurve(m_Knots[index], m_Knots[(index + 1) % Count]);

        float[] Lut(int curveIndex)
        {
            if (m_Lut == null || m_Lut.Length != CurveCount)
            {
                m_Lut = new float[CurveCount][];
            }
            return m_Lut[curveIndex] ??= BuildLut(GetCurve(curveIndex));
        }

        internal static float[] BuildLut(BezierCurve curve)
        {
            var lut = new float[k_LutResolution + 1];
            float3 prev = curve.P0;
            for (int i = 1; i <= k_LutResolution; i++)
            {
                float3 p = CurveUtility.EvaluatePosition(curve, i / (float)k_LutResolution);
                lut[i] = lut[i - 1] + math.distance(prev, p);
                prev = p;
            }
            return lut;
        }

        public float GetCurveLength(int index) => Lut(index)[k_LutResolution];

        public float GetLength()
        {
            if (m_Length < 0f)
            {
                float len = 0f;
                for (int i = 0; i < CurveCount; i++)
                {
                    len += GetCurveLength(i);
                }
                m_Length = len;
            }
            return m_Length;
        }

        // Curve parameter t at a distance along the curve (arc-length table, linear between samples).
        public float GetCurveInterpolation(int curveIndex, float curveDistance) => DistanceToT(Lut(curveIndex), curveDistance);

        internal static float DistanceToT(float[] lut, float distance)
        {
            float total = lut[lut.Length - 1];
            if (distance <= 0f || total <= 0f)
            {
                return 0f;
            }
            if (distance >= total)
            {
                return 1f;
            }
            int lo = 0, hi = lut.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (lut[mid] < distance)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            float span = lut[hi] - lut[lo];
            float f = span > 0f ? (distance - lut[lo]) / span : 0f;
            return (lo + f) / (lut.Length - 1);
        }
    }
}
