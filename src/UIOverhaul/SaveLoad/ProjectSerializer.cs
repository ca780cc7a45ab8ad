/*
 * Converts the live scene to and from a ProjectFileData snapshot. CollectSceneData reads models,
 * ground areas, the layer tree, the active drawing path and the main camera into plain
 * serializable records. ToJson and FromJson turn that record into indented JSON with Json.NET and
 * back. LoadSceneCoroutine goes the other way: it clears the scene, respawns models one at a time,
 * recreates areas, rebuilds the layer tree against the new areas by guid, reimports the drawing
 * and restores the camera, while driving the global loading bar. The static _lastLoaded field
 * passes each loaded object from the load callbacks to the safezone flip step, so models must load
 * strictly one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UIOverhaul;
using UIOverhaul.UI;
using UIOverhaul.DwgImport;
using UIOverhaul.Commands;
using UIOverhaul.Decoratives;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.UI.Shell;
using UIOverhaul.UI.Canvas;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.SaveLoad
{
    public static class ProjectSerializer
    {
        /// <summary>
        /// Builds the snapshot from current scene state; the timestamp uses local time in the
        /// round-trip "o" format.
        /// </summary>
        public static ProjectFileData CollectSceneData(string projectName)
        {
            var data = new ProjectFileData
            {
                projectName = projectName,
                date        = System.DateTime.Now.ToString("o"),
            };

            var models = data.models;
            // Inactive objects and objects without a product code are not written.
            foreach (var sceneObj in UnityEngine.Object.FindObjectsByType<SceneObject>(FindObjectsSortMode.None))
            {
                if (sceneObj == null || !sceneObj.gameObject.activeInHierarchy)
                    continue;
                if (string.IsNullOrEmpty(sceneObj.ProductCode))
                    continue;

                var t = sceneObj.transform;
                // Position and rotation are read in world space (rotation as Euler angles) and
                // scale as localScale, which matches how LoadModel and SpawnDecorative write them
                // back.
                models.Add(new SavedModelData
                {
                    productCode      = sceneObj.ProductCode,
                    fbxUrl           = sceneObj.FbxUrl,
                    dwgUrl           = sceneObj.DwgUrl,
                    posX             = t.position.x,
                    posY             = t.position.y,
                    posZ             = t.position.z,
                    rotX             = t.eulerAngles.x,
                    rotY             = t.eulerAngles.y,
                    rotZ             = t.eulerAngles.z,
                    scaleX           = t.localScale.x,
                    scaleY           = t.localScale.y,
                    scaleZ           = t.localScale.z,
                    safezoneFlipped  = SafezoneManager.Instance.IsFlipped(sceneObj),
                });
            }

            // Maps each area to the guid of its layer-tree node, so a saved area and the saved
            // layers that refer to it share one id; RebuildLayerTree depends on that match to
            // reattach areas on load.
            var guidLookup = new Dictionary<GroundArea.GroundArea, string>();
            foreach (var item in LayerManager.Instance.DepthFirstTraversal())
            {
                if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                    guidLookup[item.AreaRef] = item.Guid;
            }

            var areas = GroundAreaManager.Instance.Areas;
            foreach (var area in areas)
            {
                if (area == null || !area.gameObject.activeInHierarchy)
                    continue;

                var saved = new SavedGroundAreaData
                {
                    guid                = guidLookup.TryGetValue(area, out var g) ? g : Guid.NewGuid().ToString("N"),
                    name                = area.AreaName,
                    isOpen              = area.IsOpen,
                    materialType        = (int)area.MaterialType,
                    customMaterialId    = area.CustomMaterialId,
                    hasBorder           = area.HasBorder,
                    dwgShapeId          = area.DwgShapeId,
                    supportsEdgeHandles = area.SupportsEdgeHandles,
                };

                // Copies VertexCount entries, not the full length of Vertices.
                for (int i = 0; i < area.VertexCount; i++)
                {
                    var v = area.Vertices[i];
                    saved.vertices.Add(new Vec2(v.x, v.y));
                }

                // Handles are written only for bezier areas; on load they are applied only when
                // there is exactly one anchor per vertex, so anchor i belongs to vertex i.
                if (area.IsBezier)
                {
                    var anchors = area.BezierAnchorsList;
                    for (int i = 0; i < anchors.Count; i++)
                    {
                        saved.bezierAnchors.Add(new BezierAnchorData
                        {
                            inHandle  = new Vec2(anchors[i].InHandle.x,  anchors[i].InHandle.y),
                            outHandle = new Vec2(anchors[i].OutHandle.x, anchors[i].OutHandle.y),
                        });
                    }
                }

                data.groundAreas.Add(saved);
            }

            // Each root is serialized recursively; area nodes nested in a layer become guids in
            // that layer's areaGuids rather than nested entries.
            foreach (var root in LayerManager.Instance.RootItems)
            {
                data.layers.Add(SerializeLayer(root));
            }

            var dwgMgr = DwgImportManager.Instance;
            // Only the drawing's path is stored, not its content, so the file must still exist at
            // that path when the project is reopened.
            if (dwgMgr != null && dwgMgr.HasDrawing)
                data.dwgFilePath = dwgMgr.ActiveDrawingPath;

            var cam = Camera.main;
            var camCtrl = UnityEngine.Object.FindFirstObjectByType<CADCameraController>();

            if (cam != null)
            {
                // Camera rotation is stored as raw quaternion components, unlike models, and
                // RestoreCamera rebuilds the Quaternion directly. zoom is 0 for a perspective
                // camera, and RestoreCamera ignores values that are not above 0.
                data.camera = new SavedCameraData
                {
                    is3D    = camCtrl != null && camCtrl.CurrentMode == CADViewMode.View3D,
                    posX    = cam.transform.position.x,
                    posY    = cam.transform.position.y,
                    posZ    = cam.transform.position.z,
                    rotX    = cam.transform.rotation.x,
                    rotY    = cam.transform.rotation.y,
                    rotZ    = cam.transform.rotation.z,
                    rotW    = cam.transform.rotation.w,
                    zoom    = cam.orthographic ? cam.orthographicSize : 0f,
                };
            }

            return data;
        }

        public static string ToJson(ProjectFileData data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        /// <summary>
        /// Throws on malformed JSON; SaveLoadManager.LoadFromFile catches that and reports it.
        /// </summary>
        public static ProjectFileData FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ProjectFileData>(json);
        }

        /// <summary>
        /// Restores a snapshot across several frames. It does not show the loading bar itself,
        /// because LoadFromFile shows it before starting this coroutine. It hides the bar at the
        /// end and then calls onComplete.
        /// </summary>
        public static IEnumerator LoadSceneCoroutine(ProjectFileData data, System.Action onComplete = null)
        {
            var bar = GlobalLoadingBar.Instance;

            // One step per model and per area, one for the drawing when a path was saved, plus one
            // more. For example, 3 models, 2 areas and a drawing give 7 steps, so the first model
            // reports 1/7 ≈ 0.14.
            int totalSteps = data.models.Count + data.groundAreas.Count
                           + (string.IsNullOrEmpty(data.dwgFilePath) ? 0 : 1) + 1;
            int currentStep = 0;

            bar.SetProgress(0f, "Sahne temizleniyor...");

            // Object.Destroy is deferred to the end of the frame, so yielding once lets
            // ClearScene's destroys finish before new objects are spawned and searched with
            // FindObjectsByType.
            ClearScene();
            yield return null;

            for (int i = 0; i < data.models.Count; i++)
            {
                var model = data.models[i];
                currentStep++;
                float sceneProgress = (float)currentStep / totalSteps;

                bar.SetProgress(sceneProgress, $"Loading model ({i + 1}/{data.models.Count}): {model.productCode}");

                // Whichever branch runs sets done and success, either at once or from a load
                // callback. The wait below keeps models loading one at a time, which _lastLoaded
                // relies on.
                bool done = false;
                bool success = false;

                var position = new Vector3(model.posX, model.posY, model.posZ);
                var rotation = new Vector3(model.rotX, model.rotY, model.rotZ);
                var scale    = new Vector3(model.scaleX, model.scaleY, model.scaleZ);

                // Codes with the "dec-" prefix, in any letter case, are decoratives placed from
                // the manifest instead of loaded from a model file.
                if (model.productCode != null && model.productCode.StartsWith("dec-", StringComparison.OrdinalIgnoreCase))
                {
                    success = SpawnDecorative(model, position, rotation, scale);
                    done = true;
                }
                else if (ModelFileCache.Instance.GetLocalPath(model.productCode) is { } localPath)
                {
                    // The flip is applied in the completion callback, because only then does
                    // _lastLoaded point at the newly loaded object.
                    bool flipped = model.safezoneFlipped;
                    LoadModel(localPath, model.productCode, position, rotation, scale,
                        progress =>
                        {
                            float p = sceneProgress + (progress / totalSteps) * 0.5f;
                            bar.SetProgress(p);
                        },
                        () =>
                        {
                            if (flipped) ApplyFlipToLastLoaded(model.productCode);
                            done = true;
                            success = true;
                        },
                        model.fbxUrl, model.dwgUrl);
                }
                else if (!string.IsNullOrEmpty(model.fbxUrl))
                {
                    bar.SetProgress(sceneProgress, $"Downloading model ({i + 1}/{data.models.Count}): {model.productCode}");

                    bool flippedDl = model.safezoneFlipped;
                    // With no cached file but a URL, the file is downloaded and then loaded inside
                    // this nested coroutine. The coroutine calls onComplete on every path before
                    // it ends, so the wait loop below exits at once.
                    yield return DownloadThenLoad(model, position, rotation, scale, bar, sceneProgress, totalSteps,
                        ok => { if (ok && flippedDl) ApplyFlipToLastLoaded(model.productCode); done = true; success = ok; });
                }
                else
                {
                    Debug.LogWarning($"[ProjectSerializer] Model FBX not found and no URL: {model.productCode}");
                    bar.SetProgress(sceneProgress, $"Skipping model (no file and no URL): {model.productCode}");
                    done = true;
                    success = false;
                }

                while (!done)
                    yield return null;

                // A failed model is only logged, and loading continues with the next one.
                if (!success)
                    Debug.LogWarning($"[ProjectSerializer] Failed to load model: {model.productCode}");
            }

            // Collects the new areas under their saved guids so RebuildLayerTree can attach these
            // same objects to the rebuilt layers.
            var areaByGuid = new Dictionary<string, GroundArea.GroundArea>();
            for (int i = 0; i < data.groundAreas.Count; i++)
            {
                var areaData = data.groundAreas[i];
                currentStep++;
                float progress = (float)currentStep / totalSteps;

                bar.SetProgress(progress, $"Drawing area ({i + 1}/{data.groundAreas.Count}): {areaData.name}");

                var verts = new List<Vector2>(areaData.vertices.Count);
                foreach (var v in areaData.vertices)
                    verts.Add(new Vector2(v.x, v.y));

                // The material type is cast back from its saved int, so the enum's numeric values
                // must stay the same between saving and loading.
                var area = GroundAreaManager.Instance.CreateArea(
                    verts,
                    (GroundMaterialType)areaData.materialType,
                    areaData.name,
                    areaData.isOpen,
                    customMaterialId: areaData.customMaterialId);

                if (area != null)
                {
                    area.HasBorder = areaData.hasBorder;
                    area.DwgShapeId = areaData.dwgShapeId;
                    area.SupportsEdgeHandles = areaData.supportsEdgeHandles;

                    // Without a matching anchor list, the area keeps whatever CreateArea produced.
                    if (areaData.bezierAnchors != null &&
                        areaData.bezierAnchors.Count == areaData.vertices.Count &&
                        areaData.bezierAnchors.Count > 0)
                    {
                        var anchors = new List<GroundArea.GroundArea.BezierAnchor>(areaData.bezierAnchors.Count);
                        foreach (var ba in areaData.bezierAnchors)
                        {
                            anchors.Add(new GroundArea.GroundArea.BezierAnchor
                            {
                                InHandle  = new Vector2(ba.inHandle.x,  ba.inHandle.y),
                                OutHandle = new Vector2(ba.outHandle.x, ba.outHandle.y),
                            });
                        }
                        area.SetBezierAnchors(anchors);
                    }
                }

                // Areas with an empty guid, or that failed to be created, are not mapped, so no
                // layer can reference them.
                if (!string.IsNullOrEmpty(areaData.guid) && area != null)
                    areaByGuid[areaData.guid] = area;

                yield return null;
            }

            // The layer tree is rebuilt only after all areas exist, because DeserializeLayer
            // resolves area nodes through areaByGuid. This step reports a fixed 0.85 rather than a
            // step fraction.
            bar.SetProgress(0.85f, "Loading layer hierarchy...");
            RebuildLayerTree(data, areaByGuid);
            yield return null;

            if (!string.IsNullOrEmpty(data.dwgFilePath))
            {
                currentStep++;
                bar.SetProgress((float)currentStep / totalSteps, "Loading DWG drawing...");

                if (File.Exists(data.dwgFilePath))
                {
                    // RebuildAreaMapFromScene runs only after the import has finished and after
                    // the areas, with their restored DwgShapeId, already exist.
                    yield return DwgImportManager.Instance.ImportFromPathCoroutine(data.dwgFilePath);
                    DwgShapeManager.Instance.RebuildAreaMapFromScene();
                }
                else
                {
                    Debug.LogWarning($"[ProjectSerializer] DWG file not found: {data.dwgFilePath}");
                }
                yield return null;
            }

            if (data.camera != null)
            {
                bar.SetProgress(0.95f, "Restoring camera...");
                RestoreCamera(data.camera);
                yield return null;
            }

            bar.SetProgress(1f, "Done!");
            // Keeps the full bar visible for half a second before hiding it and calling
            // onComplete.
            yield return new WaitForSeconds(0.5f);
            bar.Hide();

            onComplete?.Invoke();
        }

        /// <summary>
        /// Recursively converts a layer node. An area node yields only its guid, name and flags. A
        /// layer lists its direct area children by guid and nests its child layers; for example,
        /// layer A holding area X and layer B gives A { areaGuids [X], childLayers [B] }.
        /// </summary>
        private static SavedLayerData SerializeLayer(LayerTreeItem item)
        {
            var saved = new SavedLayerData
            {
                guid      = item.Guid,
                name      = item.Name,
                isVisible = item.IsVisibleSelf,
                isExpanded = item.IsExpanded,
            };

            if (item.NodeType == LayerNodeType.Area)
                return saved;

            foreach (var child in item.Children)
            {
                if (child.NodeType == LayerNodeType.Area)
                    saved.areaGuids.Add(child.Guid);
                else
                    saved.childLayers.Add(SerializeLayer(child));
            }

            return saved;
        }

        /// <summary>
        /// When layers were saved, the tree is rebuilt from them. When none were saved, each
        /// restored area is placed through AssignAreaToLayer(area, null, -1) instead.
        /// </summary>
        private static void RebuildLayerTree(ProjectFileData data, Dictionary<string, GroundArea.GroundArea> areaByGuid)
        {
            LayerManager.Instance.Clear();

            if (data.layers != null && data.layers.Count > 0)
            {
                var roots = new List<LayerTreeItem>();
                foreach (var l in data.layers)
                {
                    roots.Add(DeserializeLayer(l, areaByGuid));
                }

                LayerManager.Instance.SetRootItems(roots);
                return;
            }

            foreach (var kvp in areaByGuid)
                LayerManager.Instance.AssignAreaToLayer(kvp.Value, null, -1);
        }

        private static LayerTreeItem DeserializeLayer(SavedLayerData saved, Dictionary<string, GroundArea.GroundArea> areaByGuid)
        {
            // A saved entry whose guid belongs to a restored area becomes an area node; this
            // covers area nodes that SerializeLayer saved at root level. Its name comes from the
            // live area, not from the saved name.
            if (areaByGuid.TryGetValue(saved.guid, out var existingArea))
            {
                var item = new LayerTreeItem(existingArea.AreaName, existingArea)
                {
                    Guid        = saved.guid,
                    IsVisibleSelf = saved.isVisible,
                    IsExpanded  = saved.isExpanded,
                };
                return item;
            }
            else
            {
                // Otherwise the entry is a layer. Its area children are added first and its
                // sub-layers after, so on reload a layer's areas come before its sub-layers. Area
                // guids with no restored area are dropped.
                var item = new LayerTreeItem(saved.name)
                {
                    Guid        = saved.guid,
                    IsVisibleSelf = saved.isVisible,
                    IsExpanded  = saved.isExpanded,
                };

                foreach (var childGuid in saved.areaGuids)
                {
                    if (areaByGuid.TryGetValue(childGuid, out var childArea))
                    {
                        // Area children receive only their Guid, because areaGuids holds no
                        // visibility or expanded flags for them.
                        var childItem = new LayerTreeItem(childArea.AreaName, childArea)
                        {
                            Guid = childGuid,
                        };
                        item.AddChild(childItem);
                    }
                }

                foreach (var childLayer in saved.childLayers)
                {
                    item.AddChild(DeserializeLayer(childLayer, areaByGuid));
                }

                return item;
            }
        }

        /// <summary>
        /// Empties the selection first, then destroys every tracked area and every SceneObject, and
        /// resets the model template cache, the drawing, the layer tree and the command manager.
        /// The destroys take effect at the end of the frame.
        /// </summary>
        public static void ClearScene()
        {
            SelectionManager.Instance.SetSelection(new HashSet<SceneObject>());

            var areaManager = GroundAreaManager.Instance;
            // Iterates over a copy of Areas because each area is untracked from the manager while
            // the loop runs.
            var existingAreas = new List<GroundArea.GroundArea>(areaManager.Areas);
            foreach (var area in existingAreas)
            {
                if (area != null)
                {
                    areaManager.UntrackArea(area);
                    UnityEngine.Object.Destroy(area.gameObject);
                }
            }

            var sceneObjects = UnityEngine.Object.FindObjectsByType<SceneObject>(FindObjectsSortMode.None);
            foreach (var so in sceneObjects)
            {
                if (so != null)
                {
                    // Each object is unregistered from the safezone manager before its GameObject
                    // is destroyed.
                    SafezoneManager.Instance.Unregister(so);
                    UnityEngine.Object.Destroy(so.gameObject);
                }
            }

            ModelLoader.Instance.ClearTemplateCache();
            DwgImportManager.Instance.ClearDrawing();
            LayerManager.Instance.Clear();
            CommandManager.Instance.Clear();
        }

        /// <summary>
        /// Strips the four-character "dec-" prefix to get the manifest id, so "dec-bench" looks up
        /// "bench". Returns false when the entry or the placement is missing. Placement is
        /// synchronous, so the flip is applied here at once.
        /// </summary>
        private static bool SpawnDecorative(SavedModelData model, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            string id = model.productCode.Substring(4);
            var item = DecorativeManifest.FindById(id);
            if (item == null)
            {
                Debug.LogWarning($"[ProjectSerializer] Decorative manifest entry not found: {id}");
                return false;
            }

            var go = DecorativePlacer.Place(item, position);
            if (go == null)
                return false;

            go.transform.eulerAngles = rotation;
            go.transform.localScale  = scale;

            _lastLoaded = go.GetComponent<SceneObject>();
            if (model.safezoneFlipped)
                ApplyFlipToLastLoaded(model.productCode);

            return true;
        }

        /// <summary>
        /// Position goes to ModelLoader, and rotation and scale are applied in its callback
        /// together with EnsureSafezone. The callback then stores the object in _lastLoaded, or
        /// null when none was produced, and invokes onComplete in both cases.
        /// </summary>
        private static void LoadModel(string localPath, string productCode, Vector3 position, Vector3 rotation, Vector3 scale, System.Action<float> onProgress = null, System.Action onComplete = null, string fbxUrl = null, string dwgUrl = null)
        {
            var product = new Product { code = productCode, fbx_file = fbxUrl, dwg_file = dwgUrl };
            ModelLoader.Instance.LoadOrInstantiate(localPath, product, position, onProgress, go =>
            {
                if (go != null)
                {
                    go.transform.eulerAngles = rotation;
                    go.transform.localScale  = scale;
                    SafezoneFileCache.Instance.EnsureSafezone(product);
                }
                _lastLoaded = go != null ? go.GetComponent<SceneObject>() : null;
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Downloads the FBX into the Models cache folder under the sanitized product code. It
        /// writes to a ".tmp" file and moves that over the final path only on success, so a failed
        /// download never replaces an existing cached file. It reports false on download or move
        /// failure, and true after the load.
        /// </summary>
        private static IEnumerator DownloadThenLoad(
            SavedModelData model,
            Vector3 position,
            Vector3 rotation,
            Vector3 scale,
            GlobalLoadingBar bar,
            float baseProgress,
            int totalSteps,
            System.Action<bool> onComplete)
        {
            string localPath = Path.Combine(Application.persistentDataPath, "Models", ModelFileCache.Sanitize(model.productCode) + ".fbx");
            string tempPath = localPath + ".tmp";

            bool downloadOk = false;

            var request = new UnityWebRequest(model.fbxUrl, UnityWebRequest.kHttpVerbGET);
            request.downloadHandler = new DownloadHandlerFile(tempPath) { removeFileOnAbort = true };
            // The 300-second timeout applies to the whole request.
            request.timeout = 300;

            var op = request.SendWebRequest();
            while (!op.isDone)
            {
                // Downloading fills the first half of this model's step. With 7 steps and a base
                // of 1/7, 100% shows 0.143 + 0.071 ≈ 0.214.
                float p = baseProgress + (Mathf.Clamp01(request.downloadProgress) / totalSteps) * 0.5f;
                bar.SetProgress(p, $"Downloading: {model.productCode} ({Mathf.RoundToInt(request.downloadProgress * 100)}%)");
                yield return null;
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    if (File.Exists(localPath))
                        File.Delete(localPath);
                    File.Move(tempPath, localPath);
                    downloadOk = true;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[ProjectSerializer] File rename failed: {ex.Message}");
                }
            }
            else
            {
                Debug.LogWarning($"[ProjectSerializer] Download failed: {request.error}");
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            }

            request.Dispose();

            if (!downloadOk)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            bool loadDone = false;
            LoadModel(localPath, model.productCode, position, rotation, scale,
                progress =>
                {
                    // Loading fills the second half of the step; in the same example, progress 1
                    // gives 0.143 + 1/7 ≈ 0.286.
                    float p = baseProgress + (0.5f + progress * 0.5f) / totalSteps;
                    bar.SetProgress(p);
                },
                () => loadDone = true,
                fbxUrl: model.fbxUrl, dwgUrl: model.dwgUrl);

            while (!loadDone)
                yield return null;

            // Every object with this product code and no FbxUrl gets the download URL, so the next
            // save records where to fetch it from.
            foreach (var sceneObj in UnityEngine.Object.FindObjectsByType<SceneObject>(FindObjectsSortMode.None))
            {
                if (sceneObj != null && sceneObj.ProductCode == model.productCode && string.IsNullOrEmpty(sceneObj.FbxUrl))
                    sceneObj.FbxUrl = model.fbxUrl;
            }

            onComplete?.Invoke(true);
        }

        // The model loaded last (not the first unflipped one with its code, which can be another copy).
        private static SceneObject _lastLoaded;

        /// <summary>
        /// Flips only when _lastLoaded exists, carries the expected code and is not yet flipped, so
        /// a failed load or a repeated call changes nothing.
        /// </summary>
        private static void ApplyFlipToLastLoaded(string productCode)
        {
            var so = _lastLoaded;
            if (so != null && so.ProductCode == productCode
                && !SafezoneManager.Instance.IsFlipped(so))
            {
                SafezoneManager.Instance.FlipSafezone(so);
            }
        }

        /// <summary>
        /// Applies the zoom only to an orthographic camera with a positive saved value, and
        /// switches the CAD controller's mode immediately only when it differs.
        /// </summary>
        private static void RestoreCamera(SavedCameraData camData)
        {
            var cam = Camera.main;
            if (cam == null) return;

            cam.transform.position = new Vector3(camData.posX, camData.posY, camData.posZ);
            cam.transform.rotation = new Quaternion(camData.rotX, camData.rotY, camData.rotZ, camData.rotW);

            if (cam.orthographic && camData.zoom > 0f)
                cam.orthographicSize = camData.zoom;

            var camCtrl = UnityEngine.Object.FindFirstObjectByType<CADCameraController>();
            if (camCtrl != null)
            {
                var targetMode = camData.is3D ? CADViewMode.View3D : CADViewMode.View2D;
                if (camCtrl.CurrentMode != targetMode)
                    camCtrl.SwitchModeImmediate(targetMode);
            }
        }
    }
}
