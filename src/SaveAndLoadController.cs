using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Unity.VisualScripting;
using UnityEngine.Splines;
using System.Collections;
using System.Linq;
using System.Text;
using TriLibCore.SFB;
using TriLibCore;
using System.Runtime.InteropServices;
using UnityEngine.Networking;



public class SaveAndLoadController : SingletonMonoBehaviour<SaveAndLoadController>
{
    [SerializeField] public GameObject plane;
    private List<SavedModel> models = new List<SavedModel>();
    public List<SavedZone> areas = new List<SavedZone>();
    public List<SavedGroup> groups = new List<SavedGroup>();
    public Project currentProjectData;
    public Project lastLoadedProjectData;

    List<Project> userProjects = new List<Project>();

    public bool isCurrentProjectJson;

    public bool shouldSaveChanges = true;
    public bool projectIsChanged;

    public DownloadProductInfo catalogModel = new DownloadProductInfo();


    public Coroutine downloadCoroutine;
    public Coroutine currentLoadingCoroutine;

    #region SAVE & LOAD PROJECT WITH FILE PICKER METHODS

#if UNITY_WEBGL
    [DllImport("__Internal", EntryPoint = "SaveFile")]
    static extern void SaveFile(string fileName, string content);
#endif

    void Start()
    {
        Debug.developerConsoleEnabled = true;
        Debug.developerConsoleVisible = true;
    }

    public void CheckIfAnyChanges()
    {
        if (shouldSaveChanges == false && SingletonMonoBehaviour<UserManager>.instance.loadedProjectID != string.Empty && isCurrentProjectJson)
        {
            return;
        }

        currentProjectData = GetCurrentProjectData();
        lastLoadedProjectData = SingletonMonoBehaviour<UserManager>.instance.loadedProject;

        if (CheckIfModelsPositionChanged(currentProjectData.models, lastLoadedProjectData.models)
            || CheckIfAreasPositionChanged(currentProjectData.savedAreas, lastLoadedProjectData.savedAreas))
        {
            projectIsChanged = true;
        }
        else
        {
            projectIsChanged = false;
        }
    }

    bool CheckIfModelsPositionChanged(List<SavedModel> currentModels, List<SavedModel> lastLoadedModels)
    {
        if (currentModels.Count != lastLoadedModels.Count)
        {
            return true;
        }

        for (int i = 0; i < currentModels.Count; i++)
        {
            if (!currentModels[i].position.Equals(lastLoadedModels[i].position))
            {
                return true;
            }

            if (!currentModels[i].rotationY.Equals(lastLoadedModels[i].rotationY))
            {
                return true;
            }
        }

        return false;
    }

    bool CheckIfAreasPositionChanged(List<SavedZone> currentAreas, List<SavedZone> lastLoadedAreas)
    {
        if (currentAreas.Count != lastLoadedAreas.Count)
        {
            Debug.LogError("Area Counts are different!");

            return true;
        }

        for (int i = 0; i < currentAreas.Count; i++)
        {
            if (currentAreas[i].terrainType != lastLoadedAreas[i].terrainType)
            {
                Debug.LogError("Terrain Types are different!\n Areas: " +
                    currentAreas[i].terrainType + " : " + lastLoadedAreas[i].terrainType);

                return true;
            }

            if (!currentAreas[i].BezierKnotsList.SequenceEqual(lastLoadedAreas[i].BezierKnotsList))
            {
                Debug.LogError("Positions are different!\n");

                return true;
            }
        }

        return false;
    }


