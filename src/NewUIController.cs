/*
 * Drives the editor's main interface: it wires up buttons at start, opens and closes the catalog,
 * notification and settings panels, swaps the skybox texture, and sets which controls are visible
 * or interactable. Button references come from the profile manager's button dictionary, first
 * matched by field name through reflection and then by explicit keys, and the click handlers call
 * the project, catalog and selection singletons. The state methods read the camera type, modes,
 * selection and undo count only when called, so the UI reflects them as of the last call. Timed
 * messages run as coroutines on this component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using LandaDex;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using Cinemachine;

public class NewUIController : SingletonMonoBehaviour<NewUIController>
{
    #region UI Panels

    [Header("Panels")]
    [SerializeField] public GameObject shapePanel;
    [SerializeField] public GameObject areaPanel;
    [SerializeField] public GameObject closeAndAddKnotPanel;
    [SerializeField] public GameObject equipmentListPanel;
    [SerializeField] public GameObject productCatalogPanel;
    [SerializeField] public GameObject environmentCatalogPanel;
    [SerializeField] public GameObject referenceCatalogPanel;
    [SerializeField] public GameObject hdrCatalogPanel;
    [SerializeField] public GameObject infoPanel;
    [SerializeField] public GameObject rightPanel;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name, so scenes that set the
    /// panel before the rename still load it.
    /// </summary>
    [FormerlySerializedAs("downloadingPanel")] [SerializeField] public GameObject notificationPanel;
    [SerializeField] public GameObject sendProjectPanel;
    [SerializeField] public GameObject settingsPanel;
    [SerializeField] public GameObject productsPanel;
    
    #endregion

    #region Texts

    [Header("Texts")]
    [SerializeField] public TextMeshProUGUI areaPanelHeaderText;
    [SerializeField] public TextMeshProUGUI threeDButtonText;
    [SerializeField] public TextMeshProUGUI alertText;
    [SerializeField] public TextMeshProUGUI totalEquipmentCostText;
    [SerializeField] public TextMeshProUGUI projectNameText;
    [SerializeField] public TextMeshProUGUI welcomeText;
    [FormerlySerializedAs("downloadingText")] [SerializeField] public TextMeshProUGUI notificationText;

    #endregion

    #region Buttons

    /// <summary>
    /// Public Button fields in this class are candidates for AssignButtons, which replaces them by
    /// matching the field name to a key of the profile manager's button dictionary.
    /// </summary>
    [Header("Functional Buttons")] 
    public Button moveAndRotateButton;
    public Button deleteButton;
    public Button undoButton;
    public Button removeKnotButton;
    public Button editModeButton;
    public Button photoModeButton;
    public Button createPrimitiveShapeButton;
    public Button addProductButton;
    public Button replaceProductButton;
    public Button addEnvironmentButton;
    public Button addReferenceButton;
    public Button addHDRbutton;
    public Button productCatalogButton;
    public Button downloadProductButton;
    public Button environmentCatalogButton;
    public Button referenceCatalogButton;
    public Button saveDataButton;
    public Button loadDataButton;
    public Button sendProjectButton;
    public Button requestOfferButton;
    public Button downloadProjectPdfButton;
    public Button hdrCatalogButton;
    public Button settingsButton;
    [FormerlySerializedAs("loadButton")] [Header("Other UI Elements")] 
    [SerializeField] public Button importModelButton;
     
    [SerializeField] public Toggle continuousDrawingToggle;
    [SerializeField] public Toggle insertKnotToggle;
    [SerializeField] public Toggle toggle_ShapeSnap;
    [SerializeField] public TMP_Dropdown textureDropdown;
    [SerializeField] public TMP_Dropdown snapDropdown;
    [SerializeField] public TMP_Dropdown snapDropdownHeader;
    [SerializeField] public TMP_InputField notesInputFiled;

    
    [SerializeField] public GameObject moveAndRotationbuttonOutline;
    [SerializeField] public GameObject modelSnapPanelHeader;

    /// <summary>
    /// Skybox material whose _Tex texture is replaced by ChangeCurrentHDR; the change is made on
    /// this referenced material, so everything rendering with it sees the new texture.
    /// </summary>
    [SerializeField] public Material skyboxMaterial;

    #endregion

    /// <summary>
    /// Second button kept in step with moveAndRotateButton: the last step of
    /// SetActivnessOfFunctionalButtons copies its interactable state here.
    /// </summary>
    public Button moveAndRorateButtonImage;

    /// <summary>
    /// Uses reflection to swap every public Button field whose name is a key in the button
    /// dictionary for that entry's button; fields without a matching key keep their inspector
    /// value. For example a field named undoButton is replaced only if the dictionary holds the key
    /// undoButton. The type check is an exact match, so Toggles, dropdowns and fields of Button
    /// subclasses are skipped.
    /// </summary>
    private void AssignButtons()
    {
        Dictionary<string, IButton> buttonDictionary = UserProfileUIManager.instance.UIButtonsDictionary;
        // Get all the fields of the class
        FieldInfo[] fieldInfos = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

        // Go through all the fields of the class
        foreach (var field in fieldInfos)
        {
            // If the fields's type is Button and our button dictionary contains the fields name as a key
            if (field.FieldType == typeof(Button) && buttonDictionary.ContainsKey(field.Name))
            {
                // Set the button field with the UIButton from the button dictionary
                field.SetValue(this, buttonDictionary[field.Name].buttonIButton);

            }
        }
    }

    /// <summary>
    /// Order matters here: the button fields must be filled before the listeners below are attached
    /// to them.
    /// </summary>
    private void Start()
    {
        // Initializes every UIUtilsIButton in the scene, including inactive ones because of the
        // true argument, before any button is read from the dictionary.
        foreach (var uiutil in FindObjectsOfType<UIUtilsIButton>(true))
        {
            uiutil.InitializeButton();
        }
        AssignButtons();
        // Some keys differ from the field names (loadLocallyButton for loadDataButton,
        // moveAndRotationButton for moveAndRotateButton, addHDRButton for addHDRbutton), so
        // reflection alone would not fill those fields. The dictionary indexer throws
        // KeyNotFoundException if any key is absent, which stops Start before the listeners below
        // are added.
        loadDataButton = UserProfileUIManager.instance.UIButtonsDictionary["loadLocallyButton"].buttonIButton;
        addEnvironmentButton = UserProfileUIManager.instance.UIButtonsDictionary["addEnvironmentButton"].buttonIButton;
        deleteButton = UserProfileUIManager.instance.UIButtonsDictionary["deleteButton"].buttonIButton;
        addProductButton = UserProfileUIManager.instance.UIButtonsDictionary["addProductButton"].buttonIButton;
        replaceProductButton = UserProfileUIManager.instance.UIButtonsDictionary["replaceProductButton"].buttonIButton;
        downloadProductButton = UserProfileUIManager.instance.UIButtonsDictionary["downloadProductButton"].buttonIButton;
        saveDataButton = UserProfileUIManager.instance.UIButtonsDictionary["saveDataButton"].buttonIButton;
        sendProjectButton = UserProfileUIManager.instance.UIButtonsDictionary["sendProjectButton"].buttonIButton;
        requestOfferButton = UserProfileUIManager.instance.UIButtonsDictionary["requestOfferButton"].buttonIButton;
        hdrCatalogButton = UserProfileUIManager.instance.UIButtonsDictionary["hdrCatalogButton"].buttonIButton;
        addHDRbutton = UserProfileUIManager.instance.UIButtonsDictionary["addHDRButton"].buttonIButton;
        downloadProjectPdfButton = UserProfileUIManager.instance.UIButtonsDictionary["downloadProjectPdfButton"].buttonIButton;
        photoModeButton = UserProfileUIManager.instance.UIButtonsDictionary["photoModeButton"].buttonIButton;
        settingsButton = UserProfileUIManager.instance.UIButtonsDictionary["settingsButton"].buttonIButton;
        moveAndRotateButton = UserProfileUIManager.instance.UIButtonsDictionary["moveAndRotationButton"].buttonIButton;
        #region Functional Button Functionalities

        // Request offer only opens the send panel; the project itself is sent later through
        // sendProjectButton.
        requestOfferButton.onClick.AddListener(() => { sendProjectPanel.SetActive(true); });
        sendProjectButton.onClick.AddListener(
            () =>
            {
                // Project data and the notes field are read at click time, so the notes typed in
                // the send panel go with the current project state.
                ProjectApi.instance.SendProjectWithEmail(NewLoginSystem.instance.userID,
                    SaveAndLoadController.instance.GetCurrentProjectData(), notesInputFiled.text);
            });

        downloadProjectPdfButton.onClick.AddListener(() =>
        {
            // Same project data as the send action, plus the current user, for the PDF download.
            ProjectApi.instance.DownloadProjectPDF(NewLoginSystem.instance.userID, 
                SaveAndLoadController.instance.GetCurrentProjectData(), UserManager.instance.currentUser);
        });

        hdrCatalogButton.onClick.AddListener(() => { OpenHdrCatalog(); });
        addHDRbutton.onClick.AddListener(() => { ChangeCurrentHDR(); });
        settingsButton.onClick.AddListener(() => { settingsPanel.SetActive(!settingsPanel.activeSelf); });
        
        // Both snap dropdowns feed the same handler, so picking an option in either one sets
        // snapping on all gizmos from that option index.
        snapDropdown.onValueChanged.AddListener(GizmoControllerManager.instance.SetSnapForAllGizmos);
        snapDropdownHeader.onValueChanged.AddListener(GizmoControllerManager.instance.SetSnapForAllGizmos);
        
        deleteButton.onClick.AddListener(() =>
        {
            
        });
        
        
        #endregion
    }

    /// <summary>
    /// Closes the HDR catalog and puts the catalog's selected HDR on the skybox's _Tex slot;
    /// DynamicGI.UpdateEnvironment then recomputes ambient lighting from the new skybox. It
    /// dereferences selectedHDR, so it relies on one being selected, the same condition under which
    /// UpdateAddProductAndEnvironmentButtonsActiveness shows the add HDR button.
    /// </summary>
    public void ChangeCurrentHDR()
    {
        hdrCatalogPanel.SetActive(false);
        skyboxMaterial.SetTexture("_Tex",
            ModelCatalogManager.instance.selectedHDR.hdrMaterial);
        DynamicGI.UpdateEnvironment();
    }
    /// <summary>
    /// Overload for a cubemap supplied directly; it leaves the HDR catalog panel as it is.
    /// </summary>
    public void ChangeCurrentHDR(Cubemap newMaterial)
    {
        skyboxMaterial.SetTexture("_Tex", newMaterial);
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>
    /// Shows the add, download and replace buttons from the catalog selection: with a selected
    /// model, add product and add environment appear, download appears only if the model name is
    /// not yet in downloadedModels, and replace appears only when at least one object is selected.
    /// The reference and HDR buttons follow their own selections in the last two blocks, so the HDR
    /// button's final state is set there whatever the model branch did.
    /// </summary>
    public void UpdateAddProductAndEnvironmentButtonsActiveness()
    {
        var buttonController = UserProfileUIManager.instance;
        var catalogManager = ModelCatalogManager.instance;
        if (catalogManager.selectedModel != null)
        {
            addProductButton.gameObject.SetActive(true);
            addEnvironmentButton.gameObject.SetActive(true);
            
            // Download state is keyed by model name, so two catalog entries with the same name
            // share it.
            if (!catalogManager.downloadedModels.ContainsKey(catalogManager.selectedModel.modelName))
            {
                downloadProductButton.gameObject.SetActive(true);
                downloadProductButton.interactable = true;
            }
            else
            {
                downloadProductButton.gameObject.SetActive(false);
            }

            if (ObjectSelectionCommander.instance.selectedObjects.Count > 0)
            {
                replaceProductButton.gameObject.SetActive(true);
            }
            else
            {
                replaceProductButton.gameObject.SetActive(false);
            }
        }
        else
        {
            addProductButton.gameObject.SetActive(false);
            addEnvironmentButton.gameObject.SetActive(false);
            downloadProductButton.gameObject.SetActive(false);
            replaceProductButton.gameObject.SetActive(false);
            addHDRbutton.gameObject.SetActive(false);
        }

        if (catalogManager.selectedReference != null)
        {
            addReferenceButton.gameObject.SetActive(true);
        }
        else
        {
            addReferenceButton.gameObject.SetActive(false);
        }

        if (catalogManager.selectedHDR != null)
        {
            addHDRbutton.gameObject.SetActive(true);
        }
        else
        {
            addHDRbutton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// DisableCatalogs runs first, closing all four catalog panels and clearing the model and
    /// reference selections, so at most this one panel is open afterwards.
    /// </summary>
    public void OpenEnvironmentCatalog()
    {
        DisableCatalogs();
        
        environmentCatalogPanel.SetActive(!environmentCatalogPanel.activeSelf);
        if (!environmentCatalogPanel.activeSelf && ModelCatalogManager.instance.selectedModel != null)
        {
            ModelCatalogManager.instance.selectedModel.DeselectItem();
        }
    }

    public void OpenProductCatalog()
    {
        DisableCatalogs();
        
        productCatalogPanel.SetActive(!productCatalogPanel.activeSelf);
        if (!productCatalogPanel.activeSelf && ModelCatalogManager.instance.selectedModel != null)
        {
            ModelCatalogManager.instance.selectedModel.DeselectItem();
        }
        AlvobexFilterApi.instance.UpdateCatalogProducts();
    }

    public void OpenReferenceCatalog()
    {
        DisableCatalogs();
        
        referenceCatalogPanel.SetActive(!referenceCatalogPanel.activeSelf);
        if (!referenceCatalogPanel.activeSelf && ModelCatalogManager.instance.selectedReference != null)
        {
            ModelCatalogManager.instance.selectedReference.DeselectReference();
        }
    }

    public void OpenHdrCatalog()
    {
        DisableCatalogs();
        hdrCatalogPanel.SetActive(!hdrCatalogPanel.activeSelf);
        if (!hdrCatalogPanel.activeSelf && ModelCatalogManager.instance.selectedHDR != null)
        {
            ModelCatalogManager.instance.selectedHDR.DeselectHDR();
        }
    }

    /// <summary>
    /// Clears the model and reference selections and hides all four catalog panels; the HDR
    /// selection is left as it is, so a chosen HDR survives switching catalogs.
    /// </summary>
    public void DisableCatalogs()
    {
        if (ModelCatalogManager.instance.selectedModel != null)
        {
            ModelCatalogManager.instance.selectedModel.DeselectItem();
        }

        if (ModelCatalogManager.instance.selectedReference != null)
        {
            ModelCatalogManager.instance.selectedReference.DeselectReference();
        }
        environmentCatalogPanel.SetActive(false);
        productCatalogPanel.SetActive(false);
        referenceCatalogPanel.SetActive(false);
        hdrCatalogPanel.SetActive(false);
    }
    
    /// <summary>
    /// Shows or hides the right panel, and hides the save button whenever the current project came
    /// from JSON, whatever the activeness argument.
    /// </summary>
    public void SetRightPanelActiveness(bool activeness)
    {
        rightPanel.SetActive(activeness);
        saveDataButton.gameObject.SetActive(!SaveAndLoadController.instance.isCurrentProjectJson);
    }

    public void UpdateCostText(int newValue)
    {
        // Appends a dollar sign to the whole number, e.g. 1500 becomes 1500$; no thousands
        // separator is added.
        totalEquipmentCostText.text = newValue.ToString() + "$";
    }

    public void SetContinuousDrawingToggleActiveness(bool activeness)
    {
        continuousDrawingToggle.isOn = activeness;
    }

    public void OpenEquipmentList()
    {
        if (equipmentListPanel.activeSelf)
        {
            equipmentListPanel.SetActive(false);
        }
        else
        {
            equipmentListPanel.SetActive(true);
        }
    }

    public void SetEditButtonActiveness(bool newValue)
    {
        editModeButton.interactable = newValue;
    }
    
    public void SetCatalogButtonsInteractable(bool newValue)
    {
        productCatalogButton.interactable = newValue;
        environmentCatalogButton.interactable = newValue;
        referenceCatalogButton.interactable = newValue;
    }

    /// <summary>
    /// Sets every functional control from the camera type and modes. In orthographic view edit mode
    /// takes precedence over photo mode, and the remaining case is the normal drawing state; in 3D
    /// view photo mode only changes the load, save, edit and catalog buttons before a shared block
    /// locks editing down. For any other camera type only the last line runs.
    /// </summary>
    public void SetActivnessOfFunctionalButtons()
    {
        if (CameraViewController.instance.currentType == CameraMovementType.Orthographic)
        {
            SetCatalogButtonsInteractable(true);
            importModelButton.interactable = true;
            // Edit mode: shapes and drawing are hidden, products are shown, and move, rotate and
            // delete depend on whether anything is selected.
            if (LandaDex.EditModeToggler.Instance.isInEditMode)
            {
                loadDataButton.interactable = false;
                saveDataButton.interactable = false;
                modelSnapPanelHeader.SetActive(true);
                closeAndAddKnotPanel.SetActive(false);
                createPrimitiveShapeButton.interactable = false;
                shapePanel.SetActive(false);

                areaPanel.SetActive(false);
                
                productsPanel.SetActive(true);
                photoModeButton.interactable = false;
                if (ObjectSelectionCommander.instance.selectedObjects.Count > 0)
                {
                    moveAndRotateButton.interactable = true;
                }
                else
                {
                    moveAndRotateButton.interactable = false;
                }
                // The outline is shown only while the position handle is active and enabled.
                moveAndRotationbuttonOutline.SetActive(ProductGizmoController.instance.runtimePositionHandle.isActiveAndEnabled);
                CheckDeleteButtonActiveness();
            }
            else if (PhotoModeToggler.instance.isInPhotoMode)
            {
                closeAndAddKnotPanel.SetActive(false);
                shapePanel.SetActive(false);
                areaPanel.SetActive(false);
                productsPanel.SetActive(false);
                moveAndRotateButton.interactable = false;
                deleteButton.interactable = false;
                loadDataButton.interactable = false;
                saveDataButton.interactable = false;
                // Photo mode in orthographic view hides every editing panel and catalog button and
                // shows the screenshot panel.
                PhotoModeToggler.instance.screenshotPanel.SetActive(true);
                editModeButton.interactable = false;
                environmentCatalogButton.gameObject.SetActive(false);
                productCatalogButton.gameObject.SetActive(false);
                referenceCatalogButton.gameObject.SetActive(false);
                hdrCatalogButton.gameObject.SetActive(false);
                DisableCatalogs();
            }
            else
            {
                loadDataButton.interactable = true;
                // Normal drawing state: saving stays off for projects loaded from JSON.
                saveDataButton.interactable = !SaveAndLoadController.instance.isCurrentProjectJson;
                closeAndAddKnotPanel.SetActive(true);
                createPrimitiveShapeButton.interactable = true;
                moveAndRotateButton.interactable = false;
                deleteButton.interactable = false;
                moveAndRotationbuttonOutline.SetActive(false);
                modelSnapPanelHeader.SetActive(false);
                PhotoModeToggler.instance.screenshotPanel.SetActive(false);
                if (CameraViewController.instance.currentType != CameraMovementType.ThreeD)
                {
                    editModeButton.interactable = true;
                }

                environmentCatalogButton.gameObject.SetActive(true);
                productCatalogButton.gameObject.SetActive(true);
                referenceCatalogButton.gameObject.SetActive(true);
                hdrCatalogButton.gameObject.SetActive(true);
                
                photoModeButton.interactable = true;
                productsPanel.SetActive(false);
            }
        }
        else if (CameraViewController.instance.currentType == CameraMovementType.ThreeD)
        {
            if (PhotoModeToggler.instance.isInPhotoMode)
            {
                loadDataButton.interactable = false;
                saveDataButton.interactable = false;
                PhotoModeToggler.instance.screenshotPanel.SetActive(true);
                editModeButton.interactable = false;
                environmentCatalogButton.gameObject.SetActive(false);
                productCatalogButton.gameObject.SetActive(false);
                referenceCatalogButton.gameObject.SetActive(false);
                hdrCatalogButton.gameObject.SetActive(false);
            }
            else
            {
                loadDataButton.interactable = true;
                saveDataButton.interactable = true;
                
                PhotoModeToggler.instance.screenshotPanel.SetActive(false);
                editModeButton.interactable = false;

                environmentCatalogButton.gameObject.SetActive(true);
                productCatalogButton.gameObject.SetActive(true);
                referenceCatalogButton.gameObject.SetActive(true);
                hdrCatalogButton.gameObject.SetActive(true);
            }

            // This shared block runs after either 3D branch, so in 3D the catalog panels close,
            // editing controls are disabled, and load and save end non-interactable regardless of
            // the branch above.
            DisableCatalogs();
            moveAndRotateButton.interactable = false;
            moveAndRotationbuttonOutline.SetActive(false);
            deleteButton.interactable = false;
            createPrimitiveShapeButton.interactable = false;
            importModelButton.interactable = false;
            SetCatalogButtonsInteractable(false);
            shapePanel.SetActive(false);
            productsPanel.SetActive(false);
            closeAndAddKnotPanel.SetActive(false);
            
            // The loadLocallyButton key is the one Start used to fill loadDataButton.
            UserProfileUIManager.instance.UIButtonsDictionary["loadLocallyButton"].buttonIButton.interactable = false;
            saveDataButton.interactable = false;
        }
        // Runs for every camera type, after all branches, so the image button always matches the
        // final move and rotate state.
        moveAndRorateButtonImage.interactable = moveAndRotateButton.interactable;
    }

    /// <summary>
    /// Outside edit mode the delete button is left unchanged; in edit mode it is interactable only
    /// when at least one object is selected.
    /// </summary>
    public void CheckDeleteButtonActiveness()
    {
        if (LandaDex.EditModeToggler.Instance.isInEditMode)
        {
            if (ObjectSelectionCommander.instance.selectedObjects.Count > 0)
            {
                deleteButton.interactable = true; 
            }
            else
            {
                deleteButton.interactable = false; 
            }
        
        }
    }

    /// <summary>
    /// In orthographic view undo is enabled only when the command manager has something to undo,
    /// e.g. UndoCount 0 disables it; in 3D it is always disabled, and other camera types leave it
    /// unchanged.
    /// </summary>
    public void SetUndoButtonActiveness()
    {
        if (CameraViewController.instance.currentType == CameraMovementType.Orthographic)
        {
            if (NewCommandManager.instance.UndoCount > 0)
            {
                undoButton.interactable = true;
            }
            else
            {
                undoButton.interactable = false;
            }
        }
        else if (CameraViewController.instance.currentType == CameraMovementType.ThreeD)
        {
            undoButton.interactable = false;
        }
    }

    /// <summary>
    /// Flips the label between 3D and 2D; any text other than 3D, including an empty label, becomes
    /// 3D. Without a label assigned it does nothing.
    /// </summary>
    public void ThreeDButtonPressed()
    {
        if (threeDButtonText == null)
        {
            return;
        }
        if (threeDButtonText.text == "3D")
        {
            threeDButtonText.text = "2D";
        }
        else
        {
            threeDButtonText.text = "3D";
        }
    }

    public void OnEnable()
    {
    }

    #region Alert Text Functions
    
    /// <summary>
    /// Shows the message for delayTime seconds and blocks model import for that time. Each call
    /// starts a separate coroutine, so with overlapping calls the first to finish hides the text
    /// and re-enables import while the later one is still waiting.
    /// </summary>
    public void ShowAlertTextAndDisable(string newTextValue, float delayTime)
    {
        StartCoroutine(ShowAlertTextAndDisableCoroutine(newTextValue, delayTime));
    }

    IEnumerator ShowAlertTextAndDisableCoroutine(string newTextValue, float delayTime)
    {
        importModelButton.interactable = false;
        alertText.gameObject.SetActive(true);
        alertText.text = newTextValue;
        yield return new WaitForSeconds(delayTime);
        alertText.gameObject.SetActive(false);
        importModelButton.interactable = true;
    }

    public void ShowPercentageOfLoadingObject(AsyncOperationHandle loadingOperation, float checkRate)
    {
        StartCoroutine(ShowPercentageOfLoadingObjectCoroutine(loadingOperation, checkRate));
    }

    /// <summary>
    /// Setting value this way raises the dropdown's onValueChanged listeners, just like a user
    /// choice.
    /// </summary>
    public void ChangeTextureDropdownValue(int wantedValue)
    {
        textureDropdown.value = wantedValue;
    }
    
    /// <summary>
    /// Polls the load every checkRate seconds, showing the download percentage in the current
    /// language; GetDownloadStatus().Percent is a fraction, so 0.4567 is shown as 45.67% with two
    /// decimals. Once IsDone, it shows the loaded message for half a second, closes the catalogs
    /// and hides the alert.
    /// </summary>
    IEnumerator ShowPercentageOfLoadingObjectCoroutine(AsyncOperationHandle loadingOperation, float checkRate)
    {
        while (!loadingOperation.IsDone)
        {
            string successfullyDownloadedString = LocalizationManager.instance.GetStringWithCurrentLanguage(" Successfully Downloaded! ", "Başarıyla Yüklendi! ");
            alertText.text = successfullyDownloadedString + (loadingOperation.GetDownloadStatus().Percent * 100).ToString("F2") + "%";
            alertText.gameObject.SetActive(true);
            
            yield return new WaitForSeconds(checkRate);
        }
        
        alertText.text = LocalizationManager.instance.GetStringWithCurrentLanguage(" Model Loaded! ", "Model Yüklendi!");
        yield return new WaitForSeconds(.5f);
        DisableCatalogs();
        alertText.gameObject.SetActive(false);
    }

    #endregion

    #region Package Loader Downloading Panel Functions
    
    /// <summary>
    /// Shows the notification without a timer, so it stays until something else hides it.
    /// </summary>
    public void OnlyShowNotificationPanelAndChangeItsText(string newTextValue)
    {
        notificationPanel.gameObject.SetActive(true);
        notificationText.text = newTextValue;
    }
    
    /// <summary>
    /// Sets the cancel download button's visibility before the timed notification, so callers that
    /// omit the flag hide the button.
    /// </summary>
    public void ShowNotificationPanelAndPanelTextThenDisable(string panelTextValue, float closeDelay, bool cancelButtonActiveness = false)
    {
        UserProfileUIManager.instance.UIButtonsDictionary["cancelDownloadButton"].buttonIButton.gameObject.SetActive(cancelButtonActiveness);
        StartCoroutine(ShowPanelAndTextWithDelay(notificationPanel, notificationText, panelTextValue, closeDelay));
    }

    public void ShowPanelAndPanelTextThenDisable(GameObject panel, TextMeshProUGUI panelText,string panelTextValue, float closeDelay)
    {
        StartCoroutine(ShowPanelAndTextWithDelay(panel, panelText, panelTextValue, closeDelay));
    }
    
    /// <summary>
    /// Sets the text before activating the panel, then hides it after closeDelay seconds; a delay
    /// of zero or less leaves the panel open, e.g. 2 hides it after two seconds while 0 keeps it
    /// visible until other code closes it.
    /// </summary>
    IEnumerator ShowPanelAndTextWithDelay(GameObject panel, TextMeshProUGUI panelText,string panelTextValue, float closeDelay)
    {
        panelText.text = panelTextValue;
        panel.SetActive(true);
        yield return new WaitForSeconds(closeDelay);
        
        if (closeDelay > 0)
        {
            panel.SetActive(false);
        }
    }
    

    #endregion
}
