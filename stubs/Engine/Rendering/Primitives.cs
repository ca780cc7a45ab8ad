// Stand-in for Unity's GameObject.CreatePrimitive: real cube, sphere, capsule, cylinder, plane and quad meshes (Unity's sizes) with a MeshFilter, a MeshRenderer and the matching collider.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }

    public partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_PrimitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_DefaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = PrimitiveMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (s_DefaultMaterial == null)
            {
                // Every primitive shares one material built on the Universal Render Pipeline Lit
                // shader, created on the first call, whatever render pipeline is in use; Unity
                // gives primitives the default material of the active render pipeline instead.
                s_DefaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lit" };
            }
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube:
                    BoxCollider box = go.AddComponent<BoxCollider>();
                    box.center = Vector3.zero;
                    box.size = Vector3.one;
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>().radius = 0.5f;
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
                    capsule.radius = 0.5f;
                    capsule.height = 2f;
                    capsule.direction = 1;
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }

        private static Mesh PrimitiveMesh(PrimitiveType type)
        {
            if (s_PrimitiveMeshes.TryGetValue(type, out Mesh cached) && cached != null)
            {
                return cached;
            }
            var b = new PrimitiveBuilder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    b.Cube();
                    break;
                case PrimitiveType.Sphere:
                    b.Rings(SphereRings(0f), 24);
                    break;
                case PrimitiveType.Capsule:
                    b.Rings(SphereRings(0.5f), 24);
                    break;
                case PrimitiveType.Cylinder:
                    b.Cylinder(20);
                    break;
                case PrimitiveType.Plane:
                    b.Grid(10, 10f, new Vector3(0f, 1f, 0f));
                    break;
                default:
                    b.Grid(1, 1f, new Vector3(0f, 0f, -1f));
                    break;
            }
            Mesh mesh = b.Build(type.ToString());
            s_PrimitiveMeshes[type] = mesh;
            return mesh;
        }

        // Latitude rings (angle from +Y, y offset) of a 0.5-radius sphere; with a half-height offset
        // the equator is doubled and the halves pulled apart into a capsule.
        private static List<(float phi, float yOffset)> SphereRings(float halfLine)
        {
            var rings = new List<(float, float)>();
            const int lat = 16;
            for (int i = 0; i <= lat / 2; i++)
            {
                rings.Add((Mathf.PI * i / lat, halfLine));
            }
            for (int i = lat / 2; i <= lat; i++)
            {
                if (i == lat / 2 && halfLine == 0f)
                {
                    continue;
                }
                rings.Add((Mathf.PI * i / lat, -halfLine));
            }
            return rings;
        }

        private sealed class PrimitiveBuilder
        {
            private readonly List<Vector3> m_V = new List<Vector3>();
            private readonly List<Vector3> m_N = new List<Vector3>();
            private readonly List<Vector2> m_UV = new List<Vector2>();
            private readonly List<int> m_T = new List<int>();

            private int Add(Vector3 v, Vector3 n, Vector2 uv)
            {
                m_V.Add(v);
                m_N.Add(n);
                m_UV.Add(uv);
                return m_V.Count - 1;
            }

            private void Quad(int a, int b, int c, int d)
            {
                m_T.AddRange(new[] { a, b, c, a, c, d });
            }

            public void Cube()
            {
                Vector3[] normals = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
                foreach (Vector3 n in normals)
                {
                    Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                    Vector3 v = Vector3.Cross(n, u);
                    Vector3 c = n * 0.5f;
                    int i0 = Add(c - u * 0.5f - v * 0.5f, n, new Vector2(0f, 0f));
                    int i1 = Add(c + u * 0.5f - v * 0.5f, n, new Vector2(1f, 0f));
                    int i2 = Add(c + u * 0.5f + v * 0.5f, n, new Vector2(1f, 1f));
                    int i3 = Add(c - u * 0.5f + v * 0.5f, n, new Vector2(0f, 1f));
                    Quad(i0, i1, i2, i3);
                }
            }

            public void Rings(List<(float phi, float yOffset)> rings, int segments)
            {
                int start = m_V.Count;
                for (int r = 0; r < rings.Count; r++)
                {
                    (float phi, float yOffset) = rings[r];
                    for (int s = 0; s <= segments; s++)
                    {
                        float theta = 2f * Mathf.PI * s / segments;
                        var n = new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta));
                        Add(n * 0.5f + new Vector3(0f, yOffset, 0f), n, new Vector2((float)s / segments, 1f - (float)r / (rings.Count - 1)));
                    }
                }
                for (int r = 0; r + 1 < rings.Count; r++)
                {
                    for (int s = 0; s < segments; s++)
                    {
                        int a = start + r * (segments + 1) + s;
                        int b = a + segments + 1;
                        Quad(a, a + 1, b + 1, b);
                    }
                }
            }

            public void Cylinder(int segments)
            {
                int side = m_V.Count;
                for (int s = 0; s <= segments; s++)
                {
                    float theta = 2f * Mathf.PI * s / segments;
                    var n = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta));
                    Add(n * 0.5f + Vector3.down, n, new Vector2((float)s / segments, 0f));
                    Add(n * 0.5f + Vector3.up, n, new Vector2((float)s / segments, 1f));
                }
                for (int s = 0; s < segments; s++)
                {
                    int a = side + s * 2;
                    Quad(a, a + 2, a + 3, a + 1);
                }
                foreach (float y in new[] { -1f, 1f })
                {
                    var n = new Vector3(0f, y, 0f);
                    int center = Add(n, n, new Vector2(0.5f, 0.5f));
                    int ring = m_V.Count;
                    for (int s = 0; s <= segments; s++)
                    {
                        float theta = 2f * Mathf.PI * s / segments;
                        float cx = Mathf.Cos(theta), cz = Mathf.Sin(theta);
                        Add(new Vector3(cx * 0.5f, y, cz * 0.5f), n, new Vector2(cx * 0.5f + 0.5f, cz * 0.5f + 0.5f));
                    }
                    for (int s = 0; s < segments; s++)
                    {
                        m_T.AddRange(new[] { center, ring + s, ring + s + 1 });
                    }
                }
            }

            // A square grid of `cells` x `cells` cells, `size` across, facing `normal` (+Y: the XZ plane, -Z: the XY quad).
            public void Grid(int cells, float size, Vector3 normal)
            {
                int start = m_V.Count;
                for (int j = 0; j <= cells; j++)
                {
                    for (int i = 0; i <= cells; i++)
                    {
                        float a = (float)i / cells, b = (float)j / cells;
                        Vector3 p = normal.y != 0f
                            ? new Vector3((a - 0.5f) * size, 0f, (b - 0.5f) * size)
                            : new Vector3((a - 0.5f) * size, (b - 0.5f) * size, 0f);
                        Add(p, normal, new Vector2(a, b));
                    }
                }
                for (int j = 0; j < cells; j++)
                {
                    for (int i = 0; i < cells; i++)
                    {
                        int a = start + j * (cells + 1) + i;
                        Quad(a, a + 1, a + cells + 2, a + cells + 1);
                    }
                }
            }

            // Turns every triangle so its front (clockwise, Unity's convention) faces along its vertex normals.
            public Mesh Build(string name)
            {
                for (int i = 0; i + 2 < m_T.Count; i += 3)
                {
                    int a = m_T[i], b = m_T[i + 1], c = m_T[i + 2];
                    Vector3 face = Vector3.Cross(m_V[b] - m_V[a], m_V[c] - m_V[a]);
                    if (Vector3.Dot(face, m_N[a] + m_N[b] + m_N[c]) < 0f)
                    {
                        m_T[i + 1] = c;
                        m_T[i + 2] = b;
                    }
                }
                var mesh = new Mesh { name = name };
                mesh.SetVertices(m_V);
                mesh.SetNormals(m_N);
                mesh.SetUVs(0, m_UV);
                mesh.SetTriangles(m_T, 0);
                mesh.RecalculateTangents();
                return mesh;
            }
        }
    }
}
