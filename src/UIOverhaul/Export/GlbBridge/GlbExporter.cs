/*
 * Writes a GameObject hierarchy as a binary glTF (GLB) file with SharpGLTF: one node per active
 * GameObject with its local position, rotation and scale, one mesh per MeshFilter/MeshRenderer
 * pair (one primitive per sub-mesh, with positions, normals and UVs) and one PBR material per
 * Unity material (base colour and main texture). Unity's left-handed axes become glTF's
 * right-handed ones by mirroring X, which also reverses the triangle winding; V is flipped for
 * glTF's top-left texture origin.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SharpGLTF.Memory;
using UnityEngine;
using Gltf = SharpGLTF.Schema2;
using Num = System.Numerics;

namespace UIOverhaul.Export.GlbBridge
{
    /// <summary>
    /// ExportToFile creates one Writer, adds a scene node for the root and hands it to AddNode.
    /// AddNode sets each node's transform and mesh, then creates a child node for every active
    /// child and recurses, so the node tree mirrors the active hierarchy. Meshes are cached per
    /// mesh-and-material-set key and materials per Unity material, so shared ones are stored once
    /// in the model. Everything stays in the Writer's ModelRoot until SaveGLB writes the file at
    /// the end.
    /// </summary>
    public static class GlbExporter
    {
        /// <summary>
        /// Writes <paramref name="root"/> and its active descendants to <paramref name="path"/>.
        /// The work is done on the calling (main) thread, since it reads Unity objects; the task
        /// is already complete when returned. False, with the reason logged, when it fails.
        /// </summary>
        public static Task<bool> ExportToFile(GameObject root, string path)
        {
            // Any failure, including in SaveGLB, comes back as a completed false result, never as
            // a faulted task.
            try
            {
                var writer = new Writer();
                // The root node takes the root's own local transform, and the root is added even
                // when inactive.
                writer.AddNode(writer.Model.UseScene("Scene").CreateNode(root.name), root.transform);
                writer.Model.SaveGLB(path);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[GlbExporter] Export to '{path}' failed: {ex}");
                return Task.FromResult(false);
            }
        }

        private sealed class Writer
        {
            /// <summary>
            /// One ModelRoot per export; every buffer view, accessor, mesh and material below is
            /// created in it.
            /// </summary>
            public readonly Gltf.ModelRoot Model = Gltf.ModelRoot.CreateModel();
            private readonly Dictionary<Material, Gltf.Material> _materials = new Dictionary<Material, Gltf.Material>();
            /// <summary>
            /// A cached null records a mesh with nothing to draw, so later nodes sharing it skip it
            /// without re-reading.
            /// </summary>
            private readonly Dictionary<string, Gltf.Mesh> _meshes = new Dictionary<string, Gltf.Mesh>();
            /// <summary>
            /// Created at the first null material slot and shared from then on.
            /// </summary>
            private Gltf.Material _defaultMaterial;

            public void AddNode(Gltf.Node node, Transform t)
            {
                Vector3 p = t.localPosition;
                Quaternion r = t.localRotation;
                Vector3 s = t.localScale;
                // AffineTransform takes scale, rotation and translation in that order. The
                // rotation gets the same X mirror as positions (y and z negated) and is
                // normalised.
                node.LocalTransform = new SharpGLTF.Transforms.AffineTransform(
                    new Num.Vector3(s.x, s.y, s.z),
                    Num.Quaternion.Normalize(new Num.Quaternion(r.x, -r.y, -r.z, r.w)),
                    new Num.Vector3(-p.x, p.y, p.z));

                var filter = t.GetComponent<MeshFilter>();
                var renderer = t.GetComponent<MeshRenderer>();
                // Nodes without a usable mesh or with a disabled renderer stay plain transform
                // nodes; UseMesh may also return null.
                if (filter != null && filter.sharedMesh != null && renderer != null && renderer.enabled)
                    node.Mesh = UseMesh(filter.sharedMesh, renderer.sharedMaterials);

                for (int i = 0; i < t.childCount; i++)
                {
                    Transform child = t.GetChild(i);
                    if (child.gameObject.activeSelf)
                        AddNode(node.CreateNode(child.name), child);
                }
            }

            private Gltf.Mesh UseMesh(Mesh mesh, Material[] materials)
            {
                // The key holds the mesh's instance id plus every material slot, repeats included,
                // with 0 for null.
                string key = mesh.GetInstanceID().ToString();
                if (materials != null)
                    foreach (var m in materials)
                        key += "/" + (m != null ? m.GetInstanceID() : 0);
                if (_meshes.TryGetValue(key, out var cached)) return cached;

                // Mirroring X turns the winding around, so each triangle is written as (a, c, b).
                var subMeshes = new List<uint[]>();
                // A zero sub-mesh count still reads mesh.triangles once. Every sub-mesh gets an
                // entry, even an empty one, so list positions keep matching material slots.
                for (int sub = 0; sub < Math.Max(1, mesh.subMeshCount); sub++)
                {
                    int[] triangles = mesh.subMeshCount > 0 ? mesh.GetTriangles(sub) : mesh.triangles;
                    // The length is cut to a multiple of three; for example, 8 indices keep 6.
                    var indices = new uint[triangles == null ? 0 : triangles.Length - triangles.Length % 3];
                    for (int i = 0; i < indices.Length; i += 3)
                    {
                        indices[i] = (uint)triangles[i];
                        indices[i + 1] = (uint)triangles[i + 2];
                        indices[i + 2] = (uint)triangles[i + 1];
                    }
                    subMeshes.Add(indices);
                }
                Vector3[] vertices = mesh.vertices;
                if (vertices == null || vertices.Length == 0 || subMeshes.TrueForAll(indices => indices.Length == 0))
                    return _meshes[key] = null;

                Vector3[] normals = mesh.normals;
                Vector2[] uv = mesh.uv;

                var positions = new Num.Vector3[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                    positions[i] = new Num.Vector3(-vertices[i].x, vertices[i].y, vertices[i].z);
                // The position, normal and UV accessors are created once and shared by every
                // primitive of this mesh.
                Gltf.Accessor positionAcc = VertexAccessor(positions, AttributeFormat.Float3);

                Gltf.Accessor normalAcc = null;
                if (normals != null && normals.Length == vertices.Length)
                {
                    var n = new Num.Vector3[normals.Length];
                    for (int i = 0; i < normals.Length; i++)
                    {
                        var v = new Num.Vector3(-normals[i].x, normals[i].y, normals[i].z);
                        // Mirrored normals are renormalised, and zero-length ones become +Y.
                        n[i] = v.LengthSquared() > 0f ? Num.Vector3.Normalize(v) : Num.Vector3.UnitY;
                    }
                    normalAcc = VertexAccessor(n, AttributeFormat.Float3);
                }

                Gltf.Accessor uvAcc = null;
                if (uv != null && uv.Length == vertices.Length)
                {
                    var texcoords = new Num.Vector2[uv.Length];
                    for (int i = 0; i < uv.Length; i++)
                        texcoords[i] = new Num.Vector2(uv[i].x, 1f - uv[i].y);
                    uvAcc = VertexAccessor(texcoords, AttributeFormat.Float2);
                }

                var result = Model.CreateMesh(mesh.name);
                for (int sub = 0; sub < subMeshes.Count; sub++)
                {
                    uint[] indices = subMeshes[sub];
                    // Empty sub-meshes get no primitive. A sub-mesh's material is picked by its
                    // own index, with later sub-meshes reusing the last material.
                    if (indices.Length == 0) continue;
                    // The 32-bit indices are copied as raw bytes into their own index buffer view.
                    var indexView = Model.UseBufferView(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray(), 0, null, 0,
                        Gltf.BufferMode.ELEMENT_ARRAY_BUFFER);
                    var indexAcc = Model.CreateAccessor();
                    indexAcc.SetIndexData(indexView, 0, indices.Length, Gltf.IndexEncodingType.UNSIGNED_INT);

                    var primitive = result.CreatePrimitive();
                    primitive.SetVertexAccessor("POSITION", positionAcc);
                    if (normalAcc != null) primitive.SetVertexAccessor("NORMAL", normalAcc);
                    if (uvAcc != null) primitive.SetVertexAccessor("TEXCOORD_0", uvAcc);
                    primitive.SetIndexAccessor(indexAcc);
                    primitive.Material = UseMaterial(materials != null && materials.Length > 0
                        ? materials[Math.Min(sub, materials.Length - 1)]
                        : null);
                }

                _meshes[key] = result;
                return result;
            }

            /// <summary>
            /// Copies the struct array's raw bytes into a new vertex buffer view and describes it
            /// with an accessor of data.Length elements.
            /// </summary>
            private Gltf.Accessor VertexAccessor<T>(T[] data, AttributeFormat format) where T : struct
            {
                var view = Model.UseBufferView(MemoryMarshal.AsBytes(data.AsSpan()).ToArray(), 0, null, 0,
                    Gltf.BufferMode.ARRAY_BUFFER);
                var accessor = Model.CreateAccessor();
                accessor.SetVertexData(view, 0, data.Length, format);
                return accessor;
            }

            /// <summary>
            /// A null material maps to one shared untextured Default. Any other material is
            /// converted once per Unity Material instance.
            /// </summary>
            private Gltf.Material UseMaterial(Material source)
            {
                if (source == null)
                {
                    if (_defaultMaterial == null)
                    {
                        _defaultMaterial = Model.CreateMaterial("Default");
                        _defaultMaterial.InitializePBRMetallicRoughness();
                    }
                    return _defaultMaterial;
                }
                if (_materials.TryGetValue(source, out var cached)) return cached;

                var material = Model.CreateMaterial(source.name);
                material.InitializePBRMetallicRoughness();
                Color c = source.HasProperty("_BaseColor") ? source.GetColor("_BaseColor") : source.color;
                // RGB is converted to linear while alpha is kept; metallic is forced to 0.
                material.FindChannel("BaseColor").Value.Parameters[0].Value =
                    new Num.Vector4(ToLinear(c.r), ToLinear(c.g), ToLinear(c.b), c.a);
                material.FindChannel("MetallicRoughness").Value.SetFactor("MetallicFactor", 0f);
                // Any alpha below 1 switches the material to blended transparency.
                if (c.a < 1f) material.Alpha = Gltf.AlphaMode.BLEND;

                // Only a Texture2D main texture is embedded, as PNG. If encoding throws, the
                // texture is left out with a warning and the material keeps its colour.
                if (source.mainTexture is Texture2D texture)
                {
                    try
                    {
                        byte[] png = texture.EncodeToPNG();
                        if (png != null && png.Length > 0)
                            material.FindChannel("BaseColor").Value.SetTexture(0, Model.UseImage(new MemoryImage(png)));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[GlbExporter] Texture '{texture.name}' left out: {ex.Message}");
                    }
                }

                _materials[source] = material;
                return material;
            }

            // Unity colours are authored in sRGB; glTF's baseColorFactor is linear.
            private static float ToLinear(float c)
            {
                // The sRGB decoding curve. Example: 0.5 becomes about 0.214, and 0.04 takes the
                // linear branch to about 0.0031.
                return c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4f);
            }
        }
    }
}
