/*
 * Makes a submit in the attached input field act like a click on the assigned button. It invokes
 * that button's onClick listeners and ignores the submitted text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_InputField))]
public class InputFieldButtonRelation : MonoBehaviour
{
    private TMP_InputField inputField;
    [SerializeField] private Button buttonClickedOnSubmit;

    private void Awake()
    {
        inputField = GetComponent<TMP_InputField>();

        if (inputField != null)
        {
            inputField.onSubmit.AddListener(delegate(string x) { buttonClickedOnSubmit.onClick.Invoke(); });
        }
    }
}
