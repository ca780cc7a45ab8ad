/*
 * Loads 3D product models from local files through TriLib and places ready-to-use copies in the
 * scene, keeping one hidden template per product code so each later request is a cheap clone.
 * LoadOrInstantiate is the usual entry point: on a cache miss it calls LoadIntoScene, whose TriLib
 * callbacks carry a LoadRequest as custom data. When materials finish loading, OnMaterialsLoad
 * cleans the hierarchy, optionally merges meshes and forces materials opaque. The result is then
 * parked under an inactive cache parent as the template, and a clone is grounded and given a
 * SceneObject. The static callbacks read the combineMeshes setting through the shared _instance.
 */
using System;
using System.Collections.Generic;
using TriLibCore;
using TriLibCore.General;
using UnityEngine;

namespace UIOverhaul.Products
{
    /// <summary>
    /// Singleton component; a second instance destroys its own GameObject in Awake.
    /// </summary>
    public class ModelLoader : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the instance created by the Instance getter's AddComponent registers
        /// itself there as well.
        /// </summary>
        private static ModelLoader _instance;
        private AssetLoaderOptions _options;
        /// <summary>
        /// Parent of all cached templates; it is deactivated, so templates under it never render.
        /// </summary>
        private Transform _cacheParent;

        /// <summary>
        /// Creates a hosting GameObject on first access; unlike ProductCache it is not marked
        /// DontDestroyOnLoad.
        /// </summary>
        public static ModelLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ModelLoader]");
                    _instance = go.AddComponent<ModelLoader>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Per-load state handed to TriLib as CustomData so the static callbacks can reach the
        /// caller's target position and delegates.
        /// </summary>
        private class LoadRequest
        {
            public Product Product;
            public Vector3 TargetPosition;
            public Action<float> OnProgress;
            public Action<GameObject> OnComplete;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
            InitOptions();

            // The cache root is created inactive before any template is parented to it, which
            // keeps templates hidden without disabling each one.
            var cacheGo = new GameObject("[ModelTemplateCache]");
            cacheGo.SetActive(false);
            _cacheParent = cacheGo.transform;
        }

        /// <summary>
        /// Returns false for a null or empty code instead of querying the dictionary.
        /// </summary>
        public bool IsCached(string productCode)
        {
            return !string.IsNullOrEmpty(productCode) &&
                   _templateCache.ContainsKey(productCode);
        }

        /// <summary>
        /// Destroys the template objects as well as forgetting them; clones already in the scene
        /// are separate objects and are left alone.
        /// </summary>
        public void ClearTemplateCache()
        {
            foreach (var kv in _templateCache)
                if (kv.Value != null) Destroy(kv.Value);
            _templateCache.Clear();
        }

        /// <summary>
        /// Removes every template whose code is not in keepCodes; a null set counts as empty, so
        /// every template is removed.
        /// </summary>
        public void ClearUnusedTemplates(HashSet<string> keepCodes)
        {
            keepCodes ??= new HashSet<string>();
            // Keys are gathered first because removing entries while enumerating the dictionary
            // would throw.
            var toRemove = new List<string>();
            foreach (var kv in _templateCache)
                if (!keepCodes.Contains(kv.Key))
                    toRemove.Add(kv.Key);
            foreach (var key in toRemove)
            {
                if (_templateCache.TryGetValue(key, out var t) && t != null)
                    Destroy(t);
                _templateCache.Remove(key);
            }
        }

        /// <summary>
        /// Returns a scene clone through onComplete, or null if product is null or loading fails. A
        /// cached template is cloned at once, with no onProgress calls.
        /// </summary>
        public void LoadOrInstantiate(string localPath,
            Product             product,
            Vector3?            position   = null,
            Action<float>       onProgress = null,
            Action<GameObject>  onComplete = null)
        {
            if (product == null) { onComplete?.Invoke(null); return; }

            // With no position given, the model goes where the main camera's view centre meets the
            // ground plane.
            Vector3 targetPos = position ?? ComputeCameraCenterPosition();

            // A cached entry that Unity has destroyed compares equal to null and falls through to
            // a fresh load.
            if (_templateCache.TryGetValue(product.code, out var template) && template != null)
            {
                var clone = Instantiate(template, targetPos, Quaternion.identity);
                clone.name = product.code;
                clone.SetActive(true);
                PrepareSceneInstance(clone, product.code, product);
                onComplete?.Invoke(clone);
                return;
            }

            // The freshly loaded root becomes the template and is never shown itself; the caller
            // receives a clone.
            LoadIntoScene(localPath, product, targetPos, onProgress, loaded =>
            {
                if (loaded == null) { onComplete?.Invoke(null); return; }

                // Hidden and reparented first so the template stays out of view under the inactive
                // cache root.
                loaded.SetActive(false);
                loaded.transform.SetParent(_cacheParent, worldPositionStays: true);
                // If another load of the same code cached a template first, this copy is destroyed
                // and the existing template is cloned, so each code keeps one template.
                if (_templateCache.TryGetValue(product.code, out var existing) && existing != null && existing != loaded)
                {
                    Destroy(loaded);
                    loaded = existing;
                }
                else
                {
                    _templateCache[product.code] = loaded;
                }

                // Instantiating an inactive template gives an inactive clone, so it is activated
                // right after naming.
                var clone = Instantiate(loaded, targetPos, Quaternion.identity);
                clone.name = product.code;
                clone.SetActive(true);
                PrepareSceneInstance(clone, product.code, product);

                onComplete?.Invoke(clone);
            });
        }

        /// <summary>
        /// Loads a model straight into the scene without caching; an empty path reports null
        /// through onComplete immediately.
        /// </summary>
        public void LoadIntoScene(string localPath,
            Product product,
            Vector3? position     = null,
            Action<float>        onProgress = null,
            Action<GameObject>   onComplete = null)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                Debug.LogError("[ModelLoader] localPath is null or empty.");
                onComplete?.Invoke(null);
                return;
            }

            Vector3 targetPos = position ?? ComputeCameraCenterPosition();
            var req = new LoadRequest
            {
                Product        = product,
                TargetPosition = targetPos,
                OnProgress     = onProgress,
                OnComplete     = onComplete,
            };

            // Loading is asynchronous; results come back through OnMaterialsLoad, OnProgress and
            // OnError with req as custom data.
            AssetLoader.LoadModelFromFile(
                localPath,
                onMaterialsLoad: OnMaterialsLoad,
                onProgress:      OnProgress,
                onError:         OnError,
                customData:      req,
                assetLoaderOptions: _options);
        }

        /// <summary>
        /// Shared TriLib options for every load; failed loads have their partial objects destroyed
        /// (DestroyOnError) and each load has a 240 timeout.
        /// </summary>
        private void InitOptions()
        {
            _options = AssetLoader.CreateDefaultLoaderOptions(false, true);
            _options.AlphaMaterialMode             = AlphaMaterialMode.CutoutAndTransparent;
            _options.ReadEnabled                   = false;
            _options.DestroyOnError                = true;
            _options.ImportColors                  = true;
            _options.ApplyGammaCurveToMaterialColors = true;
            _options.Timeout                       = 240;
            _options.ScanForAlphaPixels            = false;
            _options.EnforceAlphaChannelTextures   = true;
            _options.LoadTexturesAsSRGB             = true;
        }

        /// <summary>
        /// Runs once textures and materials are ready; a missing root reports null to the caller.
        /// </summary>
        private static void OnMaterialsLoad(AssetLoaderContext ctx)
        {
            var req  = (LoadRequest)ctx.CustomData;
            var root = ctx.RootGameObject;

            if (root == null)
            {
                Debug.LogError("[ModelLoader] RootGameObject is null after material load.");
                req.OnComplete?.Invoke(null);
                return;
            }

            // The root is renamed to the product code when a product is given, otherwise it keeps
            // TriLib's name.
            root.name = req.Product != null ? req.Product.code : root.name;
            ProcessHierarchy(root);

            // Hierarchy cleanup runs before merging so the removed Layer:0 meshes are not merged
            // in.
            if (_instance != null && _instance.combineMeshes)
                OptimizeMeshes(root);

            ProcessMaterials(root);
            // Placed only after merging and material processing; OptimizeMeshes works in
            // root-local space, so position does not affect it.
            root.transform.position = req.TargetPosition;
            req.OnComplete?.Invoke(root);
        }

        /// <summary>
        /// Forwards TriLib progress to the caller when the custom data is a LoadRequest.
        /// </summary>
        private static void OnProgress(AssetLoaderContext ctx, float progress)
            => (ctx.CustomData as LoadRequest)?.OnProgress?.Invoke(progress);

        private static void OnError(IContextualizedError error)
        {
            Debug.LogError("[ModelLoader] TriLib load error: " + error.GetInnerException().Message);

            // OnComplete(null) is sent only when the error carries a loader context; otherwise the
            // caller gets no completion call.
            if (error.GetContext() is TriLibCore.Interfaces.IAssetLoaderContext loaderContext
                && loaderContext.Context != null)
            {
                (loaderContext.Context.CustomData as LoadRequest)?.OnComplete?.Invoke(null);
            }
        }

        /// <summary>
        /// Raises the child named Layer:1 by 0.001 and destroys Layer:0 at once so later steps
        /// never see it.
        /// </summary>
        private static void ProcessHierarchy(GameObject root)
        {
            // Transform.Find with a plain name checks direct children only.
            var layer1 = root.transform.Find("Layer:1");
            if (layer1 != null)
                layer1.position += new Vector3(0f, 0.001f, 0f);

            var layer0 = FindInHierarchy(root.transform, "Layer:0");
            if (layer0 != null)
            {
                Debug.Log("[ModelLoader] Destroying safezone mesh (Layer:0) — safezone polygons are now sourced from DWG data");
                DestroyImmediate(layer0.gameObject);
            }
        }

        /// <summary>
        /// Searches two levels only: direct children, then each child's children; deeper matches
        /// are not found.
        /// </summary>
        private static Transform FindInHierarchy(Transform parent, string name)
        {
            var direct = parent.Find(name);
            if (direct != null) return direct;

            for (int i = 0; i < parent.childCount; i++)
            {
                var found = parent.GetChild(i).Find(name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Merges every child submesh by material into one child per material, cutting draw calls.
        /// </summary>
        private static void OptimizeMeshes(GameObject root)
        {
            // Each part's transform is expressed relative to root so merged vertices keep their
            // layout under root.
            Matrix4x4 worldToRoot = root.transform.worldToLocalMatrix;

            // Keyed by material instance ID, so two distinct materials with the same name stay
            // separate.
            var matGroups = new Dictionary<int, (Material mat, List<CombineInstance> instances)>();

            foreach (var mf in root.GetComponentsInChildren<MeshFilter>(includeInactive: true))
            {
                // A mesh on the root itself is skipped and left in place.
                if (mf.transform == root.transform) continue;

                var mr = mf.GetComponent<MeshRenderer>();
                if (mr == null || mf.sharedMesh == null) continue;

                var mesh = mf.sharedMesh;
                var mats = mr.sharedMaterials;

                // Submeshes beyond the material count, or with a null material, are left out of
                // the merge.
                for (int i = 0; i < mesh.subMeshCount && i < mats.Length; i++)
                {
                    var mat = mats[i];
                    if (mat == null) continue;

                    int id = mat.GetInstanceID();
                    if (!matGroups.ContainsKey(id))
                        matGroups[id] = (mat, new List<CombineInstance>());

                    matGroups[id].instances.Add(new CombineInstance
                    {
                        mesh         = mesh,
                        subMeshIndex = i,
                        transform    = worldToRoot * mf.transform.localToWorldMatrix,
                    });
                }
            }

            // With nothing to merge, the original children are kept.
            if (matGroups.Count == 0) return;

            // Destroys all direct children of root, mesh-bearing or not, in reverse order so
            // indices stay valid while removing.
            for (int i = root.transform.childCount - 1; i >= 0; i--)
                DestroyImmediate(root.transform.GetChild(i).gameObject);

            foreach (var kv in matGroups)
            {
                var (mat, instances) = kv.Value;

                var combined = new Mesh();
                // 32-bit indices let a merged mesh exceed 65535 vertices.
                combined.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // mergeSubMeshes gives one submesh per material group, matching the single
                // sharedMaterial set below.
                combined.CombineMeshes(instances.ToArray(), mergeSubMeshes: true, useMatrices: true);
                combined.RecalculateBounds();

                var child = new GameObject("Mesh_" + mat.name);
                child.transform.SetParent(root.transform, worldPositionStays: false);

                var mf = child.AddComponent<MeshFilter>();
                mf.sharedMesh = combined;

                var mr = child.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
            }
        }
        /// <summary>
        /// Forces every material under root to render opaque with full alpha; sharedMaterials are
        /// edited, so objects using the same materials change too.
        /// </summary>
        public static void ProcessMaterials(GameObject root)
        {
            foreach (var renderer in root.GetComponentsInChildren<Renderer>())
            {
                foreach (var mat in renderer.sharedMaterials)
                {
                    if (mat == null) continue;

                    // For example a base color alpha of 0.4 becomes 1 before the shader is
                    // switched to opaque.
                    if (mat.HasProperty("_BaseColor"))
                    {
                        Color c = mat.GetColor("_BaseColor");
                        c.a = 1f;
                        mat.SetColor("_BaseColor", c);
                    }

                    SetMaterialOpaque(mat);
                }
            }
        }

        /// <summary>
        /// Each property is set only if the shader has it, so shaders without these properties are
        /// skipped rather than failing.
        /// </summary>
        private static void SetMaterialOpaque(Material mat)
        {
            if (mat.HasProperty("_Surface"))    mat.SetFloat("_Surface",    0f);
            if (mat.HasProperty("_AlphaClip"))  mat.SetFloat("_AlphaClip",  0f);
            if (mat.HasProperty("_SrcBlend"))   mat.SetFloat("_SrcBlend",   1f);
            if (mat.HasProperty("_DstBlend"))   mat.SetFloat("_DstBlend",   0f);
            if (mat.HasProperty("_ZWrite"))     mat.SetFloat("_ZWrite",     1f);
            if (mat.HasProperty("_QueueOffset")) mat.SetInt("_QueueOffset", 0);

            // -1 makes the material use its shader's default render queue.
            mat.renderQueue = -1;
            mat.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            mat.DisableKeyword("_ALPHATEST_ON");
        }
        /// <summary>
        /// Adds a SceneObject if absent, grounds the clone, then initialises it and records
        /// absolute FBX and DWG URLs when the product has them.
        /// </summary>
        private static void PrepareSceneInstance(GameObject clone, string productCode,
            Product product = null)
        {
            var so = clone.GetComponent<SceneObject>();
            if (so == null) so = clone.AddComponent<SceneObject>();

            // Grounding happens before so.Init.
            GroundModel(clone, so);
            so.Init(productCode);

            if (product != null)
            {
                if (!string.IsNullOrEmpty(product.fbx_file))
                    so.FbxUrl = AbsoluteUrl(product.fbx_file);
                if (!string.IsNullOrEmpty(product.dwg_file))
                    so.DwgUrl = AbsoluteUrl(product.dwg_file);
            }
        }

        /// <summary>
        /// Keeps http and https URLs as they are and prefixes anything else with the catalog host.
        /// </summary>
        private static string AbsoluteUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;
            // Leading slashes are trimmed so "/files/a.fbx" and "files/a.fbx" give the same
            // result.
            return "https://catalog.example/" + url.TrimStart('/');
        }

        /// <summary>
        /// Moves the clone vertically by minus so.Bounds.min.y; e.g. minY -0.5 lifts it by 0.5, and
        /// offsets within 0.001 are ignored.
        /// </summary>
        private static void GroundModel(GameObject clone, SceneObject so)
        {
            float minY = so.Bounds.min.y;
            if (Mathf.Abs(minY) > 0.001f)
            {
                var pos = clone.transform.position;
                pos.y -= minY;
                clone.transform.position = pos;
            }
        }

        /// <summary>
        /// Without a main camera the origin is returned.
        /// </summary>
        private static Vector3 ComputeCameraCenterPosition()
        {
            var cam = Camera.main;
            if (cam == null) return Vector3.zero;

            var ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            var plane = new Plane(Vector3.up, Vector3.zero);
            // The ray misses the y=0 plane when looking parallel to it or upward; then the point
            // at the near clip plane's centre is used with y flattened to 0.
            if (plane.Raycast(ray, out float dist))
                return ray.GetPoint(dist);

            var fallback = cam.ViewportToWorldPoint(
                new Vector3(0.5f, 0.5f, cam.nearClipPlane));
            fallback.y = 0f;
            return fallback;
        }

        /// <summary>
        /// Read by OnMaterialsLoad through _instance; if no instance exists, meshes are not merged.
        /// </summary>
        [Header("Optimization")]
        [Tooltip("Combine child meshes that share the same material into single merged meshes. " +
                 "Dramatically reduces draw calls for complex models.")]
        [SerializeField] private bool combineMeshes = true;

        /// <summary>
        /// Product code to hidden template; keys compare case-sensitively, unlike
        /// ProductCache.FindByCode.
        /// </summary>
        private readonly Dictionary<string, GameObject> _templateCache = new();
    }
}
