// An entry of the reference list (a map or photo ground plane made by ReferenceController): its preview image,
// the plane it shows, the camera zoom for it and, for a map, the map state the save format keeps. A press
// toggles its selection in ModelCatalogManager, as a catalogue tile does.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Reference : MonoBehaviour, IPointerDownHandler
{
    public RawImage referenceImage;
    public Outline selectOutline;
    public GameObject referenceObject;
    public float zoomValue;
    public float mapScaleValue;
    public ReferenceController.MapImagePosition mapImagePosition = new ReferenceController.MapImagePosition();
    public ReferenceController.AddressInfo addressInfo = new ReferenceController.AddressInfo();
    public bool isSelected;

    public void SetReferenceImage(Texture texture)
    {
        referenceImage.texture = texture;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isSelected)
        {
            DeselectReference();
            return;
        }

        ModelCatalogManager catalog = SingletonMonoBehaviour<ModelCatalogManager>.instance;
        if (catalog.selectedReference != null && catalog.selectedReference != this)
        {
            catalog.selectedReference.DeselectReference();
        }
        isSelected = true;
        SetOutline(true);
        catalog.SelectReference(this);
    }

    // As a catalogue tile's deselection does, the catalogue's selection is cleared too.
    public void DeselectReference()
    {
        isSelected = false;
        SetOutline(false);
        SingletonMonoBehaviour<ModelCatalogManager>.instance.DeselectSelectedReference();
    }

    private void SetOutline(bool visible)
    {
        if (selectOutline != null)
        {
            selectOutline.enabled = visible;
        }
    }
}
