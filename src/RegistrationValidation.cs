/*
 * Gates registration on a list of validatable items. Register asks every item whether it is valid.
 * Only when all of them pass does it copy the name and surname texts into the registration
 * singleton and start the PlayFab sign-up. ResetAllInputs clears each item after a successful
 * registration.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegistrationValidation : SingletonMonoBehaviour<RegistrationValidation>
{
    public TMP_InputField nameInputField;
    public TMP_InputField surnameInputField;
    public bool canRegister;

    public Color defaultOutlineColor = new Color(0.047f, 0.68f, 0.78f);

    public List<IValidatables> Validatables = new List<IValidatables>();
    private int itemToValidateCount;

    void Start()
    {
        itemToValidateCount = Validatables.Count;
    }

    public void Register()
    {
        int canVal = 0;
        // The loop has no early exit, so every item's IsValid runs even after one fails.
        foreach (IValidatables v in Validatables)
        {
            if (v.IsValid())
            {
                canVal += 1;
            }
        }

        // An empty list gives 0 == 0, so registration proceeds.
        if (canVal == Validatables.Count)
        {
            canRegister = true;
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.name = nameInputField.text;
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.surname = surnameInputField.text;
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.RegisterUser();
            Debug.Log("User validations complete");
        }
    }

    public void ResetAllInputs()
    {
        foreach (IValidatables validatable in Validatables)
        {
            Debug.Log(validatable);
            validatable.ResetValidatable();
        }
    }

    /// <summary>
    /// The hint's visibility is set first, and then its text is assigned. The text may be null.
    /// </summary>
    public void SetMiniHintText(TMP_Text currentTextField, [CanBeNull] string text, bool isActive)
    {
        currentTextField.gameObject.SetActive(isActive);
        currentTextField.text = text;
    }
}