    public void CreateNewProject(string projectName)
    {
        DateTime dt = DateTime.Now;


        Project newProjectData = new Project
        {
            imageUrl = "",
            totalCost = "0",
            projectID = Guid.NewGuid().ToString(),
            date = dt.ToString("dd.MM.yyyy") + "-" + dt.ToString("HH:mm:ss"),
            projectName = projectName,
            models = new List<SavedModel>(),
            savedAreas = new List<SavedZone>(),
            savedGroups = new List<SavedGroup>(),
        };

        var json = JsonUtility.ToJson(SingletonMonoBehaviour<UserManager>.instance.currentUser);

        newProjectData.projectName = SingletonMonoBehaviour<ProjectApi>.instance.CheckCreatedProjectName(projectName);

        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType == UserType.Registered)
        {
            SingletonMonoBehaviour<ProjectApi>.instance.PostCurrentProjectFile(SingletonMonoBehaviour<NewLoginSystem>.instance.userID, newProjectData);
        }

        SingletonMonoBehaviour<LoginController>.instance.CreateProjectsListElement(newProjectData);

        LoadSelectedProject(newProjectData);

        projectIsChanged = false;
        shouldSaveChanges = true;
    }

    public void SaveCurrentProject()
    {
        StartCoroutine(UpdateCurrentProjectCoroutine());
    }

    public IEnumerator UpdateCurrentProjectCoroutine()
    {
        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType == UserType.Guest) {
            string savingProjectImageText = SingletonMonoBehaviour<LocalizationManager>.instance.GetStringWithCurrentLanguage("Saving project image...", "Proje resmi kaydediliyor...");
            SingletonMonoBehaviour<NewUIController>.instance.ShowNotificationPanelAndPanelTextThenDisable(savingProjectImageText, 0.5f, false);
        }

        yield return SingletonMonoBehaviour<TopDownScreenshotManager>.instance.CaptureScreenshot();

        Project modelAndAreasAndImage = GetCurrentProjectData();


        // Update LoadedProject
        SingletonMonoBehaviour<UserManager>.instance.loadedProject = modelAndAreasAndImage;
        SingletonMonoBehaviour<UserManager>.instance.UpdateLoadedProject(modelAndAreasAndImage);

        //Update UserData
        SingletonMonoBehaviour<UserManager>.instance.currentUser.userProjects.UpdateGivenProjectData(modelAndAreasAndImage);
        SingletonMonoBehaviour<UserManager>.instance.SaveCurrentUserData();

        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType == UserType.Registered)
        {
            projectIsChanged = false;
            SingletonMonoBehaviour<UserProfileUIManager>.instance.saveChangesPanel.SetActive(false);

            shouldSaveChanges = false;

            yield return SingletonMonoBehaviour<ProjectApi>.instance.PostCurrentProjectFile(SingletonMonoBehaviour<NewLoginSystem>.instance.userID, modelAndAreasAndImage);

            if (SingletonMonoBehaviour<UserManager>.instance.selectedProject != null && modelAndAreasAndImage.projectID != SingletonMonoBehaviour<UserManager>.instance.selectedProject.projectID)
            {
                SingletonMonoBehaviour<UserProfileUIManager>.instance.buttonEventForCreateAndLoadProject?.Invoke();
            }

        }
        else  //GUEST USER
        {
            byte[] textureBytes = SingletonMonoBehaviour<TopDownScreenshotManager>.instance.screenshotBytes;
            Texture2D texture = new Texture2D(512, 512, TextureFormat.RGBA32, false);
            texture.LoadImage(textureBytes);  // Load raw bytes directly
            texture.Apply();

            // Create a Sprite from the Texture2D
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

            if (SingletonMonoBehaviour<UserProfileUIManager>.instance.downloadedProjectImages.TryGetValue(modelAndAreasAndImage.projectID, out Sprite oldSprite) && oldSprite != null)
            {
                Destroy(oldSprite.texture);
                Destroy(oldSprite);
            }
            SingletonMonoBehaviour<UserProfileUIManager>.instance.downloadedProjectImages[modelAndAreasAndImage.projectID] = sprite;
        }
    }


    public Project GetCurrentProjectData()
    {
        SaveModels();
        SaveAreas();
        SaveGroups();

        DateTime dt = DateTime.Now;

        ReferenceController.AddressInfo addressInfo = new ReferenceController.AddressInfo();
        addressInfo.SetInfo(SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo);


        Project newProjectData = new Project
        {
            imageUrl = "",
            totalCost = SingletonMonoBehaviour<ConfiguratorManager>.instance.GetTotalCost().ToString(),
            projectID = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectID,
            date = dt.ToString("dd.MM.yyyy") + "-" + dt.ToString("HH:mm:ss"),
            projectName = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectName,
            models = new List<SavedModel>(models),
            savedAreas = new List<SavedZone>(areas),
            savedGroups = new List<SavedGroup>(groups),
            addressInfo = addressInfo,
            referenceScale = SingletonMonoBehaviour<ReferenceController>.instance.loadedImageScaleValue,
            mapImagePosition = SingletonMonoBehaviour<ReferenceController>.instance.currentMapImagePosition
        };

        return newProjectData;
    }

    public void LoadGuestProject()
    {
        LoadSaveFileWithFilePickerStandalone();
    }

    private void LoadSaveFileWithFilePickerStandalone()
    {
        string title = "Select a json file.";
        var extensions = new[] { new ExtensionFilter("JSON Files", "json") };

        // Use the OpenFilePanel for Windows File Explorer
        var items = StandaloneFileBrowser.OpenFilePanel(title, "", extensions, false);

        if (items != null && items.Count > 0 && !string.IsNullOrEmpty(items[0].Name))
        {
            // Retrieve the file content from the file name (path)
            string jsonContent = File.ReadAllText(items[0].Name, Encoding.UTF8);
            OnProjectJsonLoaded(jsonContent);
        }
        else
        {
            Debug.LogError("No file selected or invalid path");
        }
    }

    // Callback when the project JSON file is loaded
    private void OnProjectJsonLoaded(string jsonContent)
    {
        LoadSelectedProject(JsonUtility.FromJson<Project>(jsonContent));
    }

    [ContextMenu("SaveGuestProject")]
    public void SaveGuestProject()
    {
        SaveModels();
        SaveAreas();
        SaveGroups();

        DateTime dt = DateTime.Now;

        ReferenceController.AddressInfo addressInfo = new ReferenceController.AddressInfo();
        addressInfo.SetInfo(SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo);


        Project newProjectData = new Project
        {
            projectID = Guid.NewGuid().ToString(),
            imageUrl = "",
            totalCost = SingletonMonoBehaviour<ConfiguratorManager>.instance.GetTotalCost().ToString(),
            date = dt.ToString("dd.MM.yyyy") + "-" + dt.ToString("HH:mm:ss"),
            projectName = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectName,
            models = new List<SavedModel>(models),
            savedAreas = new List<SavedZone>(areas),
            savedGroups = new List<SavedGroup>(groups),
            addressInfo = addressInfo,
            referenceScale = SingletonMonoBehaviour<ReferenceController>.instance.loadedImageScaleValue,
            mapImagePosition = SingletonMonoBehaviour<ReferenceController>.instance.currentMapImagePosition
        };

        string content = JsonUtility.ToJson(newProjectData, true);

        // Open a file save dialog using StandaloneFileBrowser
        var path = StandaloneFileBrowser.SaveFilePanel("Select Directory", "", "CyvizaProject", "json");
        if (path != null && !string.IsNullOrEmpty(path.Name))
        {
            string filePath = path.Name + ".json"; // Add .json extension
            File.WriteAllText(filePath, content, Encoding.UTF8);
        }
    }

    public void LoadSelectedProject(Project selectedProject)
    {
        if (selectedProject == null)
        {
            return;
        }
        

        string name_surname = SingletonMonoBehaviour<UserManager>.instance.currentUser.name_surname;

        SingletonMonoBehaviour<ProductManager>.instance.ClearAllModels();
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.selectedObjects.Clear();
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.DeselectAllObjects();
        SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.DeselectAllGroups();
        SingletonMonoBehaviour<ZoneManager>.instance.DeleteAllZones();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.DeleteAllZoneGroups();

        LoadAreas(selectedProject);

        LoadModels(selectedProject);

        LoadGroups(selectedProject);

        bool isSavedLocationValueSuitable = selectedProject.addressInfo != null
            && selectedProject.addressInfo.longitude != 0
            && selectedProject.addressInfo.latitude != 0 
            && selectedProject.addressInfo.formattedAddress != string.Empty;

        if (isSavedLocationValueSuitable)
        {
            LoadReference(selectedProject);
        }


        shouldSaveChanges = true;

        SingletonMonoBehaviour<UserManager>.instance.loadedProject = selectedProject;

        SingletonMonoBehaviour<UserProfileUIManager>.instance.loadedProjectNameText.text = selectedProject.projectName;

        SingletonMonoBehaviour<NewCommandManager>.instance.ResetCommands();

        currentProjectData = selectedProject;
        SingletonMonoBehaviour<UserManager>.instance.UpdateLoadedProject(selectedProject);
    }

    private void LoadReference(Project selectedProject)
    {
        if (selectedProject.addressInfo == null)
        {
            return;
        }

        ReferenceController.AddressInfo addressInfo = selectedProject.addressInfo;
        SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo = addressInfo;
        SingletonMonoBehaviour<ReferenceController>.instance.GetImageForOverviewWithLocation(addressInfo.longitude.ToString(System.Globalization.CultureInfo.InvariantCulture), addressInfo.latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), true, selectedProject.referenceScale, selectedProject.mapImagePosition);
    }

    public UserDataId GetCurrentUserData()
    {

        if (File.Exists(Application.persistentDataPath + "/" + SingletonMonoBehaviour<UserManager>.instance.currentUser.email + ".json"))
        {
            string json = File.ReadAllText(Application.persistentDataPath + "/" + SingletonMonoBehaviour<UserManager>.instance.currentUser.email + ".json");

            SingletonMonoBehaviour<ObjectSelectionCommander>.instance.selectedObjects.Clear();

            return JsonUtility.FromJson<UserDataId>(json);
        }

        return null;
    }


    public Project GetCurrentProjectDataNew()
    {
        SaveModels();
        SaveAreas();
        SaveGroups();

        List<SavedZone> savedZones = new List<SavedZone>(areas);

        foreach (var savedGroup in groups)
        {
            foreach (var zone in savedGroup.zones)
            {
                savedZones.Add(zone);
            }
        }

        DateTime dt = DateTime.Now;

        ReferenceController.AddressInfo addressInfo = new ReferenceController.AddressInfo();
        addressInfo.SetInfo(SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo);

        Project newProjectData = new Project
        {
            imageUrl = "",
            totalCost = SingletonMonoBehaviour<ConfiguratorManager>.instance.GetTotalCost().ToString(),
            projectID = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectID,
            date = dt.ToString("dd.MM.yyyy") + "-" + dt.ToString("HH:mm:ss"),
            projectName = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectName,
            models = new List<SavedModel>(models),
            savedAreas = savedZones,
            savedGroups = new List<SavedGroup>(groups),
            addressInfo = addressInfo,
            referenceScale = SingletonMonoBehaviour<ReferenceController>.instance.loadedImageScaleValue,
            mapImagePosition = SingletonMonoBehaviour<ReferenceController>.instance.currentMapImagePosition
        };

        return newProjectData;
    }

    #endregion

    #region SAVE and LOAD METHODS
    [ContextMenu("Save Areas")]
    public void SaveAreas()
    {
        areas.Clear();

        foreach (var item in SingletonMonoBehaviour<ZoneManager>.instance.createdZones.OrderBy(buttonOrder => buttonOrder.Value.priortyIndex))
        {
            if (item.Value.zoneButtonGroup != null)
            {
                continue;
            }

            SavedZone savedZone = new SavedZone();

            savedZone.zoneId = item.Value.zoneId;
            savedZone.zoneName = item.Value.zoneName;
            savedZone.buttonOrderIndex = item.Value.priortyIndex;
            savedZone.isZoneClosed = item.Value.isClosed;
            savedZone.zonePosition = item.Value.transform.position;
            savedZone.isBoundsActive = item.Value.isBoundsActive;

            if (item.Value.isClosed && item.Value.zoneMesh != null)
            {
                savedZone.terrainType = item.Value.zoneMesh.currentTexture.GetTextureIndex();
            }

            foreach (BezierKnot knot in item.Value.BezierKnots)
            {
                savedZone.BezierKnotsList.Add(knot);
            }

            savedZone.haveGroup = item.Value.zoneButtonGroup == null ? false : true;

            if (!savedZone.haveGroup)
            {
                areas.Add(savedZone);
            }
        }
    }

    public void SaveGroups()
    {
        groups.Clear(); // Clear the list to avoid duplicates

        foreach (var item in SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroups.OrderBy(group => group.groupID))
        {
            item.isShowing = true;
            item.ShowOrHideGroupedZones();


            SavedGroup savedGroup = new SavedGroup();

            savedGroup.groupId = item.groupID;
            savedGroup.groupName = item.groupName;

            foreach (var zone in item.zones)
            {
                SavedZone savedZone = new SavedZone();

                savedZone.zoneId = zone.zoneId;
                savedZone.zoneName = zone.zoneName;
                savedZone.buttonOrderIndex = zone.priortyIndex;
                savedZone.isZoneClosed = zone.isClosed;
                savedZone.zonePosition = zone.transform.position;
                savedZone.isBoundsActive = zone.isBoundsActive;

                if (zone.isClosed && zone.zoneMesh != null)
                {
                    savedZone.terrainType = zone.zoneMesh.currentTexture.GetTextureIndex();
                }

                foreach (BezierKnot knot in zone.BezierKnots)
                {
                    savedZone.BezierKnotsList.Add(knot);
                }

                savedGroup.zones.Add(savedZone);
            }

            groups.Add(savedGroup);
        }
    }

    public void SaveModels()
    {
        models.Clear();

        if (SingletonMonoBehaviour<ProductManager>.instance.loadedModelSafezone.Count > 0)
        {
            foreach (var model in SingletonMonoBehaviour<ProductManager>.instance.loadedModels)
            {
                if (!model.activeSelf)
                {
                    continue;
                }

                Vector3 Position = model.transform.position;
                float rotationY = model.transform.eulerAngles.y;

                SavedModel modelData = new SavedModel
                {
                    name = model.name,
                    position = Position,
                    rotationY = rotationY

                };
                models.Add(modelData);
            }
        }
        else
        {
            Debug.LogError("There are no models to save!");
        }
    }

    public void LoadModels(Project savedModelsAndAreas)
    {
        if (SingletonMonoBehaviour<ProductManager>.instance.loadedModels.Count > 0)
        {
            SingletonMonoBehaviour<ProductManager>.instance.ClearAllModels();
            SingletonMonoBehaviour<ConfiguratorManager>.instance.ResetEquipmentList();
        }

        if (savedModelsAndAreas.models.Count > 0)
        {
            try
            {
                downloadCoroutine = StartCoroutine(LoadModelsSequentially(savedModelsAndAreas.models));
            }
            catch (Exception e)
            {
                Debug.LogError("Error loading models: " + e.Message);
            }
        }
        else
        {
            SingletonMonoBehaviour<NewUIController>.instance.ShowAlertTextAndDisable("", 0.1f);

            Debug.LogError("There is no save file found!");
        }
    }

    IEnumerator LoadModelsSequentially(List<SavedModel> models)
    {
        int downloadedModelCount = 0;
        int modelCount = models.Count;

        foreach (SavedModel model in models)
        {
            if (SingletonMonoBehaviour<ProductApi>.instance.hasError)
            {
                modelCount--;
            }

            downloadedModelCount++;
            currentLoadingCoroutine = StartCoroutine(LoadModelAsync(model, downloadedModelCount, modelCount));


            yield return currentLoadingCoroutine;
        }

        string allModelsDownloadedText = SingletonMonoBehaviour<LocalizationManager>.instance.GetStringWithCurrentLanguage("All models downloaded successfuly!", "Tüm modeller başarıyla yüklendi!");

        SingletonMonoBehaviour<NewUIController>.instance.ShowNotificationPanelAndPanelTextThenDisable(allModelsDownloadedText + string.Format(" ({0} / {1})", downloadedModelCount, modelCount), 1.25f);
    }

    IEnumerator LoadModelAsync(SavedModel savedModel, int downloadedModelCount, int modelCount)
    {
        if (!SingletonMonoBehaviour<ModelCatalogManager>.instance.downloadedModels.ContainsKey(savedModel.name))
        {
            yield return StartCoroutine(SingletonMonoBehaviour<AlvobexFilterApi>.instance.GetProductWithCode(savedModel.name));

            catalogModel.modelUrl = "https://catalog.example/" + SingletonMonoBehaviour<AlvobexFilterApi>.instance.GotProductWithCode.data[0].files[0].file;

            catalogModel.name = savedModel.name;

            string downloadingText = SingletonMonoBehaviour<LocalizationManager>.instance.GetStringWithCurrentLanguage(" Downloading ", " İndiriliyor ");

            SingletonMonoBehaviour<NewUIController>.instance.ShowNotificationPanelAndPanelTextThenDisable(downloadingText + savedModel.name + "\n " + string.Format("({0} / {1})", downloadedModelCount, modelCount), 0, true);

            yield return SingletonMonoBehaviour<ProductApi>.instance.DownloadAndInsertProduct(savedModel.position, Quaternion.Euler(new Vector3(0, savedModel.rotationY, 0)), catalogModel);
        }
        else
        {
            string addedText = SingletonMonoBehaviour<LocalizationManager>.instance.GetStringWithCurrentLanguage(" Added! ", " Eklendi! ");

            SingletonMonoBehaviour<NewUIController>.instance.ShowNotificationPanelAndPanelTextThenDisable(savedModel.name + addedText + "\n " + string.Format("({0} / {1})", downloadedModelCount, modelCount), 0f, true);

            yield return new WaitForSeconds(0.15f);

            SingletonMonoBehaviour<CatalogModelImport>.instance.ImportSelectedPrefab(savedModel.position, Quaternion.Euler(new Vector3(0, savedModel.rotationY, 0)), savedModel.name);
        }

        yield return StartCoroutine(DelayCoroutine(0.25f));
    }

    public void LoadAreas(Project savedModelAndAreas)
    {
        if (savedModelAndAreas.savedAreas.Count <= 0)
        {
            return;
        }

        if (savedModelAndAreas == null)
        {
            return;
        }

        // Sort the savedAreas by buttonOrderIndex before processing
        var sortedSavedAreas = savedModelAndAreas.savedAreas.OrderBy(zone => zone.buttonOrderIndex);

        foreach (SavedZone savedZone in sortedSavedAreas) // Iterate over sorted list
        {
            if (!savedZone.haveGroup) //Dont load if the zone has group
            {
                Zone createdZone = SingletonMonoBehaviour<PredefinedZoneCreator>.instance.CreateSavedZone(savedZone.BezierKnotsList, savedZone.terrainType, savedZone.isBoundsActive);

                if (createdZone == null)
                {
                    Debug.LogWarning("Skipped loading zone '" + savedZone.zoneName + "' because it has no knots.");
                    continue;
                }

                createdZone.transform.position = savedZone.zonePosition;

                if (savedZone.zoneName == string.Empty)
                {
                    createdZone.ChangeName("Zone");
                }
                else
                {
                    createdZone.ChangeName(savedZone.zoneName);
                }

                plane.transform.position = new Vector3(plane.transform.position.x, plane.transform.position.y - 0.1f, plane.transform.position.z);

                createdZone.UpdateCenterPoint();
            }
        }

        SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
    }

    public void LoadGroups(Project savedProject)
    {
        if (savedProject.savedGroups.Count <= 0)
        {
            return;
        }

        foreach (SavedGroup savedGroup in savedProject.savedGroups)
        {
            ZoneButtonGroup zoneButtonGroup = SingletonMonoBehaviour<ZoneGroupManager>.instance.CreateGroupButtonWithoutAddingSelectedZones();

            if (savedGroup.groupName == string.Empty)
            {
                zoneButtonGroup.ChangeName("Group");
            }
            else
            {
                zoneButtonGroup.ChangeName(savedGroup.groupName);
            }

            if (savedGroup.zones.Count > 0)
            {
                var sortedSavedZones = savedGroup.zones.OrderByDescending(item => item.buttonOrderIndex);

                foreach (SavedZone savedZone in sortedSavedZones) // Iterate over sorted list
                {
                    Zone createdZone = SingletonMonoBehaviour<PredefinedZoneCreator>.instance.CreateSavedZone(savedZone.BezierKnotsList, savedZone.terrainType, savedZone.isBoundsActive);

                    if (createdZone == null)
                    {
                        Debug.LogWarning("Skipped loading zone '" + savedZone.zoneName + "' in group '" + savedGroup.groupName + "' because it has no knots.");
                        continue;
                    }

                    createdZone.transform.position = savedZone.zonePosition;

                    if (savedZone.zoneName == string.Empty)
                    {
                        createdZone.ChangeName("Zone");
                    }
                    else
                    {
                        createdZone.ChangeName(savedZone.zoneName);
                    }

                    plane.transform.position = new Vector3(plane.transform.position.x, plane.transform.position.y - 0.1f, plane.transform.position.z);

                    // Add the Zone to the Group
                    zoneButtonGroup.AddZoneToGroup(createdZone);
                }

                SingletonMonoBehaviour<ZoneManager>.instance.UpdateAllZoneMeshRenderPriority();
            }
        }

        SingletonMonoBehaviour<ZoneGroupManager>.instance.DeselectAllGroups();
        SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
    }

    private IEnumerator DelayCoroutine(float timeToDelay)
    {
        yield return new WaitForSeconds(timeToDelay);
    }
    #endregion
}

