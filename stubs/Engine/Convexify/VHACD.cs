// Stand-in for Doji Convexify (V-HACD convex decomposition). Compute splits the sub-mesh into its connected parts
// (vertices joined by position) and returns the convex hull of each part (incremental 3D hull; a flat part gets a
// two-sided polygon), at most MaxConvexHulls of them (the smallest parts share the last hull); it does not carve
// concave parts further or reduce hull vertices. GenerateColliders adds one convex MeshCollider per hull.
// Namespace Convexify, the one spelling src uses (ConvexifyTest names Convexify.VHACD).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Convexify
{
    [Serializable]
    public class Parameters
    {
        /// <summary>
        /// Compute reads only MaxConvexHulls. Resolution, MinimumVolumePercentErrorAllowed,
        /// MaxNumVerticesPerCH and MaxRecursionDepth have no effect here, whereas V-HACD uses them
        /// for voxelization, to decide when to stop splitting, and to cap hull vertex counts.
        /// </summary>
        public int Resolution = 400000;
        public int MaxConvexHulls = 64;
        public float MinimumVolumePercentErrorAllowed = 1f;
        public int MaxNumVerticesPerCH = 64;
        public int MaxRecursionDepth = 10;
    }

    public class VHACD
    {
        public Parameters Parameters = new Parameters();

        public List<Mesh> Compute(Mesh mesh, int subMeshIndex)
        {
            var hulls = new List<Mesh>();
            if (mesh == null || subMeshIndex < 0 || subMeshIndex >= Math.Max(1, mesh.subMeshCount))
            {
                return hulls;
            }
            var vertices = mesh.vertices;
            var triangles = mesh.GetTriangles(subMeshIndex);

            // Parts: union-find over triangles, joining vertices that share a position.
            var parent = Enumerable.Range(0, vertices.Length).ToArray();
            int Find(int i)
            {
                while (parent[i] != i)
                {
                    i = parent[i] = parent[parent[i]];
                }
                return i;
            }
            void Join(int a, int b) => parent[Find(a)] = Find(b);
            var byPosition = new Dictionary<Vector3, int>();
            for (var i = 0; i < vertices.Length; i++)
            {
                if (byPosition.TryGetValue(vertices[i], out var first))
                {
                    Join(i, first);
                }
                else
                {
                    byPosition[vertices[i]] = i;
                }
            }
            for (var t = 0; t + 2 < triangles.Length; t += 3)
            {
                Join(triangles[t], triangles[t + 1]);
                Join(triangles[t], triangles[t + 2]);
            }
            var parts = new Dictionary<int, HashSet<Vector3>>();
            foreach (var index in triangles)
            {
                var root = Find(index);
                if (!parts.TryGetValue(root, out var set))
                {
                    parts[root] = set = new HashSet<Vector3>();
                }
                set.Add(vertices[index]);
            }
            var ordered = parts.Values.OrderByDescending(p => p.Count).Select(p => p.ToList()).ToList();
            var max = Math.Max(1, Parameters.MaxConvexHulls);
            if (ordered.Count > max)
            {
                var rest = ordered.Skip(max - 1).SelectMany(p => p).ToList();
                ordered = ordered.Take(max - 1).ToList();
                ordered.Add(rest);
            }
            foreach (var points in ordered)
            {
                var hull = Hull(points);
                if (hull != null)
                {
                    hull.name = mesh.name + " hull " + hulls.Count;
                    hulls.Add(hull);
                }
            }
            return hulls;
        }

        public List<MeshCollider> GenerateColliders(List<Mesh> convexMeshes, GameObject target)
        {
            var colliders = new List<MeshCollider>();
            foreach (var hull in convexMeshes ?? new List<Mesh>())
            {
                var collider = target.AddComponent<MeshCollider>();
                collider.sharedMesh = hull;
                collider.convex = true;
                colliders.Add(collider);
            }
            return colliders;
        }

        // Incremental convex hull; null when the points span no area.
        private static Mesh Hull(List<Vector3> points)
        {
            var p = points.Select(v => new Vec(v.x, v.y, v.z)).ToList();
            if (p.Count < 3)
            {
                return null;
            }
            var size = p.Aggregate(0.0, (m, v) => Math.Max(m, Math.Max(Math.Abs(v.X), Math.Max(Math.Abs(v.Y), Math.Abs(v.Z)))));
            var eps = Math.Max(size, 1e-9) * 1e-7;
            var i0 = 0;
            for (var i = 1; i < p.Count; i++)
            {
                if (p[i].X < p[i0].X)
                {
                    i0 = i;
                }
            }
            var i1 = ArgMax(p, v => (v - p[i0]).Length);
            var i2 = ArgMax(p, v => Vec.Cross(p[i1] - p[i0], v - p[i0]).Length);
            var normal = Vec.Cross(p[i1] - p[i0], p[i2] - p[i0]);
            if (normal.Length <= eps * eps)
            {
                return null;
            }
            var i3 = ArgMax(p, v => Math.Abs(Vec.Dot(normal.Normalized, v - p[i0])));
            if (Math.Abs(Vec.Dot(normal.Normalized, p[i3] - p[i0])) <= eps)
            {
                return Flat(p, p[i0], normal.Normalized);
            }

            var faces = new List<int[]>();
            var centre = (p[i0] + p[i1] + p[i2] + p[i3]) * 0.25;
            void AddFace(int a, int b, int c)
            {
                var n = Vec.Cross(p[b] - p[a], p[c] - p[a]);
                faces.Add(Vec.Dot(n, p[a] - centre) >= 0 ? new[] { a, b, c } : new[] { a, c, b });
            }
            AddFace(i0, i1, i2);
            AddFace(i0, i1, i3);
            AddFace(i0, i2, i3);
            AddFace(i1, i2, i3);
            var normals = faces.Select(f => Vec.Cross(p[f[1]] - p[f[0]], p[f[2]] - p[f[0]]).Normalized).ToList();

            for (var i = 0; i < p.Count; i++)
            {
                if (i == i0 || i == i1 || i == i2 || i == i3)
                {
                    continue;
                }
                var visible = new List<int>();
                for (var f = 0; f < faces.Count; f++)
                {
                    if (Vec.Dot(normals[f], p[i] - p[faces[f][0]]) > eps)
                    {
                        visible.Add(f);
                    }
                }
                if (visible.Count == 0)
                {
                    continue;
                }
                var edges = new HashSet<(int, int)>();
                foreach (var f in visible)
                {
                    var face = faces[f];
                    for (var e = 0; e < 3; e++)
                    {
                        var edge = (face[e], face[(e + 1) % 3]);
                        if (!edges.Remove((edge.Item2, edge.Item1)))
                        {
                            edges.Add(edge);
                        }
                    }
                }
                for (var k = visible.Count - 1; k >= 0; k--)
                {
                    // Swap-remove (visible is ascending, so later indices go first).
                    var f = visible[k];
                    var last = faces.Count - 1;
                    faces[f] = faces[last];
                    normals[f] = normals[last];
                    faces.RemoveAt(last);
                    normals.RemoveAt(last);
                }
                foreach (var (a, b) in edges)
                {
                    faces.Add(new[] { a, b, i });
                    normals.Add(Vec.Cross(p[b] - p[a], p[i] - p[a]).Normalized);
                }
            }
            return ToMesh(p, faces.SelectMany(f => f).ToList());
        }

        // Coplanar points: the 2D hull (monotone chain) in their plane, as a two-sided fan.
        private static Mesh Flat(List<Vec> p, Vec origin, Vec normal)
        {
            var u = Vec.Cross(normal, Math.Abs(normal.X) < 0.9 ? new Vec(1, 0, 0) : new Vec(0, 1, 0)).Normalized;
            var w = Vec.Cross(normal, u);
            var order = Enumerable.Range(0, p.Count)
                .Select(i => (i, x: Vec.Dot(p[i] - origin, u), y: Vec.Dot(p[i] - origin, w)))
                .OrderBy(t => t.x).ThenBy(t => t.y).ToList();
            double Turn((int i, double x, double y) o, (int i, double x, double y) a, (int i, double x, double y) b) =>
                (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
            var hull = new List<(int i, double x, double y)>();
            foreach (var pass in new[] { order, Enumerable.Reverse(order).ToList() })
            {
                var start = hull.Count;
                foreach (var t in pass)
                {
                    while (hull.Count >= start + 2 && Turn(hull[hull.Count - 2], hull[hull.Count - 1], t) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(t);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            if (hull.Count < 3)
            {
                return null;
            }
            var triangles = new List<int>();
            for (var k = 1; k + 1 < hull.Count; k++)
            {
                triangles.AddRange(new[] { hull[0].i, hull[k + 1].i, hull[k].i, hull[0].i, hull[k].i, hull[k + 1].i });
            }
            return ToMesh(p, triangles);
        }

        private static Mesh ToMesh(List<Vec> p, List<int> triangles)
        {
            var remap = new Dictionary<int, int>();
            var vertices = new List<Vector3>();
            var indices = new int[triangles.Count];
            for (var k = 0; k < triangles.Count; k++)
            {
                if (!remap.TryGetValue(triangles[k], out var index))
                {
                    remap[triangles[k]] = index = vertices.Count;
                    var v = p[triangles[k]];
                    vertices.Add(new Vector3((float)v.X, (float)v.Y, (float)v.Z));
                }
                indices[k] = index;
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = indices };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static int ArgMax(List<Vec> p, Func<Vec, double> score)
        {
            var best = 0;
            var bestScore = double.MinValue;
            for (var i = 0; i < p.Count; i++)
            {
                var s = score(p[i]);
                if (s > bestScore)
                {
                    best = i;
                    bestScore = s;
                }
            }
            return best;
        }

        private readonly struct Vec
        {
            public readonly double X, Y, Z;
            public Vec(double x, double y, double z) { X = x; Y = y; Z = z; }
            public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
            public Vec Normalized => Length > 0 ? this * (1.0 / Length) : this;
            public static Vec operator +(Vec a, Vec b) => new Vec(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
            public static Vec operator -(Vec a, Vec b) => new Vec(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
            public static Vec operator *(Vec a, double s) => new Vec(a.X * s, a.Y * s, a.Z * s);
            public static double Dot(Vec a, Vec b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
            public static Vec Cross(Vec a, Vec b) => new Vec(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
    }
}
