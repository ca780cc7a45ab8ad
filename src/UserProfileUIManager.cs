/*
 * Drives the user and project screens: it wires the panel buttons at startup, keeps the
 * project-list selection in step with UserManager, and opens, creates, resumes and deletes
 * projects. It also shows the selected project's details with a cached thumbnail, edits profile
 * fields, and stores camera and gizmo settings in PlayerPrefs. Start has to run first, because it
 * initializes every UIUtilsIButton, copies matching buttons into fields by reflection and adds the
 * click handlers the other methods rely on. An action that would replace the open project is
 * stored in buttonEventForCreateAndLoadProject, so that if SaveAndLoadController reports unsaved
 * changes, the save-changes panel can run that action once the user declines to save. Selection
 * and loaded-project state live in UserManager and SaveAndLoadController and are read on each
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;


/// <summary>
/// Scene singleton that other code reaches through
/// SingletonMonoBehaviour&lt;UserProfileUIManager&gt;.instance. The methods dereference its
/// serialized panel, text and slider references without null checks, so each one must be assigned
/// in the scene.
/// </summary>
public class UserProfileUIManager : SingletonMonoBehaviour<UserProfileUIManager>
{
    /// <summary>
    /// Navigators keyed by their navigatorID, filled from the navigators list by
    /// PopulateInputNavigators; when two entries share an ID, only the first is kept.
    /// </summary>
    public Dictionary<string, IInputNavigator> InputNavigators = new Dictionary<string, IInputNavigator>();
    /// <summary>
    /// Source list for InputNavigators, read once in Start; each entry is asked to set its own ID
    /// in list order.
    /// </summary>
    public List<IInputNavigator> navigators = new List<IInputNavigator>();

    [Header("Panels")]
    public GameObject userPanel;
    public GameObject projectCreationPanel;
    public GameObject ProjectDetailPanel;
    public GameObject loginPanel;
    public GameObject registerPanel;
    public GameObject projectDeletionConfirmPanel;
    public GameObject passwordRecoveryPanel;
    public GameObject passwordRecoverySuccessPanel;
    public GameObject passwordRecoveryFailPanel;
    public GameObject saveChangesPanel;
    public GameObject noUploadedImagePanel;
    public GameObject imageProjectLoadingPanel;

    [Header("Buttons")]
    public Button loadProjectButton;
    public Button resumeProjectButton;
    public Button saveSettingsButton;

    /// <summary>
    /// FormerlySerializedAs keeps scene references that were saved under the old field names
    /// attached to these renamed fields.
    /// </summary>
    [FormerlySerializedAs("saveLocallyGuestButton")] public Button saveLocallyButton;
    [FormerlySerializedAs("loadLocallyGuestButton")] public Button loadLocallyButton;


    [Header("Input Fields")]
    public TMP_InputField createdProjectNameInputField;
    public TMP_InputField profileUserNameInputField;
    public TMP_InputField profileUserEmailInputField;
    public TMP_InputField profileUserPhoneNumberInputField;
    public TMP_InputField passwordRecoveryEmailInput;

    [Header("Credential Info Texts")]
    public TextMeshProUGUI MobileCredentialInfoNameText;
    public TextMeshProUGUI PCCredentialInfoNameText;
    public TextMeshProUGUI MobileCredentialInfoEmailText;
    public TextMeshProUGUI PCCredentialInfoEmailText;
    public TextMeshProUGUI MobileCredentialInfoSurnameText;
    public TextMeshProUGUI PCCredentialInfoSurnameText;
    public TMP_Text deleteWarningPanelText;

    [Header("Settings Sliders And Texts")]
    public Slider gizmoSizeSlider;
    public Slider panSpeedSlider;
    public Slider rotationSpeedSlider;
    public Slider orthographicMovementSpeedSlider;
    public Slider zoomSpeedSlider;

    public TextMeshProUGUI gizmoSizeValueText;
    public TextMeshProUGUI rotateSpeedValueText;
    public TextMeshProUGUI panSpeedValueText;
    public TextMeshProUGUI orthographicMovementSpeedText;
    public TextMeshProUGUI zoomSpeedText;

    [Header("Other UI")]
    public UserProjectPrefab selectedUserPrefab;
    public Image projectThumbnailImage;

    public TextMeshProUGUI MobileProfileUserNameText;
    public TextMeshProUGUI PCProfileUserNameText;

    public TextMeshProUGUI ProjectDetailTotalCostText;
    public TextMeshProUGUI ProjectDetailUsedProductCountText;
    public TextMeshProUGUI ProjectDetailUsedZoneCountText;

    public TextMeshProUGUI loadedProjectNameText;

    public TextMeshProUGUI projectSavedAlertText;

    public bool isProjectLoaded;

    /// <summary>
    /// Tint applied to the projects menu button by SetProjectsMenuActive.
    /// </summary>
    private Color buttonSelectedColor = new Color(0.9f, 1f, 1f);

    /// <summary>
    /// Buttons keyed by name. Start reads keys such as "createButton" and "logoutButton" with the
    /// indexer, so a missing key throws KeyNotFoundException at startup. AssignButtons also copies
    /// entries into Button fields whose names match a key.
    /// </summary>
    public Dictionary<string, IButton> UIButtonsDictionary = new Dictionary<string, IButton>();
    /// <summary>
    /// Holds the one action to run after the user declines to save. LoadButtonPressed stores Load,
    /// and OpenProjectCreationButtonPressed stores opening the creation panel. Each of them removes
    /// all earlier listeners first, so only the latest action runs.
    /// </summary>
    public UnityEvent buttonEventForCreateAndLoadProject = new UnityEvent();
    public ObjectPrefabButtonTooltip shapeObjectPrefabButtonTooltip;


    /// <summary>
    /// Thumbnail cache keyed by projectID. LoadProjectThumbnail fills it and
    /// ShowCurrentSelectedProjectDetail reads it, so an image that downloaded successfully is not
    /// requested again.
    /// </summary>
    public Dictionary<string, Sprite> downloadedProjectImages = new Dictionary<string, Sprite>();
    /// <summary>
    /// Handle of the thumbnail download in progress, kept so that selecting another project can
    /// stop it before starting a new one.
    /// </summary>
    private Coroutine currentImageLoadingCoroutine;


    private void AssignButtons()
    {
        // Reflection over public and non-public instance fields finds every Button field. A field
        // is overwritten only when its exact name is a key in UIButtonsDictionary: a field named
        // loadProjectButton takes the button registered under "loadProjectButton", while fields
        // with no matching key keep their inspector value.
        var fields = GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var buttonDict = UIButtonsDictionary;


        foreach (var field in fields)
        {
            if (field.FieldType == typeof(Button) && buttonDict.ContainsKey(field.Name))
            {
                field.SetValue(this, buttonDict[field.Name].buttonIButton);
            }
        }
    }

    private void Start()
    {
        // The true argument includes inactive objects, so buttons on hidden panels are initialized
        // too. This must happen before AssignButtons and the dictionary lookups below, which all
        // read UIButtonsDictionary.
        var utilButtons = FindObjectsOfType<UIUtilsIButton>(true);
        foreach (var utilButton in utilButtons)
        {
            utilButton.InitializeButton();
        }

        AssignButtons();

        // The catalog page buttons forward to CatalogPageController through NewListenerAdded,
        // while most buttons below attach directly to buttonIButton.onClick.
        UIButtonsDictionary["nextPageButton"].NewListenerAdded(() =>
        {
            SingletonMonoBehaviour<CatalogPageController>.instance.SelectNextPage();
        });

        UIButtonsDictionary["previousPageButton"].NewListenerAdded(() =>
        {
            SingletonMonoBehaviour<CatalogPageController>.instance.SelectPreviousPage();
        });

        loadProjectButton.onClick.AddListener(LoadButtonPressed);
        UIButtonsDictionary["deleteConfirmButton"].NewListenerAdded(() =>
        {
            DeleteButtonPressed(selectedUserPrefab);
        });
        UIButtonsDictionary["openDeletePanelButton"].buttonIButton.onClick.AddListener(() =>
        {
            OpenProjectDeletionConfirmPanel(selectedUserPrefab);
        });
        resumeProjectButton.onClick.AddListener(() => ResumeButtonPressed());
        // Two listeners on the same button run in the order they were added: the highlight of the
        // previously selected project is cleared before the creation flow checks for unsaved
        // changes.
        UIButtonsDictionary["openProjectCreationButton"].buttonIButton.onClick.AddListener(() => ResetSelectedProjectColor());
        UIButtonsDictionary["openProjectCreationButton"].buttonIButton.onClick.AddListener(() => OpenProjectCreationButtonPressed());
        UIButtonsDictionary["createButton"].buttonIButton.onClick.AddListener(() => CreateButtonPressed());

        // The profile button both opens the profile tab and asks WorkspaceResetter to close every
        // other UI panel.
        UIButtonsDictionary["profileButton"].buttonIButton.onClick.AddListener(() => OpenProfileTabButtonPressed());
        UIButtonsDictionary["profileButton"].buttonIButton.onClick.AddListener(() => SingletonMonoBehaviour<WorkspaceResetter>.instance.CloseAllUIPanels());

        UIButtonsDictionary["saveProfileInfoButton"].buttonIButton.onClick.AddListener(() => SaveUserInformations());

        // The field name saveSettingsButton does not match the key "saveSettingsInfoButton", so
        // AssignButtons leaves the field alone and it is taken from the dictionary here instead.
        saveSettingsButton = UIButtonsDictionary["saveSettingsInfoButton"].buttonIButton;
        saveSettingsButton.onClick.AddListener(() => SaveSettingsInformations());
        
        // The button stays disabled until a slider differs from its stored value.
        // AssignSettingsSliders ends with SaveSettingsInformations, which disables it again after
        // the startup values are stored.
        saveSettingsButton.interactable = false;
        AssignSettingsSliders();

        UIButtonsDictionary["logoutButton"].buttonIButton.onClick.AddListener(() =>
        {
            SingletonMonoBehaviour<LoginController>.instance.Logout(SingletonMonoBehaviour<UserManager>.instance.currentUser);
        });
        
        UIButtonsDictionary["sendRecoveryButton"].buttonIButton.onClick.AddListener(() => PasswordRecoveryButtonPressed());
        UIButtonsDictionary["registerButton"].buttonIButton.onClick.AddListener(() => SingletonMonoBehaviour<RegistrationValidation>.instance.Register());

        UIButtonsDictionary["addProductButton"].buttonIButton.onClick.AddListener(() => SingletonMonoBehaviour<CatalogModelImport>.instance.ImportSelectedPrefab());
        UIButtonsDictionary["replaceProductButton"].buttonIButton.onClick.AddListener(() =>
        {
            var selectedObjects = SingletonMonoBehaviour<ObjectSelectionCommander>.instance.selectedObjects;
            // ReplaceProduct is called only when at least one object is selected; with an empty
            // selection the click does nothing.
            if (selectedObjects.Count > 0) SingletonMonoBehaviour<ProductApi>.instance.ReplaceProduct(selectedObjects);
        }
        );


        // Finish And Save
        UIButtonsDictionary["saveChangesButton"].buttonIButton.onClick.AddListener(() =>
        {
            SingletonMonoBehaviour<SaveAndLoadController>.instance.SaveCurrentProject();
        });
        // Declining to save clears both change flags on SaveAndLoadController, so the next check
        // reports no changes. It then runs whichever action LoadButtonPressed or
        // OpenProjectCreationButtonPressed stored.
        UIButtonsDictionary["saveChangesNoButton"].buttonIButton.onClick.AddListener(() =>
        {
            saveChangesPanel.SetActive(false);
            SingletonMonoBehaviour<SaveAndLoadController>.instance.shouldSaveChanges = false;
            SingletonMonoBehaviour<SaveAndLoadController>.instance.projectIsChanged = false;
            buttonEventForCreateAndLoadProject?.Invoke();
        });


        // Both buttons start hidden; UpdateActivenessOfProjectsTabButtons shows one of them once a
        // project with an ID is selected.
        resumeProjectButton.gameObject.SetActive(false);
        loadProjectButton.gameObject.SetActive(false);

        // Every navigator is registered and then disabled, so none receives input until other code
        // enables it through its ID.
        PopulateInputNavigators();
        foreach (var navigatorEntry in SingletonMonoBehaviour<UserProfileUIManager>.instance.InputNavigators)
        {
            navigatorEntry.Value.DisableNavigator();
        }
    }

    /// <summary>
    /// Registers each navigator from the list under the ID it sets for itself. A duplicate ID logs
    /// a warning, and the later navigator is left out of InputNavigators.
    /// </summary>
    private void PopulateInputNavigators()
    {
        foreach (var navigator in navigators)
        {
            navigator.SetNavigatorID();

            if (navigator != null)
            {
                string id = navigator.navigatorID;

                if (!InputNavigators.ContainsKey(id))
                {
                    InputNavigators.Add(id, navigator);
                }
                else
                {
                    Debug.LogWarning("Duplicate navigatorID found: " + id + ". Skipping this entry.");
                }
            }
            else
            {
                Debug.LogWarning("Does not implement IInputNavigator.");
            }
        }
    }

    /// <summary>
    /// Application.Quit closes a built player; it has no effect while running in the Unity editor.
    /// </summary>
    public void ExitApplication()
    {
        Application.Quit();
    }


    /// <summary>
    /// The warning text is only the project name followed by a question mark, for example
    /// "Kitchen?". The panel's confirm button later deletes whatever the selectedUserPrefab field
    /// holds at click time.
    /// </summary>
    public void OpenProjectDeletionConfirmPanel(UserProjectPrefab selectedUserPrefab)
    {
        projectDeletionConfirmPanel.SetActive(true);

        deleteWarningPanelText.text = $"{selectedUserPrefab.projectData.projectName}?";
    }

    public void SelectUserPrefab(UserProjectPrefab newUserPrefab)
    {
        // Re-selecting the same prefab does not deselect it; selecting a different prefab
        // deselects the previous one first.
        if (selectedUserPrefab != null && newUserPrefab != selectedUserPrefab)
            selectedUserPrefab.Deselect();


        selectedUserPrefab = newUserPrefab;
        // For any user type other than Guest, the method stops after recording the prefab.
        // UserManager.selectedProject, the tab buttons and the detail panel are then left
        // unchanged here.
        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType != UserType.Guest) return;

        SingletonMonoBehaviour<UserManager>.instance.selectedProject = selectedUserPrefab.projectData;

        UpdateActivenessOfProjectsTabButtons();
        ShowCurrentSelectedProjectDetail();
    }

    /// <summary>
    /// Clears the selection both here and in UserManager, then refreshes the tab buttons and the
    /// detail panel to their empty state.
    /// </summary>
    public void DeselectPrefab()
    {
        selectedUserPrefab = null;
        SingletonMonoBehaviour<UserManager>.instance.selectedProject = null;
        UpdateActivenessOfProjectsTabButtons();
        ShowCurrentSelectedProjectDetail();
    }

    /// <summary>
    /// A selected project with a non-empty projectID enables Delete and shows exactly one of Load
    /// or Resume. Resume appears when that project matches loadedProjectID, so the open scene is
    /// reused instead of reloaded; Load appears otherwise. Without such a selection, the buttons
    /// are only made non-interactable and keep their current visibility.
    /// </summary>
    public void UpdateActivenessOfProjectsTabButtons()
    {
        if (SingletonMonoBehaviour<UserManager>.instance.selectedProject != null && SingletonMonoBehaviour<UserManager>.instance.selectedProject.projectID != string.Empty)
        {
            UIButtonsDictionary["openDeletePanelButton"].buttonIButton.interactable = true;
            loadProjectButton.interactable = true;
            if (SingletonMonoBehaviour<UserManager>.instance.selectedProject.projectID == SingletonMonoBehaviour<UserManager>.instance.loadedProjectID)
            {
                resumeProjectButton.gameObject.SetActive(true);
                loadProjectButton.gameObject.SetActive(false);

                resumeProjectButton.interactable = true;
                loadProjectButton.interactable = false;
            }
            else
            {
                resumeProjectButton.gameObject.SetActive(false);
                loadProjectButton.gameObject.SetActive(true);

                resumeProjectButton.interactable = false;
                loadProjectButton.interactable = true;
            }
        }
        else
        {
            UIButtonsDictionary["openDeletePanelButton"].buttonIButton.interactable = false;
            loadProjectButton.interactable = false;
            resumeProjectButton.interactable = false;
        }
    }

    public void LoadButtonPressed()
    {
        // Without a selected prefab nothing happens, and the stored deferred action is not
        // replaced.
        if (selectedUserPrefab == null) return;

        // Load is stored as the deferred action before anything else, so if the save-changes panel
        // opens, declining to save can still perform this load.
        buttonEventForCreateAndLoadProject.RemoveAllListeners();
        buttonEventForCreateAndLoadProject.AddListener(() =>
        {
            Load();
        });

        // Object, zone and group selections are cleared and product models removed before the
        // unsaved-change check runs.
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.DeselectAllObjects();
        SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.DeselectAllGroups();
        SingletonMonoBehaviour<ProductManager>.instance.ClearAllModels();

        // CheckIfAnyChanges runs only when both a selected and a loaded project exist; otherwise
        // projectIsChanged keeps its previous value.
        if (SingletonMonoBehaviour<UserManager>.instance.selectedProject != null && SingletonMonoBehaviour<UserManager>.instance.loadedProject != null)
        {
            SingletonMonoBehaviour<SaveAndLoadController>.instance.CheckIfAnyChanges();
        }

        // The prompt appears only when a project is loaded (loadedProjectID is not empty), it has
        // changes, and it did not come from a local JSON file. For example, an edited project that
        // was read from JSON loads the new project straight away, without the prompt.
        if (SingletonMonoBehaviour<UserManager>.instance.loadedProjectID != "" && SingletonMonoBehaviour<SaveAndLoadController>.instance.projectIsChanged && SingletonMonoBehaviour<SaveAndLoadController>.instance.isCurrentProjectJson == false)
        {
            saveChangesPanel.SetActive(true);
        }
        else
        {
            Load();
            // The command history is reset only on this direct path; when the prompt opens, the
            // deferred Load runs without this reset.
            SingletonMonoBehaviour<NewCommandManager>.instance.ResetCommands();
        }

        // The downloaded-models parent is reactivated on both paths, including while the
        // save-changes panel is still open.
        SingletonMonoBehaviour<ProductApi>.instance.downloadedModelsParent.SetActive(true);
    }

    /// <summary>
    /// Loads UserManager.selectedProject as a server project. It turns edit mode off and clears the
    /// JSON flag, so ActivateLocalSaveAndLoadButtons enables the server save button. The editing
    /// view then replaces the user panel.
    /// </summary>
    void Load()
    {
        LandaDex.EditModeToggler.Instance.ToggleEditMode(false);
        SingletonMonoBehaviour<SaveAndLoadController>.instance.isCurrentProjectJson = false;
        SingletonMonoBehaviour<SaveAndLoadController>.instance.LoadSelectedProject(SingletonMonoBehaviour<UserManager>.instance.selectedProject);

        userPanel.SetActive(false);
        SingletonMonoBehaviour<NewUIController>.instance.productCatalogPanel.SetActive(false);
        SingletonMonoBehaviour<NewUIController>.instance.SetRightPanelActiveness(true);

        loadedProjectNameText.text = SingletonMonoBehaviour<UserManager>.instance.selectedProject.projectName;

        // CheckGuestLoadAndSaveButtonActiveness sets the local buttons by user type, but
        // ActivateLocalSaveAndLoadButtons then shows them regardless, so after a load both buttons
        // are visible for every user type.
        CheckGuestLoadAndSaveButtonActiveness();
        ActivateLocalSaveAndLoadButtons();
    }

    /// <summary>
    /// Loads a project read from a local file in place of the loaded one. It takes over the loaded
    /// project's projectID, so UserManager.loadedProject must already be set. The JSON flag
    /// disables the server save button and skips the unsaved-change prompt.
    /// </summary>
    public void LoadForGuest(Project newProject)
    {
        newProject.projectID = SingletonMonoBehaviour<UserManager>.instance.loadedProject.projectID;
        LandaDex.EditModeToggler.Instance.ToggleEditMode(false);
        SingletonMonoBehaviour<SaveAndLoadController>.instance.isCurrentProjectJson = true;
        SingletonMonoBehaviour<SaveAndLoadController>.instance.LoadSelectedProject(newProject);
        userPanel.SetActive(false);
        SingletonMonoBehaviour<NewUIController>.instance.productCatalogPanel.SetActive(false);
        SingletonMonoBehaviour<NewUIController>.instance.SetRightPanelActiveness(true);

        loadedProjectNameText.text = newProject.projectName;

        ActivateLocalSaveAndLoadButtons();


        // If a list prefab exists for that ID, it receives the new data so the projects tab
        // reflects the file. When no prefab matches, TryGetValue leaves newPrefab null and nothing
        // is updated.
        SingletonMonoBehaviour<UserManager>.instance.AllProjectPrefabs.TryGetValue(newProject.projectID, out UserProjectPrefab newPrefab);

        if (newPrefab != null) newPrefab.UpdateProjectData(newProject);
    }

    /// <summary>
    /// A null prefab only refreshes the buttons. Otherwise the project is deleted on the server for
    /// Registered users only, removed from the local file-name list for every user type, and its
    /// list entry is destroyed.
    /// </summary>
    public void DeleteButtonPressed(UserProjectPrefab selectedUserPrefab)
    {
        if (selectedUserPrefab == null)
        {
            UpdateActivenessOfProjectsTabButtons();
            return;
        }

        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType == UserType.Registered)
            SingletonMonoBehaviour<UserManager>.instance.DeleteUserProject(selectedUserPrefab.projectData.projectID);

        // File names are "<name>-<date>.json", as ProjectApi stores and lists them.
        SingletonMonoBehaviour<ProjectApi>.instance.projectFileNames.Remove(selectedUserPrefab.projectNameText.text + "-" + selectedUserPrefab.projectDateText.text + ".json");

        // Destroy takes effect at the end of the frame. The selection is then cleared through
        // UserManager, and the detail panel and buttons are refreshed to the empty state.
        Destroy(selectedUserPrefab.gameObject);

        SingletonMonoBehaviour<UserManager>.instance.DeselectAllUserProjects();
        ShowCurrentSelectedProjectDetail();

        UpdateActivenessOfProjectsTabButtons();
    }

    /// <summary>
    /// Tints the projects menu button and invokes its onClick listeners directly, as if it had been
    /// clicked.
    /// </summary>
    public void SetProjectsMenuActive()
    {
        UIButtonsDictionary["projectsMenuButton"].buttonIButton.gameObject.GetComponent<Image>().color = buttonSelectedColor;
        UIButtonsDictionary["projectsMenuButton"].buttonIButton.onClick.Invoke();
    }

    public void SetProfileInputsAndSaveButtonActiveness(bool activeness)
    {
        profileUserEmailInputField.interactable = activeness;
        profileUserNameInputField.interactable = activeness;
        profileUserPhoneNumberInputField.interactable = activeness;

        UIButtonsDictionary["saveProfileInfoButton"].buttonIButton.gameObject.SetActive(activeness);
    }

    /// <summary>
    /// Returns to the project that is still open without reloading it; only the panels and the
    /// displayed name change.
    /// </summary>
    public void ResumeButtonPressed()
    {
        userPanel.SetActive(false);

        SingletonMonoBehaviour<NewUIController>.instance.SetRightPanelActiveness(true);

        // Reads the name from selectedUserPrefab, which must be set when Resume is clicked.
        loadedProjectNameText.text = selectedUserPrefab.projectData.projectName;

        loadLocallyButton.gameObject.SetActive(true);
        saveLocallyButton.gameObject.SetActive(true);
    }

    public void PasswordRecoveryButtonPressed()
    {
        SingletonMonoBehaviour<LoginController>.instance.ResetPassword(passwordRecoveryEmailInput.text);
    }

    /// <summary>
    /// Deletes all project prefabs in the scene and clears all created project prefabs from the scrollview content.
    /// </summary>
    public void DeleteAllCreatedProjectPrefabs()
    {
        // If there are any user project prefabs, destroy them and clear the dictionary
        if (SingletonMonoBehaviour<UserManager>.instance.AllProjectPrefabs.Count > 0)
        {
            // Copying the values first keeps the loop independent of the dictionary, which is
            // cleared right after.
            var projectPrefabs = new List<UserProjectPrefab>(SingletonMonoBehaviour<UserManager>.instance.AllProjectPrefabs.Values);

            foreach (var projectPrefab in projectPrefabs)
            {
                // Destroy the project prefab game object
                Destroy(projectPrefab.gameObject);
            }

            SingletonMonoBehaviour<UserManager>.instance.AllProjectPrefabs.Clear();
        }

        // If there are any child objects under the project prefab parent, destroy them
        if (SingletonMonoBehaviour<LoginController>.instance.projectPrefabParent.childCount > 0)
        {
            var projectPrefabParent = SingletonMonoBehaviour<LoginController>.instance.projectPrefabParent;

            // Destroy is deferred to the end of the frame, so childCount stays the same during
            // this loop and every index from 0 to childCount minus 1 is visited.
            for (int i = 0; i < projectPrefabParent.childCount; i++)
            {
                Destroy(projectPrefabParent.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Uses the same deferred-action pattern as LoadButtonPressed, but here the prompt depends only
    /// on the change flag and the JSON flag, not on loadedProjectID.
    /// </summary>
    public void OpenProjectCreationButtonPressed()
    {
        buttonEventForCreateAndLoadProject.RemoveAllListeners();
        buttonEventForCreateAndLoadProject.AddListener(() =>
        {
            DeselectPrefab();

            // Then allow user to create a new project
            projectCreationPanel.SetActive(true);
        });

        if (SingletonMonoBehaviour<UserManager>.instance.selectedProject != null && SingletonMonoBehaviour<UserManager>.instance.loadedProject != null)
        {
            SingletonMonoBehaviour<SaveAndLoadController>.instance.CheckIfAnyChanges();
        }

        if (SingletonMonoBehaviour<SaveAndLoadController>.instance.projectIsChanged && SingletonMonoBehaviour<SaveAndLoadController>.instance.isCurrentProjectJson == false)
        {
            saveChangesPanel.SetActive(true);
        }
        else
        {
            DeselectPrefab();

            // Then allow user to create a new project

            projectCreationPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Opening the profile tab refreshes the project list around loadedProjectID, clears the
    /// selection and the loaded project name, and hides the local save and load buttons until a
    /// project is opened again.
    /// </summary>
    public void OpenProfileTabButtonPressed()
    {
        userPanel.SetActive(true);

        SingletonMonoBehaviour<UserManager>.instance.UpdateProjectPrefabs(SingletonMonoBehaviour<UserManager>.instance.loadedProjectID);

        if (selectedUserPrefab != null)
        {
            selectedUserPrefab.Deselect();
        }

        loadedProjectNameText.text = "";
        SingletonMonoBehaviour<UserManager>.instance.DeselectAllUserProjects();

        loadLocallyButton.gameObject.SetActive(false);
        saveLocallyButton.gameObject.SetActive(false);
    }

    public void ResetSelectedProjectColor()
    {
        if (selectedUserPrefab != null)
        {
            selectedUserPrefab.Deselect();
        }
    }

    /// <summary>
    /// An empty name does nothing. Any other text, including only spaces, creates the project
    /// through SaveAndLoadController and switches to the editing view.
    /// </summary>
    public void CreateButtonPressed()
    {
        if (createdProjectNameInputField.text != "")
        {
            SingletonMonoBehaviour<SaveAndLoadController>.instance.CreateNewProject(createdProjectNameInputField.text);

            loadedProjectNameText.text = createdProjectNameInputField.text;

            // DeselectPrefab also clears UserManager.selectedProject and empties the detail panel.
            if (selectedUserPrefab != null) DeselectPrefab();

            userPanel.SetActive(false);
            SingletonMonoBehaviour<NewUIController>.instance.SetRightPanelActiveness(true);
            SingletonMonoBehaviour<UserManager>.instance.DeselectAllUserProjects();
            CheckGuestLoadAndSaveButtonActiveness();
            ActivateLocalSaveAndLoadButtons();

            SingletonMonoBehaviour<NewUIController>.instance.productCatalogPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Both local buttons are always shown here; the server save button is enabled only when the
    /// open project did not come from a local JSON file.
    /// </summary>
    public void ActivateLocalSaveAndLoadButtons()
    {
        loadLocallyButton.gameObject.SetActive(true);
        saveLocallyButton.gameObject.SetActive(true);

        if (SingletonMonoBehaviour<SaveAndLoadController>.instance.isCurrentProjectJson == true)
        {
            SingletonMonoBehaviour<NewUIController>.instance.saveDataButton.interactable = false;
        }
        else
        {
            SingletonMonoBehaviour<NewUIController>.instance.saveDataButton.interactable = true;
        }
    }

    /// <summary>
    /// Copies the three profile fields into the current user object, saves it through UserManager,
    /// and writes the values back into every name and email label.
    /// </summary>
    public void SaveUserInformations()
    {
        var user = SingletonMonoBehaviour<UserManager>.instance.currentUser;

        user.name_surname = profileUserNameInputField.text;
        user.email = profileUserEmailInputField.text;
        user.phone = profileUserPhoneNumberInputField.text;

        SingletonMonoBehaviour<UserManager>.instance.SaveCurrentUserDataNew();

        SetProfileUserDataTexts(user);
    }

    /// <summary>
    /// Stores all five slider values, disables the save button until the next change, and then
    /// pushes the values to the camera and the gizmo, so the camera's Assign methods run after
    /// PlayerPrefs has been written.
    /// </summary>
    public void SaveSettingsInformations()
    {
        // Save the values using PlayerPrefs
        PlayerPrefs.SetFloat("GizmoSize", gizmoSizeSlider.value);
        PlayerPrefs.SetFloat("PanSpeed", panSpeedSlider.value);
        PlayerPrefs.SetFloat("RotationSpeed", rotationSpeedSlider.value);
        PlayerPrefs.SetFloat("OrthographicMovementSpeed", orthographicMovementSpeedSlider.value);
        PlayerPrefs.SetFloat("ZoomSpeed", zoomSpeedSlider.value);

        saveSettingsButton.interactable = false;

        CameraViewController.instance.AssignRotationSpeedWithSlider();
        CameraViewController.instance.AssignOrthographicMovementSpeed();
        CameraViewController.instance.AssignZoomSpeed();
        CameraViewController.instance.AssignPanSpeed();

        // The gizmo scale is the slider value divided by 9; for example, a value of 4.5 gives a
        // scale of 0.5.
        SingletonMonoBehaviour<GizmoControllerManager>.instance.SetGizmoScale(gizmoSizeSlider.value / 9.0f);
    }

    /// <summary>
    /// All five slider handlers share one pattern. Any value that differs from the stored one
    /// enables saving, and the label shows the slider position as a whole percent. Moving a slider
    /// back to its stored value does not disable the button again.
    /// </summary>
    public void OnPanSpeedSliderChanged(float value)
    {
        if (PlayerPrefs.GetFloat("PanSpeed") != value) saveSettingsButton.interactable = true;
        panSpeedValueText.text = ConvertToPercentage(panSpeedSlider).ToString("N0") + "%";
    }

    public void OnGizmoSizeSliderChanged(float value)
    {
        if (PlayerPrefs.GetFloat("GizmoSize") != value) saveSettingsButton.interactable = true;
        gizmoSizeValueText.text = ConvertToPercentage(gizmoSizeSlider).ToString("N0") + "%";
    }

    public void OnRotationSpeedSliderChanged(float value)
    {
        if (PlayerPrefs.GetFloat("RotationSpeed") != value) saveSettingsButton.interactable = true;
        rotateSpeedValueText.text = ConvertToPercentage(rotationSpeedSlider).ToString("N0") + "%";
    }

    public void OnOrthographicSpeedSliderChanged(float value)
    {
        if (PlayerPrefs.GetFloat("OrthographicMovementSpeed") != value) saveSettingsButton.interactable = true;
        orthographicMovementSpeedText.text = ConvertToPercentage(orthographicMovementSpeedSlider).ToString("N0") + "%";
    }

    public void OnZoomSpeedSliderChanged(float value)
    {
        if (PlayerPrefs.GetFloat("ZoomSpeed") != value) saveSettingsButton.interactable = true;
        zoomSpeedText.text = ConvertToPercentage(zoomSpeedSlider).ToString("N0") + "%";
    }

    /// <summary>
    /// Handlers are attached before the values are set, so setting each slider below also fires its
    /// handler whenever the value actually changes.
    /// </summary>
    public void AssignSettingsSliders()
    {
        // Add listeners for the event where the slider value has changed
        panSpeedSlider.onValueChanged.AddListener(OnPanSpeedSliderChanged);
        gizmoSizeSlider.onValueChanged.AddListener(OnGizmoSizeSliderChanged);
        rotationSpeedSlider.onValueChanged.AddListener(OnRotationSpeedSliderChanged);
        orthographicMovementSpeedSlider.onValueChanged.AddListener(OnOrthographicSpeedSliderChanged);
        zoomSpeedSlider.onValueChanged.AddListener(OnZoomSpeedSliderChanged);

        //Set the values to default if this is the first time playing, otherwise load from PlayerPrefs
        if (PlayerPrefs.HasKey("GizmoSize")) gizmoSizeSlider.value = PlayerPrefs.GetFloat("GizmoSize");
        else
        {
            // With no stored value, the slider starts at the middle of its range (for example, min
            // 1 and max 9 give 5), and that value is stored immediately.
            gizmoSizeSlider.value = (gizmoSizeSlider.minValue + gizmoSizeSlider.maxValue) / 2;
            PlayerPrefs.SetFloat("GizmoSize", gizmoSizeSlider.value);
        }

        if (PlayerPrefs.HasKey("PanSpeed")) panSpeedSlider.value = PlayerPrefs.GetFloat("PanSpeed");
        else
        {
            panSpeedSlider.value = (panSpeedSlider.minValue + panSpeedSlider.maxValue) / 2;
            PlayerPrefs.SetFloat("PanSpeed", panSpeedSlider.value);
        }

        if (PlayerPrefs.HasKey("RotationSpeed")) rotationSpeedSlider.value = PlayerPrefs.GetFloat("RotationSpeed");
        else
        {
            rotationSpeedSlider.value = (rotationSpeedSlider.minValue + rotationSpeedSlider.maxValue) / 2;
            PlayerPrefs.SetFloat("RotationSpeed", rotationSpeedSlider.value);
        }

        if (PlayerPrefs.HasKey("OrthographicMovementSpeed")) orthographicMovementSpeedSlider.value = PlayerPrefs.GetFloat("OrthographicMovementSpeed");
        else
        {
            orthographicMovementSpeedSlider.value = (orthographicMovementSpeedSlider.minValue + orthographicMovementSpeedSlider.maxValue) / 2;
            PlayerPrefs.SetFloat("OrthographicMovementSpeed", orthographicMovementSpeedSlider.value);
        }

        if (PlayerPrefs.HasKey("ZoomSpeed")) zoomSpeedSlider.value = PlayerPrefs.GetFloat("ZoomSpeed");
        else
        {
            zoomSpeedSlider.value = (zoomSpeedSlider.minValue + zoomSpeedSlider.maxValue) / 2;
            PlayerPrefs.SetFloat("ZoomSpeed", zoomSpeedSlider.value);
        }

        // Labels are written here as well, because setting a slider to the value it already has
        // does not fire onValueChanged.
        rotateSpeedValueText.text = ConvertToPercentage(rotationSpeedSlider).ToString("N0") + "%";
        gizmoSizeValueText.text = ConvertToPercentage(gizmoSizeSlider).ToString("N0") + "%";
        panSpeedValueText.text = ConvertToPercentage(panSpeedSlider).ToString("N0") + "%";
        orthographicMovementSpeedText.text = ConvertToPercentage(orthographicMovementSpeedSlider).ToString("N0") + "%";
        zoomSpeedText.text = ConvertToPercentage(zoomSpeedSlider).ToString("N0") + "%";

        // SaveSettingsInformations at the end repeats these calls, adds AssignPanSpeed, and
        // disables the save button that the handlers above may have enabled.
        CameraViewController.instance.AssignZoomSpeed();
        CameraViewController.instance.AssignRotationSpeedWithSlider();
        CameraViewController.instance.AssignOrthographicMovementSpeed();
        SingletonMonoBehaviour<GizmoControllerManager>.instance.SetGizmoScale(gizmoSizeSlider.value / 9.0f);

        SaveSettingsInformations();
    }

    /// <summary>
    /// Maps the slider position to 0–100 after clamping it to its range, then raises anything below
    /// 1 to 1. For example, min 1, max 10 and value 5.5 give 4.5 / 9 × 100 = 50, while value 1
    /// gives 0, shown as "1%".
    /// </summary>
    float ConvertToPercentage(Slider slider)
    {
        float minValue = slider.minValue;
        float maxValue = slider.maxValue;
        float percentage = (Mathf.Clamp(slider.value, minValue, maxValue) - minValue) / (maxValue - minValue) * 100;

        if (percentage < 1) percentage = 1;
        return percentage;
    }

    /// <summary>
    /// The mobile and PC variant of each label are written together so both layouts show the same
    /// data.
    /// </summary>
    public void SetProfileUserDataTexts(UserDataId user)
    {
        profileUserNameInputField.text = user.name_surname;
        profileUserEmailInputField.text = user.email;
        profileUserPhoneNumberInputField.text = user.phone;

        MobileProfileUserNameText.text = user.name_surname;
        PCProfileUserNameText.text = user.name_surname;

        MobileCredentialInfoNameText.text = user.name_surname;
        PCCredentialInfoNameText.text = user.name_surname;

        MobileCredentialInfoEmailText.text = user.email;
        PCCredentialInfoEmailText.text = user.email;
    }

    /// <summary>
    /// Guest accounts show the device ID as their name and blank every other field, including the
    /// surname labels.
    /// </summary>
    public void SetProfileUserDataTextsForGuestLogin(string guestDeviceID)
    {
        profileUserNameInputField.text = guestDeviceID;
        profileUserEmailInputField.text = "";
        profileUserPhoneNumberInputField.text = "";

        MobileProfileUserNameText.text = guestDeviceID;
        PCProfileUserNameText.text = guestDeviceID;

        MobileCredentialInfoNameText.text = guestDeviceID;
        PCCredentialInfoNameText.text = guestDeviceID;

        MobileCredentialInfoSurnameText.text = "";
        PCCredentialInfoSurnameText.text = "";

        MobileCredentialInfoEmailText.text = "";
        PCCredentialInfoEmailText.text = "";
    }

    public void ShowCurrentSelectedProjectDetail()
    {
        // If there's no project selected, disable the project detail panel.
        var selectedProject = SingletonMonoBehaviour<UserManager>.instance.selectedProject;
        if (selectedProject == null)
        {
            ProjectDetailTotalCostText.text = "";
            ProjectDetailUsedProductCountText.text = "";
            ProjectDetailUsedZoneCountText.text = "";
            projectThumbnailImage.sprite = null;
            ProjectDetailPanel.SetActive(false);
            return;
        }

        // If there's a current image loading coroutine, stop it.
        if (currentImageLoadingCoroutine != null) StopCoroutine(currentImageLoadingCoroutine);

        // Display the total cost of the selected project.
        ProjectDetailTotalCostText.text = selectedProject.totalCost + "$";

        // Display how many products are assigned to the selected project.
        ProjectDetailUsedProductCountText.text = selectedProject.models.Count.ToString();

        // Display how many zones are assigned to the selected project.
        ProjectDetailUsedZoneCountText.text = selectedProject.savedAreas.Count.ToString();

        // Handle zones within groups.
        if (selectedProject.savedGroups.Count > 0)
        {
            // When the project has groups, the zone count becomes the total number of zones across
            // all groups, replacing the savedAreas count set above; for example, groups of 2 and 3
            // zones show 5.
            var totalGroupZoneCount = 0;
            foreach (var projectGroup in selectedProject.savedGroups)
            {
                totalGroupZoneCount += projectGroup.zones.Count;
            }
            ProjectDetailUsedZoneCountText.text = totalGroupZoneCount.ToString();
        }

        // If the project image is already loaded, display it.
        if (downloadedProjectImages.TryGetValue(selectedProject.projectID, out var image))
        {
            // A cached image hides both status panels and shows the thumbnail at once, with no
            // download.
            imageProjectLoadingPanel.SetActive(false);
            noUploadedImagePanel.SetActive(false);
            projectThumbnailImage.gameObject.SetActive(true);
            projectThumbnailImage.sprite = image;
        }
        // Otherwise, start loading the project image.
        else if (SingletonMonoBehaviour<UserManager>.instance.currentUserType != UserType.Guest)
        {
            // Guests with no cached image start no download, so the thumbnail and its status
            // panels keep whatever state they already had.
            currentImageLoadingCoroutine = StartCoroutine(LoadProjectThumbnail(selectedProject));
        }

        // Enable the project detail panel.
        ProjectDetailPanel.SetActive(true);
    }

    /// <summary>
    /// Shows the local save and load buttons only for Guest users; callers that then call
    /// ActivateLocalSaveAndLoadButtons show them for everyone.
    /// </summary>
    public void CheckGuestLoadAndSaveButtonActiveness()
    {
        if (SingletonMonoBehaviour<UserManager>.instance.currentUserType == UserType.Guest)
        {
            loadLocallyButton.gameObject.SetActive(true);
            saveLocallyButton.gameObject.SetActive(true);
        }
        else
        {
            loadLocallyButton.gameObject.SetActive(false);
            saveLocallyButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Downloads the PNG named after the projectID from the ProjectApi base URL, sending the
    /// user_id header. The using declaration disposes the request when the coroutine finishes.
    /// </summary>
    IEnumerator LoadProjectThumbnail(Project currentProject)
    {
        imageProjectLoadingPanel.SetActive(true);
        noUploadedImagePanel.SetActive(false);

        using UnityWebRequest request = UnityWebRequest.Get(SingletonMonoBehaviour<ProjectApi>.instance.baseUrl + "/blobs/images/download/" + currentProject.projectID + ".png");
        request.SetRequestHeader("user_id", NewLoginSystem.instance.userID);
        yield return request.SendWebRequest();

        // On failure the error is logged, the no-image panel replaces the loading panel, and
        // nothing is cached, so selecting the project again retries the download.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Failed to load image from URL: {request.error}");

            imageProjectLoadingPanel.SetActive(false);
            noUploadedImagePanel.SetActive(true);
        }
        else
        {
            byte[] imageData = request.downloadHandler.data;

            // LoadImage replaces the 512×512 starting size with the decoded image's own size, so
            // the sprite rect below covers the whole image; the sprite's pivot is its bottom-left
            // corner.
            Texture2D texture = new Texture2D(512, 512, TextureFormat.ARGB32, false);
            texture.LoadImage(imageData);

            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

            // TryAdd keeps the first sprite if this ID is already cached.
            downloadedProjectImages.TryAdd(currentProject.projectID, sprite);

            // The sprite is shown for the project this coroutine was started with;
            // ShowCurrentSelectedProjectDetail stops this coroutine before starting another for a
            // newly selected project.
            projectThumbnailImage.sprite = sprite;
            projectThumbnailImage.gameObject.SetActive(true);
            imageProjectLoadingPanel.SetActive(false);
            noUploadedImagePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows an object, waits the given number of seconds in scaled time, then hides it again; it
    /// has to be run through StartCoroutine.
    /// </summary>
    IEnumerator ActivateGivenTextForGivenTime(GameObject textObject, float delayTime)
    {
        textObject.SetActive(true);
        yield return new WaitForSeconds(delayTime);
        textObject.SetActive(false);
    }
}
