/*
 * Holds the catalog's selection state: the selected model, reference environment and HDR. It
 * resolves model prefabs from downloadedModels, which Start seeds with the scene environments by
 * name. Each selection change deselects the previous item and asks NewUIController to refresh the
 * add buttons. Activating a reference drives ReferenceController, the cameras and the grid, and
 * destroying the manager restores the default HDR.
 */
using System.Collections.Generic;
using UnityEngine;


public class ModelCatalogManager : SingletonMonoBehaviour<ModelCatalogManager>
{
    /// <summary>
    /// Null means no model is chosen; SelectItem and DeselectSelectedItem keep the add buttons in
    /// step with this field.
    /// </summary>
    public CatalogModel selectedModel;
    public List<Reference> references = new List<Reference>();
    public List<GameObject> enviroments = new List<GameObject>();
    public Reference selectedReference;
    /// <summary>
    /// Maps model names to prefabs; GetSelectedModelPrefab checks here before falling back to the
    /// model's own FBX.
    /// </summary>
    public Dictionary<string, GameObject> downloadedModels = new Dictionary<string, GameObject>();
    public CatalogHDR selectedHDR;
    /// <summary>
    /// Handed back to NewUIController in OnDestroy.
    /// </summary>
    public Cubemap defaultHDR;

    private void Start()
    {
        if (enviroments.Count > 0)
        {
            foreach (GameObject environment in enviroments)
            {
                // Dictionary.Add throws on a repeated key, so two environments sharing a name stop
                // this loop at the second one.
                downloadedModels.Add(environment.name, environment);
            }
        }
    }

    public void ReplaceModelWithSelected()
    {
    }

    /// <summary>
    /// Looks up the key selectedModel.modelName, which can differ from the GameObject name used
    /// elsewhere. If no key matches it falls back to modelFBX, and returns null when both are
    /// missing.
    /// </summary>
    public GameObject GetSelectedModelPrefab()
    {
        if (downloadedModels.TryGetValue(selectedModel.modelName, out GameObject value))
        {
            return value;
        }

        if (selectedModel.modelFBX != null)
        {
            return selectedModel.modelFBX;
        }

        return null;
    }

    public GameObject GetModelPrefab(string modelName)
    {
        if (downloadedModels.TryGetValue(modelName, out GameObject value))
        {
            return value;
        }

        return null;
    }

    public void SelectReference(Reference newReference)
    {
        // The HDR is deselected only when a reference was already chosen; selecting the first
        // reference leaves the HDR as it is.
        if (selectedReference != null && selectedHDR != null)
        {
            selectedHDR.DeselectHDR();
        }
        selectedReference = newReference;
        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    public void SelectHDR(CatalogHDR newHDR)
    {
        if (selectedHDR != null)
        {
            selectedHDR.DeselectHDR();
        }

        // The add-HDR button is shown when a different HDR is picked and hidden when the current
        // one is picked again. Either way the new value is stored: picking A and then A again
        // leaves A selected with the button hidden.
        if (selectedHDR != newHDR)
        {
            NewUIController.instance.addHDRbutton.gameObject.SetActive(true);
        }
        else
        {
            NewUIController.instance.addHDRbutton.gameObject.SetActive(false);
        }

        selectedHDR = newHDR;
    }

    public void ActivateSelectedReference()
    {
        // ReferenceController receives the selected reference before any scene objects are
        // switched.
        ReferenceController.instance.SetValues(selectedReference);

        if (references.Count > 0)
        {
            foreach (Reference _reference in references)
            {
                if (_reference != selectedReference)
                {
                    _reference.referenceObject.SetActive(false);
                }
            }
        }

        // Camera changes and grid setup run only when the reference has a scene object; the
        // catalogs close in both cases.
        if (selectedReference.referenceObject != null)
        {
            selectedReference.referenceObject.SetActive(true);
            
            CameraViewController.instance.ResetCamerasPositions();
            // The reference's zoomValue becomes the orthographic lens size. The grid is configured
            // after this line so it matches the new zoom.
            CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize = selectedReference.zoomValue;
            // Every activation appends the selected reference to the list.
            references.Add(selectedReference);
            CameraViewController.instance.ConfigureGridWithZoom();
        }
            
        NewUIController.instance.DisableCatalogs();
    }

    public void DeselectSelectedReference()
    {
        selectedReference = null;
        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    public void DeselectSelectedHDR()
    {
        selectedHDR = null;
        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    public void SelectItem(CatalogModel newSelectedModel)
    {
        if (selectedModel != null)
        {
            selectedModel.DeselectItem();
        }

        selectedModel = newSelectedModel;
        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    public void DeselectSelectedItem()
    {
        if (selectedModel == null)
        {
            return;
        }

        // Only the outline is turned off here; SelectItem instead calls DeselectItem on the
        // previous model.
        selectedModel.selectOutline.enabled = false;
        selectedModel = null;
        NewUIController.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    private void OnDestroy()
    {
        // Restores the default cubemap when this manager is destroyed.
        NewUIController.instance.ChangeCurrentHDR(defaultHDR);
    }

    public void SelectAndActivateGivenReference(Reference reference)
    {
        SelectReference(reference);
        ActivateSelectedReference();
    }

}
