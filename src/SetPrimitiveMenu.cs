/*
 * Configures a creation menu for one primitive shape and gates its create buttons on the typed
 * area. SetMenuName hides every icon and panel, then shows the panel and icon for the shape name
 * and sets the title and label texts. Polygon uses the second panel, and the other shapes use the
 * first. ActivateCreateButtons enables the first two create buttons only for a positive number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetPrimitiveMenu : MonoBehaviour
{
    public GameObject[] primitiveIcons;
    public TextMeshProUGUI[] textFields;
    public GameObject[] panelTypes;
    public Button[] createButtons;
    public void ActivateCreateButtons(TMP_InputField userAreaInput)
    {        
        // Empty text, text that float.TryParse rejects, zero and negative values all disable both
        // buttons. For example, "2.5" enables them, while "-1" or "abc" does not. Parsing uses the
        // current culture.
        if(userAreaInput.text == "" || !float.TryParse(userAreaInput.text, out float area) || area <= 0)
        {
            createButtons[0].interactable = false;
            createButtons[1].interactable = false;

        }
        else
        {
            createButtons[0].interactable = true;
            createButtons[1].interactable = true;
        }
    }

    void Start()
    {
        DeactivateAllPrimitiveIcons();
    }
    public void SetMenuName(string input)
    { 
        // Clearing first leaves only the matched icon and panel visible. An unknown name leaves
        // everything hidden and the texts unchanged.
        DeactivateAllPrimitiveIcons();
        switch(input)
        {
            case "Triangle":
                panelTypes[0].SetActive(true);
                primitiveIcons[0].SetActive(true);
                textFields[0].text = "Triangle";
                textFields[1].text = "Triangle area:";
            
                break;

            case "Square":
                panelTypes[0].SetActive(true);
                primitiveIcons[1].SetActive(true);
                textFields[0].text = "Square";
                textFields[1].text = "Square area:";
                
                break;

            case "Polygon":
                panelTypes[1].SetActive(true);
                primitiveIcons[2].SetActive(true);
                textFields[0].text = "N-Gon";
                textFields[1].text = "N-Gon area:";
                break;
            case "Circle":
                panelTypes[0].SetActive(true);
                primitiveIcons[3].SetActive(true);
                textFields[0].text = "Circle";
                textFields[1].text = "Circle area:";         
                break;

            default:  
                break;
        }
    }


    /// <summary>
    /// Leaves textFields and createButtons untouched.
    /// </summary>
    public void DeactivateAllPrimitiveIcons()
    {
        foreach (GameObject icon in primitiveIcons)
        {
            icon.SetActive(false);
        }
        foreach (GameObject panel in panelTypes)
        {
            panel.SetActive(false);
        }
    }
}
