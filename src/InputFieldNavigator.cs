using UnityEngine;
using UnityEngine.UI;

public class InputFieldNavigator : MonoBehaviour
{
    public GameObject mainPanelToSetInactive;

    [SerializeField] private Selectable[] formElements; // Array of input fields and buttons
    private int currentIndex = -1;      // Start at -1 to represent unselected state
    
    void Start()
    {
        // Initialize navigation for each input field
        foreach (Selectable element in formElements)
        {
            Navigation nav = element.navigation;
            nav.mode = Navigation.Mode.None; // Disable automatic navigation
            element.navigation = nav;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
        if (!mainPanelToSetInactive.activeSelf)
        {
            return;
        }
        // Check for Tab key press
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                MoveToPreviousElement();
            }
            else
            {
                MoveToNextElement();
            }
        }
    }

    public void ChooseCurrentIndex(int index)
    {
        currentIndex = index;
    }
    private void MoveToNextElement()
    {
        if (formElements.Length > 0)
        {
            currentIndex = (currentIndex + 1) % formElements.Length;
            SelectElement(formElements[currentIndex]);
        }
    }

    private void MoveToPreviousElement()
    {
        if (formElements.Length > 0)
        {
            if (currentIndex == -1)
            {
                currentIndex = formElements.Length - 1;
            }
            else
            {
                currentIndex = (currentIndex - 1 + formElements.Length) % formElements.Length;
            }
            SelectElement(formElements[currentIndex]);
        }
    }

    private void SelectElement(Selectable element)
    {
        // Activate input field if it is one
        var inputField = element.GetComponent<InputField>();
        if (inputField != null)
        {
            inputField.ActivateInputField();
            return;
        }

        var inputFieldTMP = element.GetComponent<TMPro.TMP_InputField>();
        if (inputFieldTMP != null)
        {
            inputFieldTMP.ActivateInputField();
            return;
        }

        // Otherwise, just select the element (e.g., for a button)
        element.Select();
    }
}
