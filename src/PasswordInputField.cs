/*
 * Rates a password's strength from its length and the kinds of characters it uses, then drives the
 * field's outline colour and a localized mini hint from that rating. While typing, a weak password
 * gets an orange outline and a short one gets red; on end of edit both are red. Only a Strong
 * password sets isValid and is copied into the PlayfabUserRegistration singleton. Start registers
 * the component with RegistrationValidation, whose IsValid call reruns the end-of-edit check, and
 * the LocalizationManager event re-localizes the hint.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the password input field.
/// It checks if the password is too short or too weak.
/// </summary>
public class PasswordInputField : MonoBehaviour, IValidatables
{
    /// <summary>
    /// Passwords shorter than this are rated Invalid before any character checks; WarningText also
    /// prints it.
    /// </summary>
    private int minCharLimit = 6;
    /// <summary>
    /// Invalid means too short, Weak means long enough but with fewer than two character kinds,
    /// Strong means two or more.
    /// </summary>
    public enum PasswordStrength { Invalid = 0, Weak = 1, Strong = 2 }

    private Color defaultOutlineColor;
    /// <summary>
    /// Orange, used for the outline while a weak password is being typed.
    /// </summary>
    private Color weakColor = new Color(1f, 0.5f, 0f);

    public TMPro.TMP_InputField passwordInputField;
    private Outline passwordInputFieldOutline;

    public TMPro.TMP_Text miniHintText;
    private string miniHintTextString;
    

    public TMPro.TMP_Text hintText;
    
    [Header("Error Texts")]
    public LocalizedErrorMessage passwordIsTooShortErrorMessage;
    public LocalizedErrorMessage passwordIsTooWeakErrorMessage;
    public bool isValid { get; set; }

    void Awake() 
    {
        passwordInputFieldOutline = passwordInputField.GetComponent<Outline>();
    }

    void Start()
    {
        defaultOutlineColor = SingletonMonoBehaviour<RegistrationValidation>.instance.defaultOutlineColor;
        SingletonMonoBehaviour<RegistrationValidation>.instance.Validatables.Add(this);

    }

    private void OnEnable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged += UpdateHintOnLanguageChange;
    }
    private void OnDisable() {
        SingletonMonoBehaviour<LocalizationManager>.instance.OnLanguageChanged -= UpdateHintOnLanguageChange;
    }

    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        // A Strong password matches neither branch, so its hint text is left unchanged.
        var strength = EvaluatePasswordStrength(passwordInputField.text);
        if (strength == PasswordStrength.Weak) {
            miniHintText.text = passwordIsTooWeakErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
        else if (strength == PasswordStrength.Invalid) {
            miniHintText.text = passwordIsTooShortErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
        }
    }
    
    /// <summary>
    /// Each of uppercase, lowercase, digit and any other character adds one point, counted once per
    /// kind. "abc" is Invalid (3 &lt; 6); "abcdef" scores 1 and is Weak; "abcde1" scores 2 and is
    /// Strong; "Abcd1!" scores 4 and is Strong.
    /// </summary>
    private PasswordStrength EvaluatePasswordStrength(string password)
    {
        if (password.Length < minCharLimit) return PasswordStrength.Invalid;

        int score = 0;

        if (password.Any(char.IsUpper)) score++;
        if (password.Any(char.IsLower)) score++;
        if (password.Any(char.IsDigit)) score++;
        if (password.Any(ch => !char.IsLetterOrDigit(ch))) score++;

        if (score <2) return PasswordStrength.Weak;
        
        
        return PasswordStrength.Strong;
    }

    
    public void CheckOnValueChange()
    {
        var strength = EvaluatePasswordStrength(passwordInputField.text);
        var language = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (strength == PasswordStrength.Weak)   
        { 

            isValid = false;

            passwordInputFieldOutline.effectColor = weakColor;
            UpdateMiniHint(	passwordIsTooWeakErrorMessage.GetMessageWithcurrentLanguage(language), weakColor);

        }
        else if (strength == PasswordStrength.Invalid) 
        {
            isValid = false;


            // Too-short text goes red even mid-typing, while Weak text above uses the orange
            // weakColor.
            UpdateMiniHint(passwordIsTooShortErrorMessage.GetMessageWithcurrentLanguage(language), Color.red);
            
        }
        else if (strength == PasswordStrength.Strong)
        {

            passwordInputFieldOutline.effectColor = defaultOutlineColor;

            // Strong text clears the hint but isValid is only set true by CheckOnEndEdit.
            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null,false);
        }
    }

    public void CheckOnEndEdit()
    {
        var strength = EvaluatePasswordStrength(passwordInputField.text);
        CurrentLanguage currentLanguage = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;

        if (strength == PasswordStrength.Weak)   
        {
            
            
            isValid = false;

             // On end of edit a weak password is shown in red rather than the orange used while
             // typing.
             UpdateMiniHint(	passwordIsTooWeakErrorMessage.GetMessageWithcurrentLanguage(currentLanguage), Color.red);
          
        }
        else if (strength == PasswordStrength.Invalid)
        {
            
            isValid = false;


         

            UpdateMiniHint(			passwordIsTooShortErrorMessage.GetMessageWithcurrentLanguage(currentLanguage),Color.red);
        }
        else if (strength == PasswordStrength.Strong)
        {
            isValid = true;
            

            passwordInputFieldOutline.effectColor = defaultOutlineColor;

            SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null,false);

            // Only a Strong password is stored on the registration singleton; Weak and Invalid
            // ones leave the stored value as it was.
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.password = passwordInputField.text;
            

        }
    }
    public void WarningText()
    {
        hintText.text = "Must contain at least " + $"{minCharLimit} characters\n\n" + 
                              "Must include uppercase, lowercase, digit, and special character.\n\n" +
                              "<size=24><color=#353535><i>e.g. m#P52s@ap$V</i></color></size>";
    }
    void UpdateMiniHint(string hintToDisplay, Color color)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, hintToDisplay, true);
        
        passwordInputFieldOutline.effectColor = color; 

    }
    

    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
        
    }

    public void ResetValidatable()
    {


        SingletonMonoBehaviour<RegistrationValidation>.instance.SetMiniHintText(miniHintText, null, false);

        passwordInputFieldOutline.effectColor = defaultOutlineColor;

        passwordInputField.text = "";
        isValid = false;
    }


}
