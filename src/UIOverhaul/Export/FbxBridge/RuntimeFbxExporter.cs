/*
 * Writes a GameObject hierarchy as an FBX 7.4 file in its ASCII text form, without the Autodesk FBX
 * SDK: one Model per active GameObject (Lcl Translation / Rotation / Scaling), one Geometry per
 * MeshFilter/MeshRenderer pair (Vertices, PolygonVertexIndex with the last index of each triangle
 * stored as -(index + 1), Normals, UVs and per-triangle material indices) and one Material per
 * Unity material (diffuse colour and opacity), joined in Connections. Unity's left-handed axes
 * become FBX's right-handed Y-up axes by mirroring X, which also reverses the triangle winding;
 * lengths stay in metres (UnitScaleFactor 100 = 100 cm per unit).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace UIOverhaul.Export.FbxBridge
{
    /// <summary>
    /// Export drives one Writer per call. AddModel walks the hierarchy depth-first from the root:
    /// it appends each object's text block to one buffer and each parent link to a second. Build
    /// then wraps both buffers in the header, the global settings and a Definitions section whose
    /// counts come from what was added, so Build must come last. Every object id is drawn from one
    /// counter, so ids never repeat within a file. Geometries are shared per mesh-and-material-set
    /// key and materials per Unity material, so repeats are written once and only connected again.
    /// </summary>
    public static class RuntimeFbxExporter
    {
        /// <summary>
        /// Writes <paramref name="root"/> and its active descendants to <paramref name="path"/>.
        /// False, with the reason logged, when it fails.
        /// </summary>
        public static bool Export(GameObject root, string path)
        {
            // The whole text is built in memory before anything is written, so a failure while
            // walking the scene leaves the target file untouched.
            try
            {
                var writer = new Writer();
                // Parent id 0 links the root model to the FBX scene root. The root is added even
                // when inactive; only descendants are filtered by activeSelf.
                writer.AddModel(root.transform, 0);
                // UTF-8 without a byte-order mark, so the file starts directly with the FBX
                // comment header.
                File.WriteAllText(path, writer.Build(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RuntimeFbxExporter] Export to '{path}' failed: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Holds all state for one export; a new instance per Export keeps ids and caches from
        /// carrying over between files.
        /// </summary>
        private sealed class Writer
        {
            /// <summary>
            /// Model, Geometry and Material blocks are appended here in the order they are met.
            /// Build emits the C: lines from _connections as a separate section.
            /// </summary>
            private readonly StringBuilder _objects = new StringBuilder();
            private readonly StringBuilder _connections = new StringBuilder();
            /// <summary>
            /// Maps each Unity material already written to its FBX id, so its block appears once
            /// however many models use it.
            /// </summary>
            private readonly Dictionary<Material, long> _materials = new Dictionary<Material, long>();
            /// <summary>
            /// Maps a mesh-and-material-set key to the id of the geometry block already written for
            /// it.
            /// </summary>
            private readonly Dictionary<string, long> _geometries = new Dictionary<string, long>();
            /// <summary>
            /// Shared counter for every object kind. Starting high keeps ids clear of 0, which
            /// stands for the scene root in Connect and for "none" in geometryId and
            /// _defaultMaterial.
            /// </summary>
            private long _nextId = 1000000;
            /// <summary>
            /// Models are never cached, so they are counted here for Build's Definitions.
            /// </summary>
            private int _modelCount;
            /// <summary>
            /// Stays 0 until a null material slot is met; after that it holds the id of the single
            /// shared Default material.
            /// </summary>
            private long _defaultMaterial;

            /// <summary>
            /// Writes this Model block and its connections before recursing, so parents always
            /// precede their children in the output.
            /// </summary>
            public void AddModel(Transform t, long parentId)
            {
                var filter = t.GetComponent<MeshFilter>();
                var renderer = t.GetComponent<MeshRenderer>();
                // A missing filter or renderer, or a disabled renderer, makes this a "Null" model
                // with no geometry, but its transform and children are still written.
                Mesh mesh = filter != null && renderer != null && renderer.enabled ? filter.sharedMesh : null;
                List<Material> modelMaterials = null;
                long geometryId = 0;
                if (mesh != null)
                {
                    modelMaterials = new List<Material>();
                    // Geometry is resolved before this model's id is drawn; geometryId stays 0
                    // when the mesh has no usable triangles.
                    geometryId = UseGeometry(mesh, renderer.sharedMaterials, modelMaterials);
                }

                long id = _nextId++;
                _modelCount++;
                Vector3 p = t.localPosition;
                Vector3 r = ToFbxEuler(t.localRotation);
                Vector3 s = t.localScale;
                // Translation X is negated to match the mirrored vertex positions; scale needs no
                // sign change.
                _objects.Append("\tModel: ").Append(id).Append(", \"Model::").Append(Name(t.name)).Append("\", \"")
                    .Append(geometryId != 0 ? "Mesh" : "Null").Append("\" {\n")
                    .Append("\t\tVersion: 232\n\t\tProperties70:  {\n")
                    .Append("\t\t\tP: \"Lcl Translation\", \"Lcl Translation\", \"\", \"A\",").Append(Num(-p.x)).Append(',').Append(Num(p.y)).Append(',').Append(Num(p.z)).Append('\n')
                    .Append("\t\t\tP: \"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\",").Append(Num(r.x)).Append(',').Append(Num(r.y)).Append(',').Append(Num(r.z)).Append('\n')
                    .Append("\t\t\tP: \"Lcl Scaling\", \"Lcl Scaling\", \"\", \"A\",").Append(Num(s.x)).Append(',').Append(Num(s.y)).Append(',').Append(Num(s.z)).Append('\n')
                    .Append("\t\t}\n\t\tShading: T\n\t\tCulling: \"CullingOff\"\n\t}\n");
                // Child id first, then parent id.
                Connect(id, parentId);

                if (geometryId != 0)
                {
                    // Materials are connected in modelMaterials order, which is the order the
                    // geometry's material slot indices count in. A cached geometry gets the same
                    // order, since UseGeometry rebuilds the list the same way before the cache
                    // lookup.
                    Connect(geometryId, id);
                    foreach (var material in modelMaterials)
                        Connect(UseMaterial(material), id);
                }

                // A child whose own activeSelf is false is skipped along with its whole subtree.
                for (int i = 0; i < t.childCount; i++)
                {
                    Transform child = t.GetChild(i);
                    if (child.gameObject.activeSelf)
                        AddModel(child, id);
                }
            }

            /// <summary>
            /// Writes the mesh once per mesh and material set. <paramref name="modelMaterials"/> gets
            /// the distinct materials in the order the geometry's material indices refer to them.
            /// Returns 0 when the mesh has no triangles.
            /// </summary>
            private long UseGeometry(Mesh mesh, Material[] materials, List<Material> modelMaterials)
            {
                // A mesh reporting zero sub-meshes is still read once, through mesh.triangles.
                int subCount = Math.Max(1, mesh.subMeshCount);
                var polygonMaterial = new List<int>();
                var triangles = new List<int>();
                for (int sub = 0; sub < subCount; sub++)
                {
                    // Sub-meshes beyond the material array reuse its last entry. With no materials
                    // every slot is null, which UseMaterial maps to Default.
                    Material material = materials != null && materials.Length > 0 ? materials[Math.Min(sub, materials.Length - 1)] : null;
                    int[] tris = mesh.subMeshCount > 0 ? mesh.GetTriangles(sub) : mesh.triangles;
                    if (tris == null || tris.Length < 3) continue;
                    // Sub-meshes with the same material share one slot. Example: materials [A, B,
                    // A] over three sub-meshes give modelMaterials [A, B] and slots 0, 1, 0.
                    int slot = modelMaterials.IndexOf(material);
                    if (slot < 0)
                    {
                        slot = modelMaterials.Count;
                        modelMaterials.Add(material);
                    }
                    // One or two trailing indices that do not form a whole triangle are dropped.
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        triangles.Add(tris[i]);
                        triangles.Add(tris[i + 1]);
                        triangles.Add(tris[i + 2]);
                        polygonMaterial.Add(slot);
                    }
                }
                Vector3[] vertices = mesh.vertices;
                // Returning before an id is drawn makes the caller write a Null model and connect
                // no materials.
                if (triangles.Count == 0 || vertices == null || vertices.Length == 0) return 0;

                // The key is the mesh's instance id followed by the distinct materials in slot
                // order, with 0 for null. Example: mesh 12 with materials [id 345, null] gives
                // "12/345/0".
                string key = mesh.GetInstanceID().ToString();
                foreach (var m in modelMaterials)
                    key += "/" + (m != null ? m.GetInstanceID() : 0);
                // A reused id means the block is written once; each model using it still gets its
                // own connections.
                if (_geometries.TryGetValue(key, out long existing)) return existing;

                long id = _nextId++;
                _geometries[key] = id;
                // Normals or UVs whose count differs from the vertex count are left out entirely.
                Vector3[] normals = mesh.normals;
                Vector2[] uv = mesh.uv;
                bool hasNormals = normals != null && normals.Length == vertices.Length;
                bool hasUv = uv != null && uv.Length == vertices.Length;

                var positions = new List<float>(vertices.Length * 3);
                foreach (var v in vertices)
                {
                    positions.Add(-v.x);
                    positions.Add(v.y);
                    positions.Add(v.z);
                }

                // Mirroring X reverses the winding, so each triangle (a, b, c) is written as (a, c, b);
                // the last index of a polygon is stored as -(index + 1).
                var polygonIndex = new List<int>(triangles.Count);
                // corners holds the same reordered indices without the end-of-polygon encoding, so
                // that normals and UVs can be looked up per polygon corner.
                var corners = new List<int>(triangles.Count);
                for (int i = 0; i < triangles.Count; i += 3)
                {
                    corners.Add(triangles[i]);
                    corners.Add(triangles[i + 2]);
                    corners.Add(triangles[i + 1]);
                    polygonIndex.Add(triangles[i]);
                    polygonIndex.Add(triangles[i + 2]);
                    // Example: triangle (4, 5, 6) is written as 4, 6, -6, and a reader recovers
                    // the last index as -(-6) - 1 = 5.
                    polygonIndex.Add(-triangles[i + 1] - 1);
                }

                _objects.Append("\tGeometry: ").Append(id).Append(", \"Geometry::").Append(Name(mesh.name)).Append("\", \"Mesh\" {\n");
                AppendArray("\t\t", "Vertices", positions);
                AppendArray("\t\t", "PolygonVertexIndex", polygonIndex);
                _objects.Append("\t\tGeometryVersion: 124\n");

                // One mirrored normal per corner in corners order, three floats each, hence
                // ByPolygonVertex with Direct references.
                if (hasNormals)
                {
                    var normalValues = new List<float>(corners.Count * 3);
                    foreach (int c in corners)
                    {
                        normalValues.Add(-normals[c].x);
                        normalValues.Add(normals[c].y);
                        normalValues.Add(normals[c].z);
                    }
                    _objects.Append("\t\tLayerElementNormal: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"\"\n")
                        .Append("\t\t\tMappingInformationType: \"ByPolygonVertex\"\n\t\t\tReferenceInformationType: \"Direct\"\n");
                    AppendArray("\t\t\t", "Normals", normalValues);
                    _objects.Append("\t\t}\n");
                }

                // UV values are stored once per vertex and picked per corner through UVIndex; V is
                // written as Unity stores it.
                if (hasUv)
                {
                    var uvValues = new List<float>(uv.Length * 2);
                    foreach (var t in uv)
                    {
                        uvValues.Add(t.x);
                        uvValues.Add(t.y);
                    }
                    _objects.Append("\t\tLayerElementUV: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"UVChannel_1\"\n")
                        .Append("\t\t\tMappingInformationType: \"ByPolygonVertex\"\n\t\t\tReferenceInformationType: \"IndexToDirect\"\n");
                    AppendArray("\t\t\t", "UV", uvValues);
                    AppendArray("\t\t\t", "UVIndex", corners);
                    _objects.Append("\t\t}\n");
                }

                // modelMaterials has at least one entry here, since a slot is added before any
                // triangle. One entry gives AllSame with a single index 0; more give one slot
                // index per triangle.
                bool allSame = modelMaterials.Count == 1;
                _objects.Append("\t\tLayerElementMaterial: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"\"\n")
                    .Append("\t\t\tMappingInformationType: \"").Append(allSame ? "AllSame" : "ByPolygon").Append("\"\n")
                    .Append("\t\t\tReferenceInformationType: \"IndexToDirect\"\n");
                AppendArray("\t\t\t", "Materials", allSame ? new List<int> { 0 } : polygonMaterial);
                _objects.Append("\t\t}\n");

                // The Layer lists the elements that are in use: normals and UVs only when their
                // blocks were written above, materials always.
                _objects.Append("\t\tLayer: 0 {\n\t\t\tVersion: 100\n");
                if (hasNormals) AppendLayerElement("LayerElementNormal");
                AppendLayerElement("LayerElementMaterial");
                if (hasUv) AppendLayerElement("LayerElementUV");
                _objects.Append("\t\t}\n\t}\n");
                return id;
            }

            /// <summary>
            /// A null material maps to one shared white Default created on first use. Any other
            /// material is written once per Unity Material instance.
            /// </summary>
            private long UseMaterial(Material source)
            {
                if (source == null)
                {
                    if (_defaultMaterial == 0) _defaultMaterial = WriteMaterial("Default", Color.white);
                    return _defaultMaterial;
                }
                if (!_materials.TryGetValue(source, out long id))
                {
                    // _BaseColor is used when the shader has it, Material.color otherwise. The
                    // value is written as is, with no colour-space conversion.
                    Color c = source.HasProperty("_BaseColor") ? source.GetColor("_BaseColor") : source.color;
                    id = WriteMaterial(source.name, c);
                    _materials[source] = id;
                }
                return id;
            }

            /// <summary>
            /// Always draws a new id and appends a Phong block; callers cache the result. RGB goes
            /// to DiffuseColor and alpha to Opacity.
            /// </summary>
            private long WriteMaterial(string name, Color c)
            {
                long id = _nextId++;
                _objects.Append("\tMaterial: ").Append(id).Append(", \"Material::").Append(Name(name)).Append("\", \"\" {\n")
                    .Append("\t\tVersion: 102\n\t\tShadingModel: \"phong\"\n\t\tMultiLayer: 0\n\t\tProperties70:  {\n")
                    .Append("\t\t\tP: \"DiffuseColor\", \"Color\", \"\", \"A\",").Append(Num(c.r)).Append(',').Append(Num(c.g)).Append(',').Append(Num(c.b)).Append('\n')
                    .Append("\t\t\tP: \"DiffuseFactor\", \"Number\", \"\", \"A\",1\n")
                    .Append("\t\t\tP: \"Opacity\", \"double\", \"Number\", \"\",").Append(Num(c.a)).Append('\n')
                    .Append("\t\t}\n\t}\n");
                return id;
            }

            /// <summary>
            /// One Layer entry pointing at element index 0 of the given type.
            /// </summary>
            private void AppendLayerElement(string type)
            {
                _objects.Append("\t\t\tLayerElement:  {\n\t\t\t\tType: \"").Append(type).Append("\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n");
            }

            /// <summary>
            /// Writes "Name: *count { a: v1,v2,... }", where count is the number of scalars, not
            /// vectors. Example: two vertices give *6.
            /// </summary>
            private void AppendArray(string indent, string name, List<float> values)
            {
                _objects.Append(indent).Append(name).Append(": *").Append(values.Count).Append(" {\n").Append(indent).Append("\ta: ");
                for (int i = 0; i < values.Count; i++)
                {
                    if (i > 0) _objects.Append(',');
                    _objects.Append(Num(values[i]));
                }
                _objects.Append('\n').Append(indent).Append("}\n");
            }

            /// <summary>
            /// Integer overload with the same layout.
            /// </summary>
            private void AppendArray(string indent, string name, List<int> values)
            {
                _objects.Append(indent).Append(name).Append(": *").Append(values.Count).Append(" {\n").Append(indent).Append("\ta: ")
                    .Append(string.Join(",", values)).Append('\n').Append(indent).Append("}\n");
            }

            private void Connect(long child, long parent)
            {
                _connections.Append("\tC: \"OO\",").Append(child).Append(',').Append(parent).Append('\n');
            }

            /// <summary>
            /// Reads _modelCount, _geometries and the material caches for the counts, so it gives
            /// complete output only after the hierarchy has been added.
            /// </summary>
            public string Build()
            {
                // The header timestamp uses local time.
                DateTime now = DateTime.Now;
                // Default is not stored in _materials, so it is counted separately.
                int materialCount = _materials.Count + (_defaultMaterial != 0 ? 1 : 0);
                var sb = new StringBuilder();
                // UpAxis 1, FrontAxis 2 and CoordAxis 0, all with sign +1, declare Y up, Z front
                // and X as the coordinate axis.
                sb.Append("; FBX 7.4.0 project file\n; ----------------------------------------------------\n\n")
                    .Append("FBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7400\n\tCreationTimeStamp:  {\n\t\tVersion: 1000\n")
                    .Append("\t\tYear: ").Append(now.Year).Append("\n\t\tMonth: ").Append(now.Month).Append("\n\t\tDay: ").Append(now.Day)
                    .Append("\n\t\tHour: ").Append(now.Hour).Append("\n\t\tMinute: ").Append(now.Minute).Append("\n\t\tSecond: ").Append(now.Second)
                    .Append("\n\t\tMillisecond: ").Append(now.Millisecond).Append("\n\t}\n\tCreator: \"UIOverhaul RuntimeFbxExporter\"\n}\n")
                    .Append("GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n")
                    .Append("\t\tP: \"UpAxis\", \"int\", \"Integer\", \"\",1\n\t\tP: \"UpAxisSign\", \"int\", \"Integer\", \"\",1\n")
                    .Append("\t\tP: \"FrontAxis\", \"int\", \"Integer\", \"\",2\n\t\tP: \"FrontAxisSign\", \"int\", \"Integer\", \"\",1\n")
                    .Append("\t\tP: \"CoordAxis\", \"int\", \"Integer\", \"\",0\n\t\tP: \"CoordAxisSign\", \"int\", \"Integer\", \"\",1\n")
                    .Append("\t\tP: \"UnitScaleFactor\", \"double\", \"Number\", \"\",100\n\t}\n}\n")
                    .Append("Definitions:  {\n\tVersion: 100\n\tCount: ").Append(1 + _modelCount + _geometries.Count + materialCount).Append('\n');
                // Count totals one GlobalSettings plus every model, geometry and material.
                // Example: 3 models sharing 1 geometry with 2 materials give 1 + 3 + 1 + 2 = 7.
                AppendDefinition(sb, "GlobalSettings", 1);
                AppendDefinition(sb, "Model", _modelCount);
                AppendDefinition(sb, "Geometry", _geometries.Count);
                AppendDefinition(sb, "Material", materialCount);
                // Objects precede Connections, so every id in the C: lines has already been
                // declared.
                sb.Append("}\nObjects:  {\n").Append(_objects).Append("}\nConnections:  {\n").Append(_connections).Append("}\n");
                return sb.ToString();
            }

            private static void AppendDefinition(StringBuilder sb, string type, int count)
            {
                sb.Append("\tObjectType: \"").Append(type).Append("\" {\n\t\tCount: ").Append(count).Append("\n\t}\n");
            }

            // Unity's rotation mirrored across X, as the XYZ Euler angles (degrees) FBX expects:
            // R = Rz * Ry * Rx, so X is applied first.
            private static Vector3 ToFbxEuler(Quaternion q)
            {
                // Keeping x and negating y and z mirrors the rotation across X, matching the
                // negated X of positions. A zero quaternion yields no rotation instead of a
                // division by zero.
                double x = q.x, y = -q.y, z = -q.z, w = q.w;
                double n = Math.Sqrt(x * x + y * y + z * z + w * w);
                if (n < 1e-12) return Vector3.zero;
                x /= n; y /= n; z /= n; w /= n;

                // Only the matrix entries used below are computed; r20 alone fixes the Y angle.
                double r00 = 1 - 2 * (y * y + z * z);
                double r10 = 2 * (x * y + z * w);
                double r11 = 1 - 2 * (x * x + z * z);
                double r12 = 2 * (y * z - x * w);
                double r20 = 2 * (x * z - y * w);
                double r21 = 2 * (y * z + x * w);
                double r22 = 1 - 2 * (x * x + y * y);

                double ax, ay, az;
                // Away from gimbal lock, X and Z come from the remaining entries. Example: 90°
                // about X gives r20 = 0, r21 = 1 and r22 = 0, so ay = 0 and ax = atan2(1, 0) =
                // 90°.
                if (Math.Abs(r20) < 0.9999999)
                {
                    ay = Math.Asin(-r20);
                    ax = Math.Atan2(r21, r22);
                    az = Math.Atan2(r10, r00);
                }
                else
                {
                    // With Y at ±90°, X and Z turn about the same axis, so Z is fixed at 0 and the
                    // whole remaining turn goes into X.
                    ay = r20 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    ax = Math.Atan2(-r12, r11);
                    az = 0;
                }
                const double toDeg = 180.0 / Math.PI;
                return new Vector3((float)(ax * toDeg), (float)(ay * toDeg), (float)(az * toDeg));
            }

            private static string Num(float v)
            {
                // Adding 0f turns -0 into +0. "R" with the invariant culture gives a
                // round-trippable value with a dot as the decimal separator.
                return (v + 0f).ToString("R", CultureInfo.InvariantCulture);
            }

            private static string Name(string name)
            {
                // Empty names become "Unnamed"; double quotes become single quotes so they cannot
                // end the quoted string early.
                return string.IsNullOrEmpty(name) ? "Unnamed" : name.Replace("\"", "'");
            }
        }
    }
}
