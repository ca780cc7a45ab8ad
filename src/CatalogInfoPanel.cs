/*
 * Single info panel shared by catalogue models. It re-parents itself under the chosen model's
 * tile, sits just below it, and shows the model's name and description. Choosing the same model
 * again only toggles its visibility.
 */
using TMPro;
using UnityEngine;

public class CatalogInfoPanel : MonoBehaviour
{
    public CatalogModel currentItem;
    [SerializeField] public TextMeshProUGUI infoHeaderText;
    [SerializeField] public TextMeshProUGUI infoDescriptionText;

    public void UpdateInfoTexts(string header, string description)
    {
        infoHeaderText.text = header;
        infoDescriptionText.text = description;
    }
    public void SetInfoPanelActivenessAndValues(CatalogModel item)
    {
        // The same item toggles visibility without re-parenting or rewriting the texts.
        if(currentItem != null && item == currentItem)
        {
            this.gameObject.SetActive(!this.gameObject.activeSelf);
            return;
        }
        this.gameObject.SetActive(true);
        currentItem = item;
        this.transform.SetParent(item.gameObject.transform);
        this.transform.position = item.gameObject.GetComponent<RectTransform>().position;
        // The final placement is 63 units below the tile's origin in the tile's local space.
        this.transform.localPosition = new Vector3(0, -63, 0);
        UpdateInfoTexts(item.modelName, item.infoDescriptionText);
    }
}
