/*
 * Lets the user cycle input fields with Tab and Shift+Tab and press the main button with Return.
 * The next index comes from Pagination.PaginateItems, starting at the selectedInput value that
 * InputFieldOnSelect keeps current.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class KeyboardNavigationInputs : Pagination
{
    public TMP_InputField[] inputFields;
    public Button mainButton;

    [HideInInspector]
    public int selectedInput = -1;

    void Update()
    {
        // Shift+Tab is checked first so it takes precedence; the else branch handles plain Tab
        // only.
        if (Input.GetKeyDown(KeyCode.Tab) && Input.GetKey(KeyCode.LeftShift))
        {
            inputFields[PaginateItems(selectedInput, -1, inputFields.Length)].Select();
        }
        else if (Input.GetKeyDown(KeyCode.Tab))
        {
            inputFields[PaginateItems(selectedInput, 1, inputFields.Length)].Select();
        }

        // Return does nothing while the main button is non-interactable.
        if (Input.GetKeyDown(KeyCode.Return) && mainButton.interactable)
            mainButton.onClick.Invoke();
    }
}