#region SAVED DATA TYPES

[Serializable] public class DownloadProductInfo
{
    public string name;
    public string modelUrl;
    public GameObject modelFbx;
}

[Serializable]
public class SavedModel
{
    public string name;
    public SerializableVector3 position;
    public float rotationY;
}

[Serializable]
public class SavedZone
{
    public int zoneId;

    public string zoneName;

    public int buttonOrderIndex;

    public bool isZoneClosed;

    public int terrainType;

    public Vector3 zonePosition;

    //used in loading groups
    public bool haveGroup;
    public bool isBoundsActive;

    public List<BezierKnot> BezierKnotsList = new List<BezierKnot>();
}

[Serializable]
public class SavedGroup
{
    public int groupId;

    public string groupName;

    public List<SavedZone> zones = new List<SavedZone>();
}

[Serializable]
public class Project
{
    public string projectID;

    public string projectName;

    public string date;

    public string totalCost;

    public string imageUrl;

    public ReferenceController.AddressInfo addressInfo;

    public float referenceScale;

    public ReferenceController.MapImagePosition mapImagePosition;

    public List<SavedModel> models = new List<SavedModel>();
    public List<SavedZone> savedAreas = new List<SavedZone>();
    public List<SavedGroup> savedGroups = new List<SavedGroup>();
}

[Serializable]
public class ProjectWrapperExport
{
    public bool loadZones;

    public bool loadModels;

    public Project project;
}
#endregion
