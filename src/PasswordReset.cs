/*
 * Checks the email typed on the password-reset page, using the same pattern and localized hints as
 * the registration email field, and enables the submit button only while the address passes. Start
 * does not add this component to RegistrationValidation's Validatables, so it is checked only
 * through its own CheckOnValueChange, CheckOnEndEdit and IsValid calls. A passing address is
 * written to PlayfabUserRegistration.email. Language changes re-localize any shown hint.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the user input in the passsword reset mail box page.
/// It checks if the email is valid or not.
/// </summary>
public class PasswordReset : MonoBehaviour,IValidatables
{
    private static readonly string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
    private Color defaultOutlineColor;
    


    [SerializeField] private TMPro.TMP_InputField emailInputField;
    private Outline emailInputFieldOutline;

    [SerializeField] private TMPro.TMP_Text miniHintEmailText;
    
    /// <summary>
    /// Its interactable flag follows the email check: off for blank or badly formed text, on for a
    /// matching address.
    /// </summary>
    public Button submitButton;
    

    [Header("Error Texts")]
    public LocalizedErrorMessage fieldCannotBeEmptyErrorMessage;
    public LocalizedErrorMessage emailFormatIsIncorrectErrorMessage;
    public bool isValid { get; set; }

    void Awake()
    {
        emailInputFieldOutline = emailInputField.GetComponent<Outline>();
    }

    private void OnEnable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged += UpdateHintOnLanguageChange;
    }
    private void OnDisable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged -= UpdateHintOnLanguageChange;
    }

    private void Start()
    {
        defaultOutlineColor = SingletonMonoBehaviour<RegistrationValidation>.instance.defaultOutlineColor;
    }

    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        if (string.IsNullOrWhiteSpace(emailInputField.text)) {
            miniHintEmailText.text = fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
        else if (!Regex.IsMatch(emailInputField.text, emailPattern)) {
            miniHintEmailText.text =
                emailFormatIsIncorrectErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
    }
    
    public bool IsValidEmail(string email) 
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        // Blank input shows the empty-field hint as a side effect; a non-empty address only
        // returns the regex result without touching the UI.
        if (string.IsNullOrWhiteSpace(email))
        {

            UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));
            return false;
        }

        return Regex.IsMatch(email, emailPattern);
    }

    public void CheckOnValueChange()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (string.IsNullOrWhiteSpace(emailInputField.text))
        {
            UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));


            // isValid is not changed while typing; only the button state follows the text.
            submitButton.interactable = false;
        }
        else
        {
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, null, false);

            emailInputFieldOutline.effectColor = defaultOutlineColor;
            submitButton.interactable = IsValidEmail(emailInputField.text);
        }
    }

    public void CheckOnEndEdit()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (IsValidEmail(emailInputField.text))
        {
            // Written to the same singleton field that the registration email field fills.
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.email = emailInputField.text;

            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, null, false);
            emailInputFieldOutline.effectColor = defaultOutlineColor;
            submitButton.interactable = true;
            isValid = true;
        }
        else if (!IsValidEmail(emailInputField.text))
        {
            // The empty case is tested again to choose between the empty-field and format
            // messages.
            if (string.IsNullOrWhiteSpace(emailInputField.text))
            {
                UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));
            }
            else
            {
                UpdateMiniHint(	emailFormatIsIncorrectErrorMessage.GetMessageWithcurrentLanguage(language));

            }
            submitButton.interactable = false;
            isValid = false;
        }
    }

    void UpdateMiniHint(string hintToDisplay)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, hintToDisplay, true);

        emailInputFieldOutline.effectColor = Color.red;

    }



    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
    }



    public void ResetValidatable()
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, null, false);

        emailInputFieldOutline.effectColor = defaultOutlineColor;


        // The submit button state is not changed here.
        emailInputField.text = "";
        isValid = false;
    }
}
