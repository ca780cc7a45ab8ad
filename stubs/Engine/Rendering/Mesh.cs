// Stand-in for Unity's UnityEngine.Mesh and CombineInstance: holds real vertex and index data (normals, bounds and tangents computed for real); nothing is uploaded anywhere.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5,
    }

    /// <summary>
    /// Unity's CombineInstance also carries lightmapScaleOffset and realtimeLightmapScaleOffset,
    /// and this stub has neither.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Every array below is replaced, never changed in place, so copies of a Mesh (and of the
    // components that point at it) never share mutable state.
    public sealed class Mesh : Object
    {
        private struct SubMesh
        {
            public int[] indices;
            public MeshTopology topology;
        }

        private static readonly Vector3[] s_NoVertices = new Vector3[0];

        private Vector3[] m_Vertices = s_NoVertices;
        private Vector3[] m_Normals;
        private Vector4[] m_Tangents;
        private Color[] m_Colors;
        private readonly Vector2[][] m_UVs = new Vector2[8][];
        private SubMesh[] m_SubMeshes = new SubMesh[0];
        private Bounds m_Bounds;
        private IndexFormat m_IndexFormat = IndexFormat.UInt16;

        public Mesh()
        {
        }

        // The MeshFilter whose `mesh` made (or was given) this mesh.
        internal MeshFilter InstanceOwner;

        internal Vector3[] VerticesNoCopy => m_Vertices;

        /// <summary>
        /// This is always true here, because UploadMeshData never frees the data. In Unity it
        /// becomes false after UploadMeshData(true).
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;

        public IndexFormat indexFormat
        {
            get => m_IndexFormat;
            set => m_IndexFormat = value;
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => SetVertexArray(value == null ? s_NoVertices : (Vector3[])value.Clone());
        }

        public Vector3[] normals
        {
            get => Copy(m_Normals);
            set => Assign(ref m_Normals, value, "normals");
        }

        public Vector4[] tangents
        {
            get => Copy(m_Tangents);
            set => Assign(ref m_Tangents, value, "tangents");
        }

        public Color[] colors
        {
            get => Copy(m_Colors);
            set => Assign(ref m_Colors, value, "colors");
        }

        public Color32[] colors32
        {
            get
            {
                if (m_Colors == null)
                {
                    return new Color32[0];
                }
                var result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set => Assign(ref m_Colors, ToColors(value), "colors32");
        }

        public Vector2[] uv
        {
            get => Copy(m_UVs[0]);
            set => Assign(ref m_UVs[0], value, "uv");
        }

        public Vector2[] uv2
        {
            get => Copy(m_UVs[1]);
            set => Assign(ref m_UVs[1], value, "uv2");
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("subMeshCount can't be negative");
                }
                var subs = new SubMesh[value];
                for (int i = 0; i < value; i++)
                {
                    subs[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new SubMesh { indices = new int[0] };
                }
                m_SubMeshes = subs;
            }
        }

        // Every triangle sub-mesh, one after the other (as Unity's Mesh.triangles).
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (SubMesh sub in m_SubMeshes)
                {
                    if (sub.topology == MeshTopology.Triangles)
                    {
                        all.AddRange(sub.indices);
                    }
                }
                return all.ToArray();
            }
            set
            {
                int[] tris = value ?? new int[0];
                if (!CheckIndices(tris, MeshTopology.Triangles, 0, "triangles"))
                {
                    return;
                }
                m_SubMeshes = new[] { new SubMesh { indices = (int[])tris.Clone(), topology = MeshTopology.Triangles } };
                RecalculateBounds();
            }
        }

        /// <summary>
        /// keepVertexLayout is ignored. In Unity it only decides whether the vertex attribute
        /// layout is kept, which this stub does not model.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = s_NoVertices;
            m_Normals = null;
            m_Tangents = null;
            m_Colors = null;
            for (int i = 0; i < m_UVs.Length; i++)
            {
                m_UVs[i] = null;
            }
            m_SubMeshes = new SubMesh[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void SetVertices(List<Vector3> inVertices) => SetVertexArray(inVertices == null ? s_NoVertices : inVertices.ToArray());

        public void SetVertices(Vector3[] inVertices) => SetVertexArray(inVertices == null ? s_NoVertices : (Vector3[])inVertices.Clone());

        public void SetNormals(List<Vector3> inNormals) => Assign(ref m_Normals, inNormals?.ToArray(), "normals");

        public void SetNormals(Vector3[] inNormals) => Assign(ref m_Normals, inNormals, "normals");

        public void SetColors(List<Color> inColors) => Assign(ref m_Colors, inColors?.ToArray(), "colors");

        public void SetColors(Color[] inColors) => Assign(ref m_Colors, inColors, "colors");

        public void SetColors(List<Color32> inColors) => Assign(ref m_Colors, ToColors(inColors?.ToArray()), "colors");

        public void SetColors(Color32[] inColors) => Assign(ref m_Colors, ToColors(inColors), "colors");

        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());

        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel < 0 || channel >= m_UVs.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(channel));
            }
            Assign(ref m_UVs[channel], uvs, "uv");
        }

        public int[] GetTriangles(int submesh)
        {
            SubMesh sub = GetSubMesh(submesh);
            return sub.topology == MeshTopology.Triangles ? (int[])sub.indices.Clone() : new int[0];
        }

        public int[] GetIndices(int submesh) => (int[])GetSubMesh(submesh).indices.Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length && !(submesh == 0 && m_SubMeshes.Length == 0))
            {
                Debug.LogError($"Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] data = indices ?? new int[0];
            if (!CheckIndices(data, topology, baseVertex, "indices"))
            {
                return;
            }
            if (m_SubMeshes.Length == 0)
            {
                subMeshCount = 1;
            }
            var copy = new int[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                copy[i] = data[i] + baseVertex;
            }
            var subs = (SubMesh[])m_SubMeshes.Clone();
            subs[submesh] = new SubMesh { indices = copy, topology = topology };
            m_SubMeshes = subs;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Per vertex: the sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (int[] tri in TriangleLists())
            {
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    int a = tri[i], b = tri[i + 1], c = tri[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    sums[a] += n;
                    sums[b] += n;
                    sums[c] += n;
                }
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            m_Normals = sums;
        }

        public void RecalculateTangents()
        {
            Vector2[] uv0 = m_UVs[0];
            if (m_Normals == null || uv0 == null)
            {
                return;
            }
            int n = m_Vertices.Length;
            var tan = new Vector3[n];
            var bit = new Vector3[n];
            foreach (int[] tri in TriangleLists())
            {
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    int a = tri[i], b = tri[i + 1], c = tri[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    Vector2 d1 = uv0[b] - uv0[a], d2 = uv0[c] - uv0[a];
                    float r = d1.x * d2.y - d2.x * d1.y;
                    if (Mathf.Abs(r) < 1e-12f)
                    {
                        continue;
                    }
                    r = 1f / r;
                    Vector3 s = (e1 * d2.y - e2 * d1.y) * r;
                    Vector3 t = (e2 * d1.x - e1 * d2.x) * r;
                    tan[a] += s; tan[b] += s; tan[c] += s;
                    bit[a] += t; bit[b] += t; bit[c] += t;
                }
            }
            var result = new Vector4[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 nor = m_Normals[i];
                Vector3 t = (tan[i] - nor * Vector3.Dot(nor, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(nor, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// The body is empty. Unity sends the mesh data to the GPU here and, when
        /// markNoLongerReadable is true, frees the CPU-side copy so the arrays can no longer be
        /// read. In this stub every array stays readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        /// <summary>
        /// hasLightmapData is ignored. In Unity, true makes each instance's lightmap UVs be scaled
        /// and offset by its lightmapScaleOffset, which this stub neither stores nor applies.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var cols = new List<Color>();
            var uvs = new List<Vector2>[m_UVs.Length];
            bool hasNormals = false, hasTangents = false, hasColors = false;
            var hasUV = new bool[m_UVs.Length];
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                hasNormals |= ci.mesh.m_Normals != null;
                hasTangents |= ci.mesh.m_Tangents != null;
                hasColors |= ci.mesh.m_Colors != null;
                for (int c = 0; c < m_UVs.Length; c++)
                {
                    hasUV[c] |= ci.mesh.m_UVs[c] != null;
                }
            }
            var subs = new List<SubMesh>();
            var merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh src = ci.mesh;
                if (src == null)
                {
                    continue;
                }
                Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 nm = m.inverse.transpose;
                int offset = verts.Count;
                int count = src.m_Vertices.Length;
                for (int i = 0; i < count; i++)
                {
                    verts.Add(m.MultiplyPoint3x4(src.m_Vertices[i]));
                    if (hasNormals)
                    {
                        norms.Add(src.m_Normals != null ? nm.MultiplyVector(src.m_Normals[i]).normalized : Vector3.zero);
                    }
                    if (hasTangents)
                    {
                        Vector4 t = src.m_Tangents != null ? src.m_Tangents[i] : Vector4.zero;
                        Vector3 tv = m.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                        tans.Add(new Vector4(tv.x, tv.y, tv.z, t.w));
                    }
                    if (hasColors)
                    {
                        cols.Add(src.m_Colors != null ? src.m_Colors[i] : Color.white);
                    }
                    for (int c = 0; c < m_UVs.Length; c++)
                    {
                        if (hasUV[c])
                        {
                            (uvs[c] ??= new List<Vector2>()).Add(src.m_UVs[c] != null ? src.m_UVs[c][i] : Vector2.zero);
                        }
                    }
                }
                SubMesh sub = ci.subMeshIndex >= 0 && ci.subMeshIndex < src.m_SubMeshes.Length ? src.m_SubMeshes[ci.subMeshIndex] : new SubMesh { indices = new int[0] };
                var shifted = new int[sub.indices.Length];
                for (int i = 0; i < shifted.Length; i++)
                {
                    shifted[i] = sub.indices[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    subs.Add(new SubMesh { indices = shifted, topology = sub.topology });
                }
            }
            if (verts.Count > 65535 && m_IndexFormat == IndexFormat.UInt16)
            {
                Debug.LogError("Mesh.CombineMeshes: the result has more than 65535 vertices; set indexFormat to UInt32 first.");
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = hasNormals ? norms.ToArray() : null;
            m_Tangents = hasTangents ? tans.ToArray() : null;
            m_Colors = hasColors ? cols.ToArray() : null;
            for (int c = 0; c < m_UVs.Length; c++)
            {
                m_UVs[c] = uvs[c]?.ToArray();
            }
            m_SubMeshes = mergeSubMeshes ? new[] { new SubMesh { indices = merged.ToArray(), topology = MeshTopology.Triangles } } : subs.ToArray();
            RecalculateBounds();
        }

        // A copy sharing the (never changed in place) arrays: Unity's instance mesh.
        internal Mesh Duplicate(string newName)
        {
            var copy = new Mesh
            {
                name = newName,
                m_Vertices = m_Vertices,
                m_Normals = m_Normals,
                m_Tangents = m_Tangents,
                m_Colors = m_Colors,
                m_SubMeshes = m_SubMeshes,
                m_Bounds = m_Bounds,
                m_IndexFormat = m_IndexFormat,
            };
            Array.Copy(m_UVs, copy.m_UVs, m_UVs.Length);
            return copy;
        }

        internal int[] TrianglesForCollision() => triangles;

        internal override Object CoreClone() => Duplicate(name);

        private IEnumerable<int[]> TriangleLists()
        {
            foreach (SubMesh sub in m_SubMeshes)
            {
                if (sub.topology == MeshTopology.Triangles)
                {
                    yield return sub.indices;
                }
            }
        }

        private SubMesh GetSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            }
            return m_SubMeshes[submesh];
        }

        private void SetVertexArray(Vector3[] value)
        {
            if (value.Length > 65535 && m_IndexFormat == IndexFormat.UInt16)
            {
                Debug.LogError($"Mesh.vertices is too large. A mesh may not have more than 65535 vertices with indexFormat UInt16 (mesh '{name}').");
                return;
            }
            if (value.Length < m_Vertices.Length)
            {
                foreach (SubMesh sub in m_SubMeshes)
                {
                    foreach (int index in sub.indices)
                    {
                        if (index >= value.Length)
                        {
                            Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                            return;
                        }
                    }
                }
            }
            if (value.Length != m_Vertices.Length)
            {
                // Unity resizes the other vertex channels to the new count.
                m_Normals = Resize(m_Normals, value.Length);
                m_Tangents = Resize(m_Tangents, value.Length);
                m_Colors = Resize(m_Colors, value.Length);
                for (int i = 0; i < m_UVs.Length; i++)
                {
                    m_UVs[i] = Resize(m_UVs[i], value.Length);
                }
            }
            m_Vertices = value;
        }

        private bool CheckIndices(int[] indices, MeshTopology topology, int baseVertex, string what)
        {
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0)
            {
                Debug.LogError($"Failed setting {what}. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int index in indices)
            {
                int v = index + baseVertex;
                if (v < 0 || v >= m_Vertices.Length)
                {
                    Debug.LogError($"Failed setting {what}. Some indices are referencing out of bounds vertices. IndexCount: {indices.Length}, VertexCount: {m_Vertices.Length}");
                    return false;
                }
            }
            return true;
        }

        // Unity ignores (with an error) a channel whose length differs from the vertex count.
        private void Assign<T>(ref T[] field, T[] value, string what)
        {
            if (value == null || value.Length == 0)
            {
                field = null;
                return;
            }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            field = (T[])value.Clone();
        }

        private static T[] Copy<T>(T[] value) => value == null ? new T[0] : (T[])value.Clone();

        private static T[] Resize<T>(T[] value, int length)
        {
            if (value == null)
            {
                return null;
            }
            var result = new T[length];
            Array.Copy(value, result, Math.Min(length, value.Length));
            return result;
        }

        private static Color[] ToColors(Color32[] value)
        {
            if (value == null)
            {
                return null;
            }
            var result = new Color[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = value[i];
            }
            return result;
        }
    }
}
