/*
 * Keeps at most one selected catalogue item and one selected reference layout; choosing a new one
 * first deselects the previous one. Every change asks NewUIController to refresh which add product
 * and environment buttons are shown. ActivateSelectedReference shows the chosen layout, hides
 * those activated before it, resets the cameras, applies the layout's zoom and reconfigures the
 * grid.
 */
using System.Collections.Generic;

public class CatalogManager : SingletonMonoBehaviour<CatalogManager>
{
    public CatalogItem selectedItem;
    public Reference selectedReference;
    /// <summary>
    /// Collects layouts as they are activated so later activations can hide them.
    /// </summary>
    public List<Reference> references = new();

    public void SelectReference(Reference newReference)
    {
        if(selectedReference != null)
        {
            // The previous reference is deselected before it is replaced, so only one stays
            // marked.
            selectedReference.DeselectReference();
        }
        selectedReference = newReference;
        SingletonMonoBehaviour<NewUIController>.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }
    public void ActivateSelectedReference()
    {
        if(references.Count > 0)
        {
            foreach (var reference in references)
            {
                if(reference != selectedReference)
                {
                    reference.referenceObject.SetActive(false);       
                }
            }
        }
        // Requires a selected reference; if selectedReference is null, this access throws.
        if(selectedReference.referenceObject != null)
        {
            selectedReference.referenceObject.SetActive(true);
            Singleton<CameraViewController>.instance.ResetCamerasPositions();
            // Applies the layout's stored zoomValue to the orthographic camera lens after the
            // camera positions are reset.
            Singleton<CameraViewController>.instance.orthographicCam.m_Lens.OrthographicSize = selectedReference.zoomValue;
            // The layout is appended on every activation, so the same reference can appear in the
            // list more than once.
            references.Add(selectedReference);
        }
        SingletonMonoBehaviour<NewUIController>.instance.DisableCatalogs();
        // The grid is configured after the new zoom has been set.
        Singleton<CameraViewController>.instance.ConfigureGridWithZoom();
    }
    public void DeselectSelectedReference()
    {
        selectedReference = null;
        SingletonMonoBehaviour<NewUIController>.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }

    /// <summary>
    /// Uses the same single-selection pattern as references: the old item is deselected before the
    /// new one is stored.
    /// </summary>
    public void SelectItem(CatalogItem newSelectedItem)
    {
        if (selectedItem != null)
        {
            selectedItem.DeselectItem();
        }
        selectedItem = newSelectedItem;
        SingletonMonoBehaviour<NewUIController>.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }
    public void DeselectSelectedItem()
    {
        selectedItem = null;
        SingletonMonoBehaviour<NewUIController>.instance.UpdateAddProductAndEnvironmentButtonsActiveness();
    }
}
