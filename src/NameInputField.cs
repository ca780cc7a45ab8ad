/*
 * Validates a name field as non-empty and made of ASCII letters and whitespace, painting the
 * outline red and showing a localized mini hint when either rule fails. CheckOnValueChange and
 * CheckOnEndEdit apply the two rules in the same order, but only the end-of-edit check sets
 * isValid to true, and IsValid goes through it. Start registers the component with
 * RegistrationValidation, and the LocalizationManager event re-localizes whichever hint applies.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the name input field.
/// It checks if the name is empty or contains invalid characters.
/// </summary>
public class NameInputField : MonoBehaviour, IValidatables
{
    private Color defaultOutlineColor;
    public TMP_InputField inputField;
    private Outline inputFieldOutline;
    /// <summary>
    /// Only a–z, A–Z and whitespace, at least one character: "Mary Ann" matches, while "O'Neil",
    /// "Anna2" and "José" fail because of the apostrophe, the digit and the accented letter.
    /// </summary>
    private string pattern = @"^[a-zA-Z\s]+$";
    public TMP_Text miniHintText;
    private bool isMain;
    
    [Header("Error Texts")]
    public LocalizedErrorMessage fieldCannotBeEmptyErrorMessage;
    public LocalizedErrorMessage onlyLettersAndSpacesAreAllowedErrorMessage;
    public bool isValid { get; set; }
    
    

    void Awake() {
        // Cached once; the input field's GameObject must carry an Outline for the colour changes
        // below.
        inputFieldOutline = inputField.GetComponent<Outline>();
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
    

    /// <summary>
    /// Text that passes both rules matches no branch, so its hint text is left untouched.
    /// </summary>
    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        if (string.IsNullOrWhiteSpace(inputField.text)) {
            miniHintText.text = fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
        else if (!Regex.IsMatch(inputField.text, pattern)) {
            miniHintText.text =
                onlyLettersAndSpacesAreAllowedErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
    }

    // Called when the name input field value changes
    public void CheckOnValueChange()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        // Whitespace-only text such as "   " would match the letters-and-spaces pattern, so this
        // emptiness test must come first to reject it with the empty-field message.
        if (string.IsNullOrWhiteSpace(inputField.text))
        {
            
              UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));


            isValid = false;
            return;
        }
        else if (!Regex.IsMatch(inputField.text, pattern))
        {
            UpdateMiniHint(onlyLettersAndSpacesAreAllowedErrorMessage.GetMessageWithcurrentLanguage(language));

            isValid = false;
            return;
        }

        // Passing text clears the hint but leaves isValid as it was; CheckOnEndEdit is what marks
        // the field valid.
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null, false);
        inputFieldOutline.effectColor = defaultOutlineColor;
    }

    public void CheckOnEndEdit()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (string.IsNullOrWhiteSpace(inputField.text))
        {
            UpdateMiniHint(fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(language));

            isValid = false;
            return;
        }
        else if (!Regex.IsMatch(inputField.text, pattern))
        {
            UpdateMiniHint(onlyLettersAndSpacesAreAllowedErrorMessage.GetMessageWithcurrentLanguage(language));
            isValid = false;
            return;
        }

        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null, false);
        inputFieldOutline.effectColor = defaultOutlineColor;
        // Nothing is copied to the registration singleton here, unlike the email, phone and
        // password fields.
        isValid = true;
    }

    void UpdateMiniHint(string hintToDisplay)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, hintToDisplay, true);

        inputFieldOutline.effectColor = Color.red;

    }
    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
    }

    public void ResetValidatable()
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null, false);

        inputFieldOutline.effectColor = defaultOutlineColor;

        inputField.text = "";
        isValid = false;
    }
}
