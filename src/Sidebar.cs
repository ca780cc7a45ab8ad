using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class Sidebar : MonoBehaviour
{
    public GameObject ModelCardPrefab;
    public Transform ContentPanel;
    public ScrollRect scrollRect;

    List<ModelCard> _modelCards = new();

    public void FillSideBar(List<ModelData> datas)
    {
        foreach (var data in datas)
        {
            var model = Instantiate(ModelCardPrefab);
            var modelCardView = model.GetComponent<ModelCard>();
            modelCardView.SetupCard(data);
            _modelCards.Add(modelCardView);
            model.transform.SetParent(ContentPanel, false);
        }
    }



    public void OnScrollValueChanged(Vector2 value)
    {
        foreach (var model in _modelCards)
        {
            if (IsModelCardVisible(model))
            {
                model.FillImageFromLink();
            }
        }
    }
    bool IsModelCardVisible(ModelCard modelCard)
    {
        RectTransform contentPanel = scrollRect.viewport;  // Your content panel RectTransform
        RectTransform modelCardTransform = modelCard.GetComponent<RectTransform>();  // RectTransform of ModelCard

        // Get the world corners of the content panel (viewport)
        Vector3[] contentPanelCorners = new Vector3[4];
        contentPanel.GetWorldCorners(contentPanelCorners);

        // Create a rect in world space for the content panel
        Rect contentPanelRect = new Rect(contentPanelCorners[0], contentPanelCorners[2] - contentPanelCorners[0]);

        // Check if ModelCard's position (world position) is inside the content panel's rect
        return contentPanelRect.Contains(modelCardTransform.position);
    }
}
