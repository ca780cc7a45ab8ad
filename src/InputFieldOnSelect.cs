/*
 * Reports which input field has focus to a shared KeyboardNavigationInputs. Selecting the field
 * writes its inputValue into selectedInput, and deselecting it writes -1, meaning nothing is
 * selected. Tab navigation then steps from that value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using static KeyboardNavigationInputs;

public class InputFieldOnSelect : MonoBehaviour
{
    public TMP_InputField field;
    /// <summary>
    /// Read by InputSelected; set it to this field's intended position in the navigator.
    /// </summary>
    public int inputValue;
    private int defaultSelectedValue = -1;

    [FormerlySerializedAs("_inputFieldSwitch")]
    [SerializeField]
    private KeyboardNavigationInputs keyboardNavigationInputs;

    void Awake()
    {
        // Registered once in Awake, so it survives the component being disabled and re-enabled.
        field.onSelect.AddListener(InputSelected);
    }

    public void InputSelected(string value)
    {
        keyboardNavigationInputs.selectedInput = inputValue;
    }

    public void ResetSelection()
    {
        keyboardNavigationInputs.selectedInput = defaultSelectedValue;
    }

    private void OnEnable()
    {
        field.onDeselect.AddListener(OnFieldDeselect);
    }

    private void OnDisable()
    {
        field.onDeselect.RemoveListener(OnFieldDeselect);
    }

    private void OnFieldDeselect(string value)
    {
        ResetSelection();
    }
}
