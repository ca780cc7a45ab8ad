// Stand-in for Unity Splines' SplineContainer and SplineExtrude (splines on a GameObject; a real tube mesh built along them).
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public sealed class SplineContainer : MonoBehaviour
    {
        [SerializeField] List<Spline> m_Splines = new List<Spline> { new Spline() };

        public Spline Spline
        {
            get => m_Splines.Count > 0 ? m_Splines[0] : null;
            set
            {
                if (m_Splines.Count > 0)
                {
                    m_Splines[0] = value;
                }
                else
                {
                    m_Splines.Add(value);
                }
            }
        }

        public IReadOnlyList<Spline> Splines
        {
            get => m_Splines;
            set => m_Splines = new List<Spline>(value);
        }

        public Spline this[int index] => m_Splines[index];

        public Spline AddSpline()
        {
            var spline = new Spline();
            m_Splines.Add(spline);
            return spline;
        }

        public void AddSpline(Spline spline) => m_Splines.Add(spline);

        public bool RemoveSplineAt(int splineIndex)
        {
            if (splineIndex < 0 || splineIndex >= m_Splines.Count)
            {
                return false;
            }
            m_Splines.RemoveAt(splineIndex);
            return true;
        }

        public bool RemoveSpline(Spline spline) => m_Splines.Remove(spline);

        Matrix4x4 LocalToWorld => transform != null ? transform.localToWorldMatrix : Matrix4x4.identity;

        // World-space evaluation (through this GameObject's transform).
        public bool Evaluate(float t, out float3 position, out float3 tangent, out float3 upVector)
            => Evaluate(0, t, out position, out tangent, out upVector);

        public bool Evaluate(int splineIndex, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            bool ok = m_Splines[splineIndex].Evaluate(t, out position, out tangent, out upVector);
            Matrix4x4 m = LocalToWorld;
            position = m.MultiplyPoint3x4(position);
            tangent = m.MultiplyVector(tangent);
            upVector = ((Vector3)m.MultiplyVector(upVector)).normalized;
            return ok;
        }

        public float3 EvaluatePosition(float t) => EvaluatePosition(0, t);

        public float3 EvaluatePosition(int splineIndex, float t)
            => LocalToWorld.MultiplyPoint3x4(m_Splines[splineIndex].EvaluatePosition(t));

        public float3 EvaluateTangent(float t) => EvaluateTangent(0, t);

        public float3 EvaluateTangent(int splineIndex, float t) => LocalToWorld.MultiplyVector(m_Splines[splineIndex].EvaluateTangent(t));

        public float3 EvaluateUpVector(float t) => EvaluateUpVector(0, t);

        public float3 EvaluateUpVector(int splineIndex, float t)
            => ((Vector3)LocalToWorld.MultiplyVector(m_Splines[splineIndex].EvaluateUpVector(t))).normalized;

        public float CalculateLength() => CalculateLength(0);

        public float CalculateLength(int splineIndex) => SplineUtility.CalculateLength(m_Splines[splineIndex], LocalToWorld);
    }

    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class SplineExtrude : MonoBehaviour
    {
        [SerializeField] SplineContainer m_Container;
        /// <summary>
        /// This stub has no update loop, so this flag and m_RebuildFrequency are only stored and
        /// the mesh changes only when Rebuild is called. Unity's SplineExtrude rebuilds by itself
        /// when the spline changes, at most RebuildFrequency times a second.
        /// </summary>
        [SerializeField] bool m_RebuildOnSplineChange;
        [SerializeField] int m_RebuildFrequency = 30;
        [SerializeField] int m_Sides = 8;
        [SerializeField] float m_SegmentsPerUnit = 4f;
        [SerializeField] bool m_Capped = true;
        [SerializeField] float m_Radius = 0.25f;
        [SerializeField] Vector2 m_Range = new Vector2(0f, 1f);
        [NonSerialized] Mesh m_Mesh;

        public SplineContainer Container
        {
            get => m_Container;
            set => m_Container = value;
        }

        public bool RebuildOnSplineChange
        {
            get => m_RebuildOnSplineChange;
            set => m_RebuildOnSplineChange = value;
        }

        public int RebuildFrequency
        {
            get => m_RebuildFrequency;
            set => m_RebuildFrequency = Math.Max(value, 1);
        }

        public int Sides
        {
            get => m_Sides;
            set => m_Sides = Math.Max(value, 3);
        }

        public float SegmentsPerUnit
        {
            get => m_SegmentsPerUnit;
            set => m_SegmentsPerUnit = Math.Max(value, 0.0001f);
        }

        public bool Capped
        {
            get => m_Capped;
            set => m_Capped = value;
        }

        public float Radius
        {
            get => m_Radius;
            set => m_Radius = Math.Max(value, 0.00001f);
        }

        public Vector2 Range
        {
            get => m_Range;
            set => m_Range = new Vector2(Mathf.Min(value.x, value.y), Mathf.Max(value.x, value.y));
        }

        public Spline Spline => Container != null ? Container.Spline : null;

        public IReadOnlyList<Spline> Splines => Container != null ? Container.Splines : null;

        // Rebuilds the tube around every spline of the container into this GameObject's MeshFilter.sharedMesh.
        public void Rebuild()
        {
            if (m_Container == null)
            {
                m_Container = GetComponent<SplineContainer>();
            }
            MeshFilter filter = GetComponent<MeshFilter>();
            if (m_Container == null || filter == null)
            {
                return;
            }
            if (m_Mesh == null)
            {
                m_Mesh = new Mesh { name = "<Spline Extruded Mesh>" };
            }
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            foreach (Spline spline in m_Container.Splines)
            {
                if (spline != null && spline.Count >= 2)
                {
                    Extrude(spline, vertices, normals, uvs, triangles);
                }
            }
            m_Mesh.Clear();
            m_Mesh.vertices = vertices.ToArray();
            m_Mesh.normals = normals.ToArray();
            m_Mesh.uv = uvs.ToArray();
            m_Mesh.triangles = triangles.ToArray();
            m_Mesh.RecalculateBounds();
            filter.sharedMesh = m_Mesh;
        }

        void Extrude(Spline spline, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
        {
            float length = spline.GetLength();
            float from = Mathf.Clamp01(m_Range.x), to = Mathf.Clamp01(m_Range.y);
            if (length <= 0f || to <= from)
            {
                return;
            }
            // Even steps by SegmentsPerUnit, plus every knot inside the range so corners stay sharp.
            int segments = Math.Max(1, (int)Math.Ceiling(m_SegmentsPerUnit * length * (to - from)));
            // Unity's SplineExtrude places its rings only at the evenly spaced steps. The extra
            // rings at interior knots, and the bisector facing used for them below, exist only in
            // this stub.
            var ts = new SortedSet<float>();
            for (int i = 0; i <= segments; i++)
            {
                ts.Add(Mathf.Lerp(from, to, i / (float)segments));
            }
            int curves = spline.Closed ? spline.Count : spline.Count - 1;
            var knotTs = new Dictionary<float, int>();
            for (int i = 1; i < curves; i++)
            {
                float kt = spline.CurveToSplineT(i);
                if (kt > from && kt < to)
                {
                    ts.Add(kt);
                    knotTs[kt] = i;
                }
            }
            int sides = Math.Max(m_Sides, 3);
            bool loop = spline.Closed && from <= 0f && to >= 1f;
            int first = vertices.Count;
            int rings = 0;
            Vector3 startCenter = default, endCenter = default, startForward = default, endForward = default;
            foreach (float t in ts)
            {
                spline.Evaluate(t, out float3 p, out float3 tan, out float3 up);
                Vector3 f = ((Vector3)tan).normalized;
                if (knotTs.TryGetValue(t, out int knot))
                {
                    // At a knot the ring faces the bisector of the incoming and outgoing directions.
                    Vector3 dirIn = ((Vector3)CurveUtility.EvaluateTangent(spline.GetCurve(knot - 1), 1f)).normalized;
                    Vector3 dirOut = ((Vector3)CurveUtility.EvaluateTangent(spline.GetCurve(knot), 0f)).normalized;
                    Vector3 bisector = (dirIn + dirOut).normalized;
                    f = bisector == Vector3.zero ? f : bisector;
                }
                if (f == Vector3.zero)
                {
                    f = Vector3.forward;
                }
                Vector3 right = Vector3.Cross(up, f).normalized;
                if (right == Vector3.zero)
                {
                    right = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f).normalized;
                }
                Vector3 upO = Vector3.Cross(f, right);
                for (int s = 0; s < sides; s++)
                {
                    float a = s * 2f * Mathf.PI / sides;
                    Vector3 n = right * Mathf.Cos(a) + upO * Mathf.Sin(a);
                    vertices.Add((Vector3)p + n * m_Radius);
                    normals.Add(n);
                    uvs.Add(new Vector2(s / (float)sides, t * length));
                }
                if (rings == 0)
                {
                    startCenter = p;
                    startForward = f;
                }
                endCenter = p;
                endForward = f;
                rings++;
            }
            for (int r = 0; r < rings - 1; r++)
            {
                for (int s = 0; s < sides; s++)
                {
                    int a = first + r * sides + s, b = first + r * sides + (s + 1) % sides;
                    int c = a + sides, d = b + sides;
                    triangles.Add(a); triangles.Add(b); triangles.Add(c);
                    triangles.Add(b); triangles.Add(d); triangles.Add(c);
                }
            }
            if (m_Capped && !loop && rings > 1)
            {
                AddCap(first, sides, startCenter, -startForward, true, vertices, normals, uvs, triangles);
                AddCap(first + (rings - 1) * sides, sides, endCenter, endForward, false, vertices, normals, uvs, triangles);
            }
        }

        static void AddCap(int ring, int sides, Vector3 center, Vector3 normal, bool start,
            List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> triangles)
        {
            int c = vertices.Count;
            vertices.Add(center);
            normals.Add(normal);
            uvs.Add(new Vector2(0.5f, 0.5f));
            for (int s = 0; s < sides; s++)
            {
                vertices.Add(vertices[ring + s]);
                normals.Add(normal);
                float a = s * 2f * Mathf.PI / sides;
                uvs.Add(new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
            }
            for (int s = 0; s < sides; s++)
            {
                int a = c + 1 + s, b = c + 1 + (s + 1) % sides;
                if (start)
                {
                    triangles.Add(c); triangles.Add(b); triangles.Add(a);
                }
                else
                {
                    triangles.Add(c); triangles.Add(a); triangles.Add(b);
                }
            }
        }
    }
}
