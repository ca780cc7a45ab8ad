// Stand-in for TriLib 2's AssetLoader (TriLibCore): reads the model file as glTF binary (GLB) with SharpGLTF into a live
// GameObject tree (nodes, meshes with sub-meshes, materials) and calls back on the main thread in a later frame.
// No served package reads FBX here, so model files (whatever their extension) hold GLB.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TriLibCore.General;
using TriLibCore.Interfaces;
using UnityEngine;
using UnityEngine.StandIn;
using Gltf = SharpGLTF.Schema2;

namespace TriLibCore.General
{
    public enum AlphaMaterialMode
    {
        None,
        Cutout,
        Transparent,
        CutoutAndTransparent,
    }
}

namespace TriLibCore.Interfaces
{
    public interface IAssetLoaderContext
    {
        AssetLoaderContext Context { get; }
    }
}

namespace TriLibCore
{
    public interface IContextualizedError
    {
        object GetContext();
        Exception GetInnerException();
    }

    public class ContextualizedError<T> : Exception, IContextualizedError
    {
        public T ErrorContext { get; }

        public ContextualizedError(Exception innerException, T errorContext)
            : base(innerException?.Message, innerException)
        {
            ErrorContext = errorContext;
        }

        public object GetContext() => ErrorContext;
        public Exception GetInnerException() => InnerException;
    }

    /// <summary>
    /// The loading code here reads only AlphaMaterialMode, DestroyOnError, ImportColors and
    /// ApplyGammaCurveToMaterialColors. The other fields are kept but change nothing, unlike
    /// TriLib, where they set the timeout, mesh readability and texture handling.
    /// </summary>
    public class AssetLoaderOptions
    {
        public AlphaMaterialMode AlphaMaterialMode = AlphaMaterialMode.CutoutAndTransparent;
        public bool ReadEnabled = true;
        public bool DestroyOnError = true;
        public bool ImportColors = true;
        public bool ApplyGammaCurveToMaterialColors = true;
        public int Timeout = 180;
        public bool ScanForAlphaPixels = true;
        public bool EnforceAlphaChannelTextures = true;
        public bool LoadTexturesAsSRGB = true;
    }

    public class AssetLoaderContext : IAssetLoaderContext
    {
        public string Filename;
        public AssetLoaderOptions Options;
        public object CustomData;
        public GameObject RootGameObject;
        public GameObject WrapperGameObject;
        public bool Completed;

        public AssetLoaderContext Context => this;

        internal Action<AssetLoaderContext> OnLoad;
        internal Action<AssetLoaderContext> OnMaterialsLoad;
        internal Action<AssetLoaderContext, float> OnProgress;
        internal Action<IContextualizedError> OnError;
        internal bool WorkOpen;

        // Loading counts as work in flight, so the player's `wait` and `frames` let it finish.
        internal void BeginWork()
        {
            if (WorkOpen) return;
            WorkOpen = true;
            Player.BeginWork();
        }

        internal void EndWork()
        {
            if (!WorkOpen) return;
            WorkOpen = false;
            Player.EndWork();
        }
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false)
            => new AssetLoaderOptions();

        public static AssetLoaderContext LoadModelFromFile(
            string path,
            Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null,
            GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null,
            object customData = null)
        {
            var ctx = NewContext(path, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData);
            ctx.BeginWork();
            TriLibRunner.Instance.StartCoroutine(LoadRoutine(ctx, () => File.ReadAllBytes(path)));
            return ctx;
        }

