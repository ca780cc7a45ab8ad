/*
 * Toggles two texts between a normal and a selected colour each time the object is clicked through
 * the EventSystem. If either text is unassigned, Awake fills both from the first two TMP_Text
 * children in hierarchy order. With fewer than two children, the texts stay unassigned.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonTextColorOnSelect : MonoBehaviour, IPointerClickHandler
{
    public TMP_Text buttonProjectNameText;
    public TMP_Text buttonDateText;

    public Color normalColor;
    public Color selectedColor;

    public bool isSelected = false;

    private void Awake()
    {
        if (buttonProjectNameText == null || buttonDateText == null)
        {
            TMP_Text[] texts = GetComponentsInChildren<TMP_Text>();
            if (texts.Length >= 2)
            {
                buttonProjectNameText = texts[0];
                buttonDateText = texts[1];
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The state flips on every click, and nothing here deselects other buttons.
        if (isSelected)
        {
            isSelected = false;
            buttonProjectNameText.color = normalColor;
            buttonDateText.color = normalColor;
        }
        else 
        {
            isSelected = true;
            buttonProjectNameText.color = selectedColor;
            buttonDateText.color = selectedColor;
        }
    }
}
