/*
 * Places catalog models into the 3D scene and keeps the placed-product list in step with them.
 * Each ImportSelectedPrefab overload finds a prefab in one of three places: the prefab carried by
 * a DownloadProductInfo, a name lookup in ModelCatalogManager, or the current catalog selection.
 * When it finds one, it hands the prefab to a LoadModel variant and closes the catalogs. Every
 * load variant runs the same sequence. It locks the catalog buttons, instantiates the prefab,
 * finds its "Layer:0" child, registers that child with ProductManager, and attaches components
 * through ObjectImportCommander. It then creates a product-list row, selects the model in edit
 * mode, activates it and records it as loaded. The catalog buttons unlock only in the callback
 * passed to AddComponentsToLayerNew.
 */
using System.Collections.Generic;
using UIOverhaul;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using LandaDex;
using static LandaDex.EditModeToggler;
using static LandaDex.ObjectImportCommander;

public class CatalogModelImport : SingletonMonoBehaviour<CatalogModelImport>
{
    /// <summary>
    /// Must carry a ProductListButton component; one copy is instantiated under productListParent
    /// for each placed model.
    /// </summary>
    public GameObject productListPrefab;
    public Transform productListParent;
    /// <summary>
    /// Holds every row created by CreateProductListItem; ClearAllProductListButtons walks this
    /// list.
    /// </summary>
    public List<ProductListButton> productListButtons = new List<ProductListButton>();

    public UserInput userInput;
    AsyncOperationHandle<GameObject> loadingHandle;
    System.Action<GameObject> onLoaded;
    GameObject lastLoadedModel;

    /// <summary>
    /// Read through GetShowDetailsToggleValue.
    /// </summary>
    [SerializeField] public Toggle showDetailsToggle;

    // Method to handle the import of the selected prefab


    public void ImportSelectedPrefab(Vector3 position, Quaternion rotation, DownloadProductInfo productInfo)
    {
        // Uses the prefab stored on the product info; when it is null nothing is placed and the
        // catalogs stay open.
        GameObject _model = productInfo.modelFbx;
        if (_model != null)
        {
            LoadModel(_model, position, rotation);
            NewUIController.instance.DisableCatalogs();
        }
    }

    public void ImportSelectedPrefab(Vector3 position, Quaternion rotation, string productName)
    {
        // The name must be a key in ModelCatalogManager.downloadedModels, otherwise GetModelPrefab
        // returns null and nothing is placed.
        GameObject _model = ModelCatalogManager.instance.GetModelPrefab(productName);
        if (_model != null)
        {
            LoadModel(_model, position, rotation);
            NewUIController.instance.DisableCatalogs();
        }
    }

    public void ImportSelectedPrefab()
    {
        // The selection path has no position, so the private LoadModel spawns the model at the
        // centre of the main camera's view.
        GameObject _model = ModelCatalogManager.instance.GetSelectedModelPrefab();
        string name = ModelCatalogManager.instance.selectedModel.name;
        if (_model != null)
        {
            LoadModel(_model);
            NewUIController.instance.DisableCatalogs();
        }
        else
        {
            Debug.Log(name + " is null");
        }
    }

    /// <summary>
    /// Follows the same steps as the parameterless overload and spawns at the view centre.
    /// </summary>
    public void ImportSelectedPrefab(ref GameObject changedGameObject)
    {
        GameObject _model = ModelCatalogManager.instance.GetSelectedModelPrefab();
        string name = ModelCatalogManager.instance.selectedModel.name;

        if (_model != null)
        {
            LoadModel(_model);
            changedGameObject = lastLoadedModel;
            NewUIController.instance.DisableCatalogs();
        }
        else
        {
            Debug.Log(name + " is null");
        }
    }

