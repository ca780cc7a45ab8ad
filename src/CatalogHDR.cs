/*
 * Catalogue tile for an environment lighting cubemap. A pointer press toggles its selection,
 * showing or hiding an outline and telling ModelCatalogManager which HDR is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CatalogHDR : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] public Outline selectOutline;
    [SerializeField] public Cubemap hdrMaterial;
    [SerializeField] public RawImage referenceImage;
    public bool isSelected;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnSelected();
    }
    /// <summary>
    /// Clears the local flag and outline before notifying the manager, so the manager sees the tile
    /// already deselected.
    /// </summary>
    internal void DeselectHDR()
    {
        isSelected = false;
        selectOutline.enabled = false;
        SingletonMonoBehaviour<ModelCatalogManager>.instance.DeselectSelectedHDR();
    }
    private void OnSelected()
    {
        if (isSelected)
        {
            DeselectHDR();
            return;
        }
        else
        {
            isSelected = true;
            selectOutline.enabled = true;
            SingletonMonoBehaviour<ModelCatalogManager>.instance.SelectHDR(this);
        }
    }
}
