/*
 * Checks a registration email field against a simple pattern, colours its outline, shows a
 * localized mini hint beneath it and, once the address passes, copies it into the
 * PlayfabUserRegistration singleton. Start adds the component to RegistrationValidation's
 * Validatables list. Its IsValid runs the same end-of-edit check, so a validation pass also
 * refreshes the UI and the stored email. While typing, only emptiness is flagged; the format is
 * judged in CheckOnEndEdit. Language changes rewrite any shown hint text through the
 * LocalizationManager event.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the email input field.
/// It uses a regex to check if the email is valid.
/// </summary>
public class EmailInputField : MonoBehaviour,IValidatables
{
    private static readonly string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
    private Color defaultOutlineColor;
    
    [SerializeField] private TMPro.TMP_InputField emailInputField;
    private Outline emailInputFieldOutline;

    [SerializeField] private TMPro.TMP_Text miniHintEmailText;
    [SerializeField] private TMPro.TMP_Text hintText;

    [Header("Error Texts")]
    public LocalizedErrorMessage fieldCannotBeEmptyErrorMessage;
    public LocalizedErrorMessage emailFormatIsIncorrectErrorMessage;

    public bool isValid { get; set; }

    void Awake() {
        // The Outline must sit on the input field's own GameObject, since every hint and check
        // method below sets its effectColor.
        emailInputFieldOutline = emailInputField.GetComponent<Outline>();
    }

    private void OnEnable() {
        // Paired with the removal in OnDisable so a disabled field stops reacting to language
        // changes.
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged += UpdateHintOnLanguageChange;
    }
    private void OnDisable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged -= UpdateHintOnLanguageChange;
    }

    /// <summary>
    /// Only rewrites the hint text in the new language; a valid non-empty address matches neither
    /// branch and its text is left as is.
    /// </summary>
    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        if (string.IsNullOrWhiteSpace(emailInputField.text)) {
            miniHintEmailText.text = fieldCannotBeEmptyErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
        else if (!Regex.IsMatch(emailInputField.text, emailPattern)) {
            miniHintEmailText.text =
                emailFormatIsIncorrectErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
    }

    private void Start()
    {
        defaultOutlineColor = SingletonMonoBehaviour<RegistrationValidation>.instance.defaultOutlineColor;
        
        SingletonMonoBehaviour<RegistrationValidation>.instance.Validatables.Add(this);
    }
    // Checks if the email is valid
    public bool IsValidEmail(string email) {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;
        
        // Blank input shows the empty-field hint here, so callers need only add the format hint
        // for non-empty text; a format failure returns false without touching the UI.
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

            isValid = false;
        }
        else
        {
            // Non-empty text clears the hint even if the format is wrong; isValid keeps its
            // earlier value until CheckOnEndEdit runs.
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, null, false);
            emailInputFieldOutline.effectColor = defaultOutlineColor;
        }
    }

    public void CheckOnEndEdit()
    {
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (IsValidEmail(emailInputField.text))
        {
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.email = emailInputField.text;

            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, null, false);
            emailInputFieldOutline.effectColor = defaultOutlineColor;
            isValid = true;
        }
        else
        {
            // IsValidEmail has already shown the empty-field hint for blank text, so only a
            // non-empty failure gets the format message.
            if (!string.IsNullOrWhiteSpace(emailInputField.text))
                UpdateMiniHint(	emailFormatIsIncorrectErrorMessage.GetMessageWithcurrentLanguage(language));

            isValid = false;
        }
    }

    void UpdateMiniHint(string hintToDisplay)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintEmailText, hintToDisplay, true);

        emailInputFieldOutline.effectColor = Color.red;

    }

    public void WarningText()
    {
        if (hintText == null)
        {
            return;
        }

        hintText.text = "Please enter a valid email address.\n\n" +
                        "It should include an '@' symbol, a domain name, and a top-level domain like '.com'.\n\n" +
                        "<size=24><color=#353535><i>e.g. user@example.com</i></color></size>";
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


        emailInputField.text = "";
        isValid = false;
    }
}
