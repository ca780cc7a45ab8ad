/*
 * Catalogue tile holding an Addressables prefab reference and info texts. A pointer press toggles
 * its selection, and the tile reports to CatalogManager, which keeps a single selected item.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class CatalogItem : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] public Outline selectOutline;
    [SerializeField] public AssetReferenceGameObject prefab;
    [SerializeField] public string infoHeaderText;
    [SerializeField] [TextArea(5,10)] public string infoDescriptionText;
    public bool isSelected;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnSelected();
    }
    /// <summary>
    /// Clears the outline and flag before clearing the manager's selection.
    /// </summary>
    internal void DeselectItem()
    {
        isSelected = false;
        selectOutline.enabled = false;
        SingletonMonoBehaviour<CatalogManager>.instance.DeselectSelectedItem();
    }
    private void OnSelected()
    {
        if (isSelected)
        {
            DeselectItem();
            return;
        }
        else
        {
            isSelected = true;
            selectOutline.enabled = true;
            SingletonMonoBehaviour<CatalogManager>.instance.SelectItem(this);
            // Selecting a tile also hides NewUIController's info panel.
            SingletonMonoBehaviour<NewUIController>.instance.infoPanel.SetActive(false);
        }
    }
}