    /// <summary>
    /// Places a prefab at a given pose and updates ConfiguratorManager counts; it records no undo
    /// command.
    /// </summary>
    public void LoadModel(GameObject modelFbx, Vector3 position, Quaternion rotation)
    {
        // The buttons stay non-interactable until the completion callback given to
        // AddComponentsToLayerNew runs.
        NewUIController.instance.SetCatalogButtonsInteractable(false);
        // Instantiate the model at the desired position and rotation
        GameObject _model = Instantiate(modelFbx, position, rotation);
        // Unity adds "(Clone)" to instantiated names, so the prefab name is restored; that name is
        // the key handed to AddModelSafezone.
        _model.name = modelFbx.name;

        // Find the "Layer:0" object in the model's hierarchy
        GameObject addSelectableToMe = FindObjectInHierarchy(_model.transform);

        ProductManager.instance.AddModelSafezone(_model.name, addSelectableToMe);

        if (_model.TryGetComponent(out ParkEquipment parkEquipment))
        {
            // An equipment key not yet in the dictionary is first added and then incremented; a
            // known key is only incremented.
            if (!ConfiguratorManager.instance.EquipmentAndAmountDic.ContainsKey(parkEquipment))
            {
                ConfiguratorManager.instance.AddNewEquipment(parkEquipment);
                ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
            }
            else
            {
                ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
            }
        }


        ObjectImportCommander.Instance.AddComponentsToLayerNew(addSelectableToMe, _model, () =>
        {
            NewUIController.instance.SetCatalogButtonsInteractable(true);

        }, true);
        // This is fetched after AddComponentsToLayerNew, so the lookup sees anything that call
        // attached to the child.
        SelectableObject modelSelectable = addSelectableToMe.GetComponent<SelectableObject>();

        ProductListButton productListButton = CreateProductListItem(modelSelectable, parkEquipment);

        // In edit mode the new model is selected both on its SelectableObject and in
        // ObjectSelectionCommander.
        if (EditModeToggler.Instance.isInEditMode)
        {
            modelSelectable.Select();
            ObjectSelectionCommander.instance.AddSelectedObject(addSelectableToMe);
        }

        // Enable the instantiated model
        _model.gameObject.SetActive(true);

        // Registered only after activation, so ProductManager receives an active object.
        ProductManager.instance.AddLoadedModel(_model);
    }

    /// <summary>
    /// Runs the same steps as the positioned LoadModel and also returns the new instance to the
    /// caller.
    /// </summary>
    public GameObject LoadAndReturnModel(GameObject modelFbx, Vector3 position, Quaternion rotation)
    {
        NewUIController.instance.SetCatalogButtonsInteractable(false);
        // Instantiate the model at the desired position and rotation
        GameObject _model = Instantiate(modelFbx, position, rotation);
        _model.name = modelFbx.name;

        // Find the "Layer:0" object in the model's hierarchy
        GameObject addSelectableToMe = FindObjectInHierarchy(_model.transform);

        ProductManager.instance.AddModelSafezone(_model.name, addSelectableToMe);

        if (_model.TryGetComponent(out ParkEquipment parkEquipment))
        {
            if (!ConfiguratorManager.instance.EquipmentAndAmountDic.ContainsKey(parkEquipment))
            {
                ConfiguratorManager.instance.AddNewEquipment(parkEquipment);
                ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
            }
            else
            {
                ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
            }
        }


        ObjectImportCommander.Instance.AddComponentsToLayerNew(addSelectableToMe, _model, () =>
        {
            NewUIController.instance.SetCatalogButtonsInteractable(true);

        }, true);
        SelectableObject modelSelectable = addSelectableToMe.GetComponent<SelectableObject>();

        ProductListButton productListButton = CreateProductListItem(modelSelectable, parkEquipment);

        if (EditModeToggler.Instance.isInEditMode)
        {
            modelSelectable.Select();
            ObjectSelectionCommander.instance.AddSelectedObject(addSelectableToMe);
        }

        // Enable the instantiated model
        _model.gameObject.SetActive(true);

        ProductManager.instance.AddLoadedModel(_model);

        return _model;
    }

