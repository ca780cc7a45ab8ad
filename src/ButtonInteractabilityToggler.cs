/*
 * Keeps a button clickable only while the input field on the same GameObject holds text, by
 * subscribing to every value change in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonInteractabilityToggler : MonoBehaviour
{
    public Button buttonToToggle;
    private TMP_InputField inputField;

    private void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
        inputField.onValueChanged.AddListener(ToggleInteractability);
    }

    public void ToggleInteractability(string inputText)
    {
        buttonToToggle.interactable = !string.IsNullOrEmpty(inputText);
    }
}
