/*
 * Validates a phone number field for emptiness and for a loose digits-and-separators pattern, with
 * a red outline and localized mini hint on failure. Typing only flags an empty field. The pattern
 * is checked in CheckOnEndEdit, which IsValid also runs, and a passing number is copied into the
 * PlayfabUserRegistration singleton as typed. Start registers the component with
 * RegistrationValidation, and the LocalizationManager event re-localizes the hint.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the phone number input field.
/// It uses a regex to check if the phone number is valid.
/// </summary>
public class PhoneNumberInputField : MonoBehaviour, IValidatables
{
    
    [SerializeField] private TMPro.TMP_InputField phoneInputField;
    private Outline phoneInputFieldOutline;

    [SerializeField] private TMPro.TMP_Text miniHintphoneText;
    /// <summary>
    /// An optional +, one to four leading digits, then at least five digits, spaces, hyphens or
    /// parentheses. "123456" and "+90 (555) 123-4567" match. "12345" fails, since after the first
    /// digit only four characters remain for the five required. Letters anywhere also fail.
    /// </summary>
    private string pattern = @"^\+?\d{1,4}?[\d\s\-\(\)]{5,}$";
    private Color defaultOutlineColor;
    
    [Header("Error Texts")]
    public LocalizedErrorMessage fieldCannotBeEmptyErrorMessage;
    public LocalizedErrorMessage phoneFormatIsNotCorrectErrorMessage;
    public bool isValid { get; set; }

    void Awake()
    {
        phoneInputFieldOutline = phoneInputField.GetComponent<Outline>();
    }

    private void OnEnable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged += UpdateHintOnLanguageChange;
    }
    private void OnDisable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged -= UpdateHintOnLanguageChange;
    }
    
    void Start()
    {
        defaultOutlineColor = SingletonMonoBehaviour<RegistrationValidation>.instance.defaultOutlineColor;

        SingletonMonoBehaviour<RegistrationValidation>.instance.Validatables.Add(this);
    }
    
    void UpdateMiniHint(string hintToDisplay)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintphoneText, hintToDisplay, true);

        phoneInputFieldOutline.effectColor = Color.red;

    }

    /// <summary>
    /// A number that passes both checks matches no branch and keeps its current hint text.
    /// </summary>
    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        if (string.IsNullOrWhiteSpace(phoneInputField.text)) {
            miniHintphoneText.text = fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
        else if (!Regex.IsMatch(phoneInputField.text, pattern)) {
            miniHintphoneText.text =
                phoneFormatIsNotCorrectErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
    }

    public void CheckOnValueChange()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (string.IsNullOrWhiteSpace(phoneInputField.text))
        {
            UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));

             isValid = false;
        }
        else
        {
            // Any non-empty text clears the hint while typing; isValid keeps its last value until
            // CheckOnEndEdit.
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintphoneText, null, false);

            phoneInputFieldOutline.effectColor = defaultOutlineColor;
        }
    }

    public void CheckOnEndEdit()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (string.IsNullOrWhiteSpace(phoneInputField.text))
        {
            UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));

            isValid = false;
        }
        else if (!Regex.IsMatch(phoneInputField.text, pattern))
        {
            UpdateMiniHint( phoneFormatIsNotCorrectErrorMessage.GetMessageWithcurrentLanguage(language));

            isValid = false;
        }
        else
        {

            phoneInputFieldOutline.effectColor = defaultOutlineColor;


            // Stored exactly as typed, so spaces, hyphens and parentheses are kept, e.g. "+90
            // (555) 123-4567".
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.phone = phoneInputField.text;

            isValid = true;
        }
    }
    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
    }
    public void ResetValidatable()
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintphoneText, null, false);

        phoneInputFieldOutline.effectColor = defaultOutlineColor;


        // Clearing the text here does not touch the value already stored on the registration
        // singleton.
        phoneInputField.text = "";
        isValid = false;
    }
}