    /// <summary>
    /// Spawns at the view centre and records an undo command; configurator counts are not changed
    /// on this path.
    /// </summary>
    private void LoadModel(GameObject modelFbx)
    {
        NewUIController.instance.SetCatalogButtonsInteractable(false);
        // Instantiate the model at the desired position and rotation
        Camera cam = Camera.main;
        // Viewport (0.5, 0.5) at near-clip depth is the point straight ahead of the camera on its
        // near plane. The height is then forced, so a camera at (4, 10, 2) looking down spawns the
        // model at roughly (4, 0.2, 2).
        Vector3 spawnPosition = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cam.nearClipPlane));
        spawnPosition.y = 0.2f;

        GameObject _model = Instantiate(modelFbx, spawnPosition, Quaternion.identity);
        lastLoadedModel = _model;
        _model.name = modelFbx.name;

        // Find the "Layer:0" object in the model's hierarchy
        GameObject addSelectableToMe = FindObjectInHierarchy(_model.transform);

        ProductManager.instance.AddModelSafezone(_model.name, addSelectableToMe);

        // The component is fetched here only for the product-list row.
        _model.TryGetComponent(out ParkEquipment parkEquipment);

        ObjectImportCommander.Instance.AddComponentsToLayerNew(addSelectableToMe, _model, () =>
        {
            NewUIController.instance.SetCatalogButtonsInteractable(true);

        }, true);
        SelectableObject modelSelectable = addSelectableToMe.GetComponent<SelectableObject>();

        ProductListButton productListButton = CreateProductListItem(modelSelectable, parkEquipment);

        if (EditModeToggler.Instance.isInEditMode)
        {
            modelSelectable.Select();
            ObjectSelectionCommander.instance.AddSelectedObject(addSelectableToMe);
        }

        // Enable the instantiated model
        _model.gameObject.SetActive(true);

        // ProductManager registers the model before the undo command is recorded.
        ProductManager.instance.AddLoadedModel(_model);

        // Add an import command for undo/redo functionality
        NewCommandManager.instance.AddCommand(new ImportObjectCommand(_model, productListButton));

        // Logs after the undo command has been added.
        Debug.Log("LoadModel Finished!");
    }

    /// <summary>
    /// Does a depth-first, pre-order search: a node is checked before its children, so a root named
    /// "Layer:0" is returned itself. Returns null when no node in the hierarchy has the name.
    /// </summary>
    public GameObject FindObjectInHierarchy(Transform parent, string name = "Layer:0")
    {
        // Check if the current transform is the one we're looking for
        if (parent.name == name)
        {
            return parent.gameObject;
        }

        // If not, iterate through its children recursively
        foreach (Transform child in parent)
        {
            GameObject childResult = FindObjectInHierarchy(child, name);
            if (childResult != null)
            {
                return childResult;
            }
        }

        // Object with the given name not found in this hierarchy
        return null;
    }

    public ProductListButton CreateProductListItem(SelectableObject safezoneSelectable, ParkEquipment equipment)
    {
        // Each call adds exactly one row under productListParent.
        GameObject productButton = Instantiate(productListPrefab, productListParent);

        ProductListButton button = productButton.GetComponent<ProductListButton>();
        // The row label comes from equipment.modelData.code; the next line links the selectable
        // back to its row, so each side can reach the other.
        button.InitilizeProductListButton(safezoneSelectable, equipment != null ? equipment.modelData.code : safezoneSelectable.transform.root.name);
        safezoneSelectable.productListButton = button;
        productListButtons.Add(button);

        return button;
    }

    public void ClearAllProductListButtons()
    {
        // An empty list makes no calls.
        if (productListButtons.Count > 0)
        {
            foreach (var button in productListButtons)
            {
                // Triggers each row's delete confirmation in list order.
                button.ConfirmDeleteButtonPressed();
            }
            productListButtons.Clear();
        }
    }

    public bool GetShowDetailsToggleValue()
    {
        return showDetailsToggle.isOn;
    }
}