        public static AssetLoaderContext LoadModelFromStream(
            Stream stream,
            string filename = null,
            string fileExtension = null,
            Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null,
            GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null,
            object customData = null)
        {
            var ctx = NewContext(filename, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData);
            ctx.BeginWork();
            // The stream is copied a frame later, inside the coroutine, so it has to stay open
            // until then. The fileExtension argument is ignored here, whereas TriLib uses the
            // extension to choose its reader.
            TriLibRunner.Instance.StartCoroutine(LoadRoutine(ctx, () =>
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }));
            return ctx;
        }

        internal static AssetLoaderContext NewContext(
            string filename,
            Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress,
            Action<IContextualizedError> onError,
            GameObject wrapperGameObject,
            AssetLoaderOptions options,
            object customData)
        {
            return new AssetLoaderContext
            {
                Filename = filename,
                Options = options ?? CreateDefaultLoaderOptions(),
                CustomData = customData,
                WrapperGameObject = wrapperGameObject,
                OnLoad = onLoad,
                OnMaterialsLoad = onMaterialsLoad,
                OnProgress = onProgress,
                OnError = onError,
            };
        }

        // Reads and builds the model over two frames, then calls back as TriLib does: onLoad, then onMaterialsLoad.
        internal static IEnumerator LoadRoutine(AssetLoaderContext ctx, Func<byte[]> readBytes)
        {
            yield return null;
            Report(ctx, 0f);

            Gltf.ModelRoot model;
            try
            {
                // Reading and parsing run on the main thread inside this coroutine. TriLib does
                // its reading on worker threads.
                model = Gltf.ModelRoot.ParseGLB(new ArraySegment<byte>(readBytes()));
            }
            catch (Exception e)
            {
                Fail(ctx, e is FileNotFoundException || e is DirectoryNotFoundException
                    ? e
                    : new InvalidDataException($"Can't read model '{ctx.Filename}' as glTF binary: {e.Message}", e));
                yield break;
            }

            yield return null;
            Report(ctx, 0.5f);

            try
            {
                GlbSceneBuilder.Build(model, ctx);
            }
            catch (Exception e)
            {
                Fail(ctx, e);
                yield break;
            }

            ctx.Completed = true;
            // Textures and materials are already in place when onLoad runs here. TriLib calls
            // onLoad before materials and textures have finished loading.
            Invoke(ctx.OnLoad, ctx);
            Report(ctx, 1f);
            Invoke(ctx.OnMaterialsLoad, ctx);
            ctx.EndWork();
        }

        internal static void Fail(AssetLoaderContext ctx, Exception e)
        {
            if (ctx.Options.DestroyOnError && ctx.RootGameObject != null)
            {
                UnityEngine.Object.Destroy(ctx.RootGameObject);
                ctx.RootGameObject = null;
            }
            var error = new ContextualizedError<AssetLoaderContext>(e, ctx);
            if (ctx.OnError == null)
                Debug.LogError("[TriLib] " + e.Message);
            else
            {
                try { ctx.OnError(error); }
                catch (Exception callbackError) { Debug.LogException(callbackError); }
            }
            ctx.EndWork();
        }

        private static void Report(AssetLoaderContext ctx, float progress)
        {
            if (ctx.OnProgress == null) return;
            try { ctx.OnProgress(ctx, progress); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static void Invoke(Action<AssetLoaderContext> callback, AssetLoaderContext ctx)
        {
            if (callback == null) return;
            try { callback(ctx); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    // Turns a glTF scene into GameObjects. glTF is right-handed (+Z forward); Unity is left-handed: X is mirrored, so
    // positions and normals negate X, rotations negate Y and Z, and triangle winding is flipped.
    internal static class GlbSceneBuilder
    {
        /// <summary>
        /// Only nodes, meshes and materials are built here, with no skinning, blend shapes or
        /// animations, all of which TriLib imports.
        /// </summary>
        public static void Build(Gltf.ModelRoot model, AssetLoaderContext ctx)
        {
            string rootName = string.IsNullOrEmpty(ctx.Filename) ? "Model" : Path.GetFileNameWithoutExtension(ctx.Filename);
            var root = new GameObject(rootName);
            ctx.RootGameObject = root;
            if (ctx.WrapperGameObject != null)
                root.transform.SetParent(ctx.WrapperGameObject.transform, false);

            var meshes = new Dictionary<int, (Mesh Mesh, Material[] Materials)>();
            var materials = new Dictionary<int, Material>();

            var scene = model.DefaultScene ?? (model.LogicalScenes.Count > 0 ? model.LogicalScenes[0] : null);
            IEnumerable<Gltf.Node> roots = scene != null ? scene.VisualChildren : FindRootNodes(model);
            foreach (var node in roots)
                BuildNode(node, root.transform, ctx, meshes, materials);
        }

        private static IEnumerable<Gltf.Node> FindRootNodes(Gltf.ModelRoot model)
        {
            foreach (var node in model.LogicalNodes)
                if (node.VisualParent == null) yield return node;
        }

        private static void BuildNode(Gltf.Node node, Transform parent, AssetLoaderContext ctx,
            Dictionary<int, (Mesh, Material[])> meshes, Dictionary<int, Material> materials)
        {
            string name = string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name;
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);

            System.Numerics.Matrix4x4.Decompose(node.LocalMatrix, out var s, out var r, out var t);
            go.transform.localPosition = new Vector3(-t.X, t.Y, t.Z);
            go.transform.localRotation = new Quaternion(r.X, -r.Y, -r.Z, r.W);
            go.transform.localScale = new Vector3(s.X, s.Y, s.Z);

            if (node.Mesh != null)
            {
                if (!meshes.TryGetValue(node.Mesh.LogicalIndex, out var built))
                {
                    built = BuildMesh(node.Mesh, ctx, materials);
                    meshes[node.Mesh.LogicalIndex] = built;
                }
                if (built.Item1 != null)
                {
                    go.AddComponent<MeshFilter>().sharedMesh = built.Item1;
                    go.AddComponent<MeshRenderer>().sharedMaterials = built.Item2;
                }
            }

            foreach (var child in node.VisualChildren)
                BuildNode(child, go.transform, ctx, meshes, materials);
        }

        private static (Mesh, Material[]) BuildMesh(Gltf.Mesh gltfMesh, AssetLoaderContext ctx, Dictionary<int, Material> materials)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var colors = new List<Color>();
            var subMeshes = new List<List<int>>();
            var subMaterials = new List<Material>();
            bool hasNormals = true, hasUvs = true, hasColors = false;

            foreach (var prim in gltfMesh.Primitives)
            {
                var posAccessor = prim.GetVertexAccessor("POSITION");
                if (posAccessor == null) continue;
                var mode = prim.DrawPrimitiveType;
                if (mode != Gltf.PrimitiveType.TRIANGLES && mode != Gltf.PrimitiveType.TRIANGLE_STRIP && mode != Gltf.PrimitiveType.TRIANGLE_FAN)
                    continue;

                int baseVertex = positions.Count;
                var pos = posAccessor.AsVector3Array();
                foreach (var p in pos) positions.Add(new Vector3(-p.X, p.Y, p.Z));

                var nrm = prim.GetVertexAccessor("NORMAL")?.AsVector3Array();
                if (nrm == null) hasNormals = false;
                else foreach (var n in nrm) normals.Add(new Vector3(-n.X, n.Y, n.Z));

                var uv = prim.GetVertexAccessor("TEXCOORD_0")?.AsVector2Array();
                if (uv == null) hasUvs = false;
                else foreach (var u in uv) uvs.Add(new Vector2(u.X, 1f - u.Y));

                var col = ctx.Options.ImportColors ? prim.GetVertexAccessor("COLOR_0")?.AsColorArray(1f) : null;
                if (col != null)
                {
                    while (colors.Count < baseVertex) colors.Add(Color.white);
                    foreach (var c in col) colors.Add(new Color(c.X, c.Y, c.Z, c.W));
                    hasColors = true;
                }
                else if (hasColors)
                {
                    for (int i = 0; i < pos.Count; i++) colors.Add(Color.white);
                }

                var tris = new List<int>();
                foreach (var (a, b, c) in prim.GetTriangleIndices())
                {
                    tris.Add(baseVertex + a);
                    tris.Add(baseVertex + c);
                    tris.Add(baseVertex + b);
                }
                subMeshes.Add(tris);
                subMaterials.Add(GetMaterial(prim.Material, ctx, materials));
            }

            if (subMeshes.Count == 0) return (null, null);

            var mesh = new Mesh { name = string.IsNullOrEmpty(gltfMesh.Name) ? "Mesh" + gltfMesh.LogicalIndex : gltfMesh.Name };
            if (positions.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(positions);
            if (hasNormals && normals.Count == positions.Count) mesh.SetNormals(normals);
            if (hasUvs && uvs.Count == positions.Count) mesh.SetUVs(0, uvs);
            if (hasColors)
            {
                while (colors.Count < positions.Count) colors.Add(Color.white);
                mesh.SetColors(colors);
            }
            mesh.subMeshCount = subMeshes.Count;
            for (int i = 0; i < subMeshes.Count; i++)
                mesh.SetTriangles(subMeshes[i], i);
            if (!(hasNormals && normals.Count == positions.Count)) mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return (mesh, subMaterials.ToArray());
        }

        private static Material GetMaterial(Gltf.Material source, AssetLoaderContext ctx, Dictionary<int, Material> materials)
        {
            int key = source?.LogicalIndex ?? -1;
            if (materials.TryGetValue(key, out var existing)) return existing;

            // The URP Lit shader is always used here. TriLib picks its material mapper by the
            // active render pipeline.
            var mat = new Material(Shader.Find("Universal Render Pipeline/Lit"))
            {
                name = source == null ? "Default" : string.IsNullOrEmpty(source.Name) ? "Material" + source.LogicalIndex : source.Name,
            };

            var baseColor = System.Numerics.Vector4.One;
            // Only the base colour and its texture are applied. TriLib also maps the normal,
            // metallic and emission channels.
            Gltf.MaterialChannel? channel = source?.FindChannel("BaseColor");
            if (channel.HasValue) baseColor = channel.Value.Color;
            var color = new Color(baseColor.X, baseColor.Y, baseColor.Z, baseColor.W);
            if (ctx.Options.ApplyGammaCurveToMaterialColors)
                color = new Color(LinearToGamma(color.r), LinearToGamma(color.g), LinearToGamma(color.b), color.a);
            mat.SetColor("_BaseColor", color);
            mat.color = color;

            var image = channel?.Texture?.PrimaryImage;
            if (image != null)
            {
                var tex = new Texture2D(2, 2) { name = string.IsNullOrEmpty(image.Name) ? mat.name + "_BaseMap" : image.Name };
                if (tex.LoadImage(image.Content.Content.ToArray()))
                {
                    mat.SetTexture("_BaseMap", tex);
                    mat.mainTexture = tex;
                }
            }

            var alpha = source?.Alpha ?? Gltf.AlphaMode.OPAQUE;
            var mode = ctx.Options.AlphaMaterialMode;
            if (alpha == Gltf.AlphaMode.BLEND && (mode == AlphaMaterialMode.Transparent || mode == AlphaMaterialMode.CutoutAndTransparent))
            {
                mat.SetFloat("_Surface", 1f);
                mat.SetFloat("_SrcBlend", 5f);  // SrcAlpha
                mat.SetFloat("_DstBlend", 10f); // OneMinusSrcAlpha
                mat.SetFloat("_ZWrite", 0f);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = 3000;
            }
            else if (alpha == Gltf.AlphaMode.MASK && mode != AlphaMaterialMode.None)
            {
                mat.SetFloat("_AlphaClip", 1f);
                mat.SetFloat("_Cutoff", source.AlphaCutoff);
                mat.EnableKeyword("_ALPHATEST_ON");
                mat.renderQueue = 2450;
            }

            materials[key] = mat;
            return mat;
        }

        private static float LinearToGamma(float c)
        {
            if (c <= 0f) return 0f;
            if (c <= 0.0031308f) return 12.92f * c;
            if (c >= 1f) return 1f;
            return 1.055f * (float)Math.Pow(c, 1.0 / 2.4) - 0.055f;
        }
    }

    // The hidden object whose coroutines run TriLib's work and callbacks.
    internal sealed class TriLibRunner : MonoBehaviour
    {
        private static TriLibRunner s_instance;

        public static TriLibRunner Instance
        {
            get
            {
                if (s_instance == null)
                {
                    var go = new GameObject("[TriLib]") { hideFlags = HideFlags.HideAndDontSave };
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<TriLibRunner>();
                }
                return s_instance;
            }
        }

        public void RunNextFrame(Action action) => StartCoroutine(NextFrame(action));

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
