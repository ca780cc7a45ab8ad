/*
 * Compares a confirm-password field with the password field and reports an empty or mismatching
 * entry through a red outline and an English mini hint. CheckOnValueChange and CheckWithPassword
 * each test one condition and clear the hint otherwise. CheckOnEndEdit, also run by IsValid,
 * decides isValid from both. The component registers with RegistrationValidation in Start and has
 * no language-change handler, so its hints stay in English.
 */
using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Validates the confirm password input field.
/// It checks if the confirm password is empty or if it matches the password.
/// </summary>
public class PasswordConfirmInputField : MonoBehaviour, IValidatables
{

    private Color defaultOutlineColor;
    public TMPro.TMP_InputField passwordInputField;
    public TMPro.TMP_InputField passwordConfirmField;
    private Outline passwordConfirmFieldOutline;
    
    public TMPro.TMP_Text miniHintCompareText;

    public bool isValid { get; set; }
    
    void Awake() {
        passwordConfirmFieldOutline = passwordConfirmField.GetComponent<Outline>();
    }

    void Start() 
    {
        defaultOutlineColor = SingletonMonoBehaviour<RegistrationValidation>.instance.defaultOutlineColor;

        SingletonMonoBehaviour<RegistrationValidation>.instance.Validatables.Add(this);
    }

    public void CheckOnValueChange()
    {

        // An empty confirmation is flagged only once a password has been entered; with both fields
        // blank the hint is cleared.
        if ((string.IsNullOrWhiteSpace(passwordConfirmField.text)) &&
            !string.IsNullOrWhiteSpace(passwordInputField.text))
        {
            isValid = false;
          UpdateMiniHint("Please confirm your password.");
        }
        else
        {
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintCompareText, null, false);
            passwordConfirmFieldOutline.effectColor = defaultOutlineColor;
        }
    }
    
    public void CheckWithPassword()
    {

        // The comparison is exact and case-sensitive, so "Secret1" against "secret1" or "Secret1 "
        // is a mismatch; an empty confirmation is left to the other checks.
        if ((passwordConfirmField.text != passwordInputField.text) &&
            !string.IsNullOrWhiteSpace(passwordConfirmField.text))
        {
            isValid = false;
            UpdateMiniHint("Password does not match.");
        }
        else
        {
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintCompareText, null, false);
            passwordConfirmFieldOutline.effectColor = defaultOutlineColor;
        }
    }

    public void CheckOnEndEdit()
    {
        // Emptiness is tested before equality, so blank fields on both sides still fail with the
        // confirm prompt instead of counting as a match.
        if (string.IsNullOrWhiteSpace(passwordConfirmField.text))
        {
            isValid = false;
  
            UpdateMiniHint("Please confirm your password.");

        }
        else if (passwordConfirmField.text != passwordInputField.text)
        {
            isValid = false;
            UpdateMiniHint("Password does not match.");


        }
        else
        {
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintCompareText, null, false);
            passwordConfirmFieldOutline.effectColor = defaultOutlineColor;
            isValid = true;


        }
    }

    void UpdateMiniHint(string hintToDisplay)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintCompareText, hintToDisplay,true);
        
        passwordConfirmFieldOutline.effectColor = Color.red;

    }
    

    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
    }

    /// <summary>
    /// The password field itself is not cleared here.
    /// </summary>
    public void ResetValidatable()
    {

        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintCompareText, null, false);
        passwordConfirmFieldOutline.effectColor = defaultOutlineColor;

        passwordConfirmField.text = "";
        isValid = false;
    }


}
