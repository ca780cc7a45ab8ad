/*
 * Downloads catalog 3D models with TriLib's AssetDownloader, adjusts each loaded hierarchy
 * (layers, safezone registration, render queue, opaque base colour) and stores the root in
 * ModelCatalogManager.downloadedModels under downloadedModelsParent. The replace path makes sure
 * the selected catalog model is downloaded, then swaps each selected scene object for a new
 * instance and records the batch as one MultipleReplaceObjectCommand. Separate requests to baseUrl
 * turn safezone JSON into trigger colliders and fill availableSafezones with the names the server
 * lists. Download coroutines started through StartDownloadRoutine share webRequest,
 * downloadCoroutine and downloadRoutines, and StopDownloading clears all three when the user
 * cancels or a load fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Convexify;
using Parabox.CSG;
using TriLibCore;
using TriLibCore.Interfaces;
using TriLibCore.Utils;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.UI;
using LandaDex;
using Debug = UnityEngine.Debug;
using UIOverhaul;

public class ProductApi : SingletonMonoBehaviour<ProductApi>
{
    /// <summary>
    /// Each request appends a path that starts with "/", so this value is expected without a
    /// trailing slash.
    /// </summary>
    public string baseUrl = "https://productservice.example";

    #region Model download


    /// <summary>
    /// Start creates default options only when none are assigned in the Inspector, and then
    /// overwrites its listed fields in either case.
    /// </summary>
    public AssetLoaderOptions _assetLoaderOptions;

    public CatalogModelImport prefabImport;

    /// <summary>
    /// Every successfully downloaded root is reparented here at local origin, so this must be
    /// assigned before any download completes or SetParent throws.
    /// </summary>
    public GameObject downloadedModelsParent;

    /// <summary>
    /// Becomes true when the safezone list request ends, whether it succeeded or failed, so callers
    /// can poll it.
    /// </summary>
    public bool safezoneCheked = false;
    /// <summary>
    /// Reset to false when a download starts and set to true only by OnModelLoadingError.
    /// </summary>
    public bool hasError = false;

    /// <summary>
    /// Keys are running indices in the order the list response returns files, not model
    /// identifiers.
    /// </summary>
    public Dictionary<int, string> availableSafezones = new Dictionary<int, string>();
    private bool isLoaded = false;
    /// <summary>
    /// Cleared at the start of each replace run, then filled with one entry per replaced object
    /// before being handed to MultipleReplaceObjectCommand.
    /// </summary>
    List<ReplaceObjectCommand> replaceObjectCommands = new List<ReplaceObjectCommand>();
    /// <summary>
    /// Holds the request of the latest catalog download so StopDownloading can dispose it.
    /// </summary>
    private UnityWebRequest webRequest;
    private Coroutine downloadCoroutine;
    /// <summary>
    /// Every coroutine started through StartDownloadRoutine, kept so a cancel can stop them all;
    /// StopDownloading empties it.
    /// </summary>
    private readonly List<Coroutine> downloadRoutines = new List<Coroutine>();

    [DllImport("__Internal", EntryPoint = "CheckMemoryUsage")]
    private static extern int CheckMemoryUsage();

    /// <summary>
    /// Looks up button entries by key, so UserProfileUIManager must already have
    /// "downloadProductButton" and "cancelDownloadButton" registered or a KeyNotFoundException is
    /// thrown.
    /// </summary>
    private void Start()
    {
        UserProfileUIManager.instance.UIButtonsDictionary["downloadProductButton"].buttonIButton.onClick
            .AddListener(() => { StartDownloadRoutine(GetWantedFBXWithUrl()); });

        UserProfileUIManager.instance.UIButtonsDictionary["cancelDownloadButton"].buttonIButton.onClick
            .AddListener(() =>
            {
                // Stops the tracked coroutines and the request first; the socket connection is
                // closed only if one is open.
                StopDownloading();

                if (SimpleGLBDownloader.instance.IsConnectedToSocket)
                {
                    SimpleGLBDownloader.instance.DisconnectFromServer();
                    NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable("", 0.0001f);
                }
            });

        // Keeps Inspector-assigned options, but the fields set below replace whatever they held.
        if (_assetLoaderOptions == null)
        {
            _assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions();
        }

        _assetLoaderOptions.AlphaMaterialMode = TriLibCore.General.AlphaMaterialMode.CutoutAndTransparent;
        _assetLoaderOptions.ReadEnabled = false;
        _assetLoaderOptions.DestroyOnError = true;
        _assetLoaderOptions.ImportColors = true;
        _assetLoaderOptions.ApplyGammaCurveToMaterialColors = true;
        _assetLoaderOptions.Timeout = 240;
        _assetLoaderOptions.ScanForAlphaPixels = false;
        _assetLoaderOptions.EnforceAlphaChannelTextures = true;
        _assetLoaderOptions.LoadTexturesAsSRGB = true;
    }

    /// <summary>
    /// Logs a warning and returns true, so every caller goes on to download.
    /// </summary>
    public bool IsMemoryUsageBelowThreshold()
    {
        Debug.LogWarning("Memory check only available on WebGL platform");
        return true;
    }

    /// <summary>
    /// Goes through StartDownloadRoutine so a cancel also stops this load and the import that
    /// follows it.
    /// </summary>
    public Coroutine DownloadAndInsertProduct(Vector3 position, Quaternion rotation, DownloadProductInfo productInfo)
    {
        return StartDownloadRoutine(GetWantedFBXWithUrl(position, rotation, productInfo));
    }

    /// <summary>
    /// Loads the given product's model and then places it at position and rotation; a null
    /// productInfo ends the routine with nothing loaded.
    /// </summary>
    public IEnumerator GetWantedFBXWithUrl(Vector3 position, Quaternion rotation, DownloadProductInfo productInfo)
    {
        if (productInfo == null)
        {
            yield break;
        }

        UnityWebRequest uwr =
            AssetDownloader.CreateWebRequest(productInfo.modelUrl, AssetDownloader.HttpRequestMethod.Get, null, 2000);

        hasError = false;

        // The lambda captures productInfo, which selects the DownloadProductInfo overload of
        // OnModelDownloadSuccess rather than the catalog one.
        yield return AssetDownloader.LoadModelFromUri(uwr, (context) => OnModelDownloadSuccess(context, productInfo),
            OnMaterialsLoad, OnModelProgress, OnModelLoadingError,
            null, _assetLoaderOptions);

        // Runs once the loader coroutine has finished; hasError is not checked before placing.
        CatalogModelImport.instance.ImportSelectedPrefab(position, rotation, productInfo);
    }

    /// <summary>
    /// Downloads the model currently selected in ModelCatalogManager and, once loading ends, spawns
    /// it by clicking the add-product button in code.
    /// </summary>
    public IEnumerator GetWantedFBXWithUrl()
    {
        var catalogModel = ModelCatalogManager.instance.selectedModel;

        if (catalogModel == null)
        {
            yield break;
        }

        if (IsMemoryUsageBelowThreshold())
        {
            var downloadingText = LocalizationManager.instance.GetStringWithCurrentLanguage("Downloading ",
                "İndiriliyor ");

            hasError = false;

            // Stored in the field rather than a local so StopDownloading can dispose the in-flight
            // request.
            webRequest =
                AssetDownloader.CreateWebRequest(catalogModel.modelURL, AssetDownloader.HttpRequestMethod.Get, null,
                    2000);

            // A duration of 0 with the last argument true keeps the notification showing until a
            // later call replaces it.
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(downloadingText +
                catalogModel.modelName + "...", 0f, true);

            // Stored so a cancel can stop this loader coroutine directly.
            downloadCoroutine = AssetDownloader.LoadModelFromUri(webRequest, (context) =>
                    OnModelDownloadSuccess(context, catalogModel),
                OnMaterialsLoad, OnModelProgress, OnModelLoadingError,
                null, _assetLoaderOptions);

            yield return downloadCoroutine;
            // Clicking the add button in code runs the normal add-product handler, which places
            // the model that was just loaded.
            NewUIController.instance.addProductButton.onClick.Invoke();
        }
        else
        {
            var notEnoughRamText =
                LocalizationManager.instance.GetStringWithCurrentLanguage(
                    "Ram usage is too high! Cannot downloading model.",
                    "Ram kullanımı çok fazla! Model indirilemiyor. ");

            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(notEnoughRamText, 1.5f);
        }
    }

    /// <summary>
    /// Same download flow as GetWantedFBXWithUrl but without the add-button click, so a caller such
    /// as the replace routine can place instances itself.
    /// </summary>
    public IEnumerator GetWantedFBXWithUrlWithoutSpawn()
    {
        var catalogModel = ModelCatalogManager.instance.selectedModel;

        if (catalogModel == null)
        {
            yield break;
        }

        if (IsMemoryUsageBelowThreshold())
        {
            var downloadingText = LocalizationManager.instance.GetStringWithCurrentLanguage("Downloading ",
                "İndiriliyor ");

            hasError = false;

            webRequest =
                AssetDownloader.CreateWebRequest(catalogModel.modelURL, AssetDownloader.HttpRequestMethod.Get, null,
                    2000);

            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(downloadingText +
                catalogModel.modelName + "...", 0f, true);

            downloadCoroutine = AssetDownloader.LoadModelFromUri(webRequest, (context) =>
                    OnModelDownloadSuccess(context, catalogModel),
                OnMaterialsLoad, OnModelProgress, OnModelLoadingError,
                null, _assetLoaderOptions);

            yield return downloadCoroutine;
        }
        else
        {
            var notEnoughRamText =
                LocalizationManager.instance.GetStringWithCurrentLanguage(
                    "Ram usage is too high! Cannot downloading model.",
                    "Ram kullanımı çok fazla! Model indirilemiyor. ");

            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(notEnoughRamText, 1.5f);
        }
    }

    /// <summary>
    /// Failure handler: it stops all tracked downloads, brings back the download button, hides the
    /// add button and shows a short failure message.
    /// </summary>
    private void OnModelLoadingError(IContextualizedError error)
    {
        hasError = true;
        Debug.LogError($"Model load failed: {error.GetInnerException().Message}");

        StopDownloading();

        UserProfileUIManager.instance.UIButtonsDictionary["downloadProductButton"].buttonIButton.gameObject
            .SetActive(true);
        UserProfileUIManager.instance.UIButtonsDictionary["addProductButton"].buttonIButton.gameObject.SetActive(false);

        var downloadFailed =
            LocalizationManager.instance.GetStringWithCurrentLanguage("Download failed! ",
                "İndirme başarısız! ");

        NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(downloadFailed,
            1.25f);
    }

    /// <summary>
    /// Progress arrives as a fraction from 0 to 1, so cancel is offered only below 40%: 0.39 gives
    /// 39 and shows the button, 0.4 gives 40 and hides it.
    /// </summary>
    private void OnModelProgress(AssetLoaderContext context, float progress)
    {
        if (progress * 100 >= 40)
        {
            UserProfileUIManager.instance.UIButtonsDictionary["cancelDownloadButton"].buttonIButton.gameObject
                .SetActive(false);
        }
        else
        {
            UserProfileUIManager.instance.UIButtonsDictionary["cancelDownloadButton"].buttonIButton.gameObject
                .SetActive(true);
        }
    }

    private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        if (assetLoaderContext.RootGameObject != null)
        {
            GameObject modelGameObject = assetLoaderContext.RootGameObject;

            GameObject meshGameObject =
                CatalogModelImport.instance.FindObjectInHierarchy(modelGameObject.transform, "Layer:0");

            // Layer:1 is moved up by 0.001 on Y; if it is missing only an error is logged and
            // processing goes on.
            var Layer1Transform = modelGameObject.transform.Find("Layer:1");
            if (Layer1Transform != null)
            {
                Layer1Transform.transform.position += new Vector3(0, 0.001f, 0);
            }
            else
            {
                Debug.LogError("Layer:1 is not found");
            }


            // Layer:0 is taken as a direct child of the root, or else under the root's first
            // child; if neither exists this throws.
            if (modelGameObject.transform.Find("Layer:0") == null)
            {
                meshGameObject = modelGameObject.transform.GetChild(0).transform.Find("Layer:0").gameObject;
            }
            else
            {
                meshGameObject = modelGameObject.transform.Find("Layer:0").gameObject;
            }

            meshGameObject.layer = LayerMask.NameToLayer("ConfiguratorObject");

            var modelName = modelGameObject.name.Replace("(Clone)","");

            // Registers the mesh as this model's safezone, keyed by the root's name as it stands
            // when this callback runs.
            ProductManager.instance.AddModelSafezone(modelGameObject.name, meshGameObject);

            // The callback sets isLoaded once components have been added to the mesh layer.
            ObjectImportCommander.Instance.AddComponentsToLayerNew(meshGameObject, modelGameObject,
                () => { isLoaded = true; }, true);

            // sharedMaterials are edited, so every renderer using the same material assets gets
            // the new queue and opaque base colour.
            foreach (var renderer in modelGameObject.GetComponentsInChildren<Renderer>())
            {
                foreach (var material in renderer.sharedMaterials)
                {
                    material.renderQueue = 4000; // Transparent olanlardan sonra
                    // The offset adds 50 to the shader's queue position, and any alpha below 1 on
                    // _BaseColor is raised to 1.
                    material.SetInt("_QueueOffset", 50);

                    if (material.HasProperty("_BaseColor"))
                    {
                        Color c = material.GetColor("_BaseColor");
                        c.a = 1f;
                        material.SetColor("_BaseColor", c);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("MODEL CANNOT LOADED DUE TO MATERIALS!");
        }
    }

    /// <summary>
    /// Ignores a context that has not completed; otherwise it stores the root, marks the catalog
    /// entry green, switches the buttons from download to add and announces the success.
    /// </summary>
    private void OnModelDownloadSuccess(AssetLoaderContext context, CatalogModel catalogModel)
    {
        if (!context.Completed)
        {
            return;
        }

        catalogModel.modelFBX = context.RootGameObject;
        catalogModel.SetDownloadImageColor(Color.green);
        context.RootGameObject.name = catalogModel.modelName;

        // TryAdd keeps the first object stored under a name: if "Bench" is already present, the
        // new root is not added and modelFBX is re-read below as the earlier "Bench" object.
        ModelCatalogManager.instance.downloadedModels.TryAdd(catalogModel.modelName, context.RootGameObject);

        NewUIController.instance.downloadProductButton.interactable = true;
        NewUIController.instance.downloadProductButton.gameObject.SetActive(false);
        NewUIController.instance.replaceProductButton.gameObject.SetActive(false);
        NewUIController.instance.addProductButton.gameObject.SetActive(true);

        var downloadSuccesString =
            LocalizationManager.instance.GetStringWithCurrentLanguage(" Successfully Downloaded! ",
                "Başarıyla İndirildi! ");

        NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(downloadSuccesString +
            catalogModel.modelName + "!", 1.25f);

        catalogModel.modelFBX =
            ModelCatalogManager.instance.downloadedModels[catalogModel.modelName];

        // Parents the new root under downloadedModelsParent at its local origin, even when TryAdd
        // kept an earlier object.
        context.RootGameObject.transform.SetParent(downloadedModelsParent.transform);
        context.RootGameObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Product-info variant with no UI changes; the dictionary and the re-read follow the same
    /// first-wins rule as the catalog overload.
    /// </summary>
    private void OnModelDownloadSuccess(AssetLoaderContext context, DownloadProductInfo productInfo)
    {
        if (!context.Completed)
        {
            return;
        }

        productInfo.modelFbx = context.RootGameObject;
        context.RootGameObject.name = productInfo.name;

        ModelCatalogManager.instance.downloadedModels.TryAdd(productInfo.name, context.RootGameObject);

        productInfo.modelFbx = ModelCatalogManager.instance.downloadedModels[productInfo.name];

        context.RootGameObject.transform.SetParent(downloadedModelsParent.transform);
        context.RootGameObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Cancels every download path: the save/load controller's coroutine, this class's loader
    /// coroutine, the request and every tracked routine.
    /// </summary>
    private void StopDownloading()
    {
        if (SaveAndLoadController.instance.downloadCoroutine != null)
        {
            StopCoroutine(SaveAndLoadController.instance.downloadCoroutine);
        }

        if (downloadCoroutine != null)
        {
            StopCoroutine(downloadCoroutine);
        }

        // IsUnityNull also treats destroyed Unity objects as null, so a request or downloader that
        // is already gone is skipped.
        if (!webRequest.IsUnityNull())
        {
            webRequest.Dispose();
        }

        // Destroys the scene object that hosts the AssetDownloaderBehaviour found in the scene.
        var assetDownloader = FindObjectOfType<AssetDownloaderBehaviour>();
        if (!assetDownloader.IsUnityNull())
        {
            Destroy(assetDownloader.gameObject);
        }

        foreach (var routine in downloadRoutines)
        {
            if (routine != null)
            {
                StopCoroutine(routine);
            }
        }

        downloadRoutines.Clear();
    }

    /// <summary>
    /// Every routine started here stays in downloadRoutines until StopDownloading clears the list,
    /// so cancel can reach nested routines too.
    /// </summary>
    private Coroutine StartDownloadRoutine(IEnumerator routine)
    {
        var coroutine = StartCoroutine(routine);
        downloadRoutines.Add(coroutine);
        return coroutine;
    }

    #endregion

    #region model replace

    public void ReplaceProduct(List<GameObject> selectedSafezones)
    {
        ReplaceModels(selectedSafezones);
    }

    #region Replace

    public void ReplaceModels(List<GameObject> selectedModels)
    {
        StartDownloadRoutine(ReplaceSelectedModels(selectedModels));
    }

    /// <summary>
    /// Downloads the selected catalog model first if it is not yet in downloadedModels, then
    /// replaces each selected object with one frame's wait between replacements.
    /// </summary>
    private IEnumerator ReplaceSelectedModels(List<GameObject> selectedModels)
    {
        var modelCatalogManager = ModelCatalogManager.instance;
        replaceObjectCommands.Clear();

        if (!modelCatalogManager.downloadedModels.ContainsKey(modelCatalogManager.selectedModel.modelName))
        {
            // Downloading without spawn keeps the add-button placement from running, so the loop
            // below is the only placement. The loop reads the model from the dictionary by name,
            // so it depends on this download having stored it.
            yield return StartDownloadRoutine(GetWantedFBXWithUrlWithoutSpawn());
            // ToArray takes a snapshot, so changes to selectedModels made during the frame waits
            // do not break the enumeration.
            foreach (GameObject model in selectedModels.ToArray())
            {
                var selectableObject = model.GetComponent<SelectableObject>();
                ReplaceObjectCommand replaceObjectCommand = null;
                yield return new WaitForEndOfFrame();
                var equipment = model.GetComponentInChildren<ParkEquipment>(true);
                // The equipment count is decreased before the swap; the new instance is placed by
                // CatalogModelImport.
                ConfiguratorManager.instance.DecreaseAmountOfEquipment(equipment);
                replaceObjectCommand =
                    Replace(model.transform.gameObject,
                        modelCatalogManager.downloadedModels[modelCatalogManager.selectedModel.modelName],
                        selectableObject);
                replaceObjectCommands.Add(replaceObjectCommand);
            }
        }
        else
        {
            foreach (GameObject model in selectedModels.ToArray())
            {
                var selectableObject = model.GetComponent<SelectableObject>();
                ReplaceObjectCommand replaceObjectCommand = null;
                yield return new WaitForEndOfFrame();
                var equipment = model.GetComponentInChildren<ParkEquipment>(true);
                ConfiguratorManager.instance.DecreaseAmountOfEquipment(equipment);
                replaceObjectCommand =
                    Replace(model.transform.gameObject,
                        modelCatalogManager.downloadedModels[modelCatalogManager.selectedModel.modelName],
                        selectableObject);
                replaceObjectCommands.Add(replaceObjectCommand);
            }
        }

        // The whole batch becomes one undoable command; entries can be null when Replace skipped a
        // target.
        NewCommandManager.instance.AddCommand(new MultipleReplaceObjectCommand(replaceObjectCommands));

        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    /// <summary>
    /// Returns null and changes nothing when target or replacement is null; otherwise the old
    /// object is hidden rather than destroyed, so the returned command still holds it.
    /// </summary>
    private ReplaceObjectCommand Replace(GameObject target, GameObject replacementPrefab, SelectableObject selectable)
    {
        /*If the target object or replacement object are null.*/
        if (target == null || replacementPrefab == null)
        {
            return null;
        }

        if (selectable == null)
        {
            // Falls back to a SelectableObject found in the target's children when the caller
            // passed none.
            selectable = target.GetComponentInChildren<SelectableObject>();
        }

        var originalPose = new
        {
            position = target.transform.position,
            rotation = target.transform.rotation,
            parent = target.transform.parent
        };

        target.SetActive(false);

        ObjectSelectionCommander.instance.DeselectTargetObject(selectable.gameObject);

        // The new instance takes the target's world position and rotation.
        var placePrefab = CatalogModelImport.instance.LoadAndReturnModel(replacementPrefab, originalPose.position,
            originalPose.rotation);

        // Uses the first SelectableObject in the new instance, which throws if the instance has
        // none.
        var placePrefabSelectable = placePrefab.GetComponentsInChildren<SelectableObject>()[0];

        return new ReplaceObjectCommand(target, placePrefab, selectable.productListButton,
            placePrefabSelectable.productListButton);
    }

    #endregion

    #endregion

    #region GetSafeZone file

    public void GetWantedSafeZone(string modelName, Transform parent)
    {
        StartCoroutine(GETWantedSafeZoneRequest(
            NewLoginSystem.instance.userID,
            modelName, parent));
    }

    /// <summary>
    /// Fetches "&lt;baseUrl&gt;/safezones/download/&lt;modelName&gt;.json" with the user id header
    /// and builds one child trigger collider under parent for each mesh in the response.
    /// </summary>
    private IEnumerator GETWantedSafeZoneRequest(string user_id, string modelName, Transform parent)
    {
        using UnityWebRequest request =
            UnityWebRequest.Get(baseUrl + "/safezones/download/" + modelName + ".json");

        request.SetRequestHeader("user_id", user_id);
        request.SetRequestHeader("User-Agent", "Mozilla/5.0 (Windows NT 11.0; Win64; x64) AppleWebKit/537.36");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            SafeZoneMeshes meshesInfo = JsonUtility.FromJson<SafeZoneMeshes>(request.downloadHandler.text);
            // A response for another model is rejected, so "Slide" only accepts JSON whose name
            // field is exactly "Slide".
            if (meshesInfo.name == modelName)
            {
                foreach (var meshData in meshesInfo.meshes)
                {
                    Mesh mesh = meshData.ToMesh();

                    // Create a new GameObject for the mesh
                    GameObject meshObject = new GameObject("LoadedMesh");
                    meshObject.layer = LayerMask.NameToLayer("ConfiguratorObject");
                    meshObject.transform.SetParent(parent);
                    meshObject.transform.localPosition = Vector3.zero;
                    meshObject.transform.localEulerAngles = Vector3.zero;

                    MeshFilter meshFilter = meshObject.AddComponent<MeshFilter>();
                    meshFilter.mesh = mesh;

                    MeshCollider meshCollider = meshObject.AddComponent<MeshCollider>();
                    // A MeshCollider must be convex to work as a trigger, and the high override
                    // priority lets this collider's layer settings take precedence in collisions.
                    meshCollider.convex = true;
                    meshCollider.isTrigger = true;
                    meshCollider.layerOverridePriority = 999;
                }
            }
            else
            {
                Debug.LogError("Mesh name does not match the GameObject name.");
            }
        }

        request.Dispose();
    }

    #endregion

    #region CheckHaveSaveFile

    /// <summary>
    /// Returns null when this component is inactive or disabled, since a coroutine cannot start
    /// there; otherwise callers can yield on the returned coroutine.
    /// </summary>
    public Coroutine CheckHaveSafezoneOrNot()
    {
        if (this.isActiveAndEnabled)
        {
            return StartCoroutine(CheckHaveSafezoneOrNotRequest(NewLoginSystem.instance.userID));
        }

        return null;
    }

    /// <summary>
    /// Requests the server's safezone file list with the user id header and stores each name
    /// without its extension.
    /// </summary>
    private IEnumerator CheckHaveSafezoneOrNotRequest(string user_id)
    {
        using UnityWebRequest request =
            UnityWebRequest.Get(baseUrl + "/blobs/safezones/list");

        request.SetRequestHeader("user_id", user_id);

        yield return request.SendWebRequest();

        SafezoneApiData safezoneNames = null;
        if (request.result == UnityWebRequest.Result.Success)
        {
            safezoneNames = JsonUtility.FromJson<SafezoneApiData>(request.downloadHandler.text);
        }
        else
        {
            Debug.LogError(request.error);
        }

        // Files ["a.json", "b.json"] become {0: "a", 1: "b"}; on a later call TryAdd keeps
        // existing indices, so names already stored at 0 and 1 stay.
        int indexOfDictionary = 0;
        if (safezoneNames != null && safezoneNames.files != null)
        {
            foreach (var safezoneName in safezoneNames.files)
            {
                // Split keeps the text before the first ".json", so "x.json.bak" becomes "x".
                availableSafezones.TryAdd(indexOfDictionary, safezoneName.Split(".json")[0]);
                indexOfDictionary++;
            }
        }

        request.Dispose();
        // Set even when the request failed, so it marks that the check finished, not that it
        // succeeded.
        safezoneCheked = true;
    }

    #endregion
}
