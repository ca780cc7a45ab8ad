/*
 * Tracks whether the user has ticked the KVKK consent toggle. An unticked box turns its outline
 * red, and end-of-edit checks also ask the registration error prompter to show its KVKK error. The
 * component joins RegistrationValidation's Validatables list in Start, and a language change
 * refreshes the prompter's KVKK error text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the KVKK toggle, where the user has to agree to the KVKK terms.
/// This affects the "confirm" button in the Registration page.
/// </summary>
public class KVKKToggler : MonoBehaviour,IValidatables
{
    private Color defaultOutlineColor;

    public bool isValid { get; set; }
    [SerializeField] private Toggle kvkkToggle;
    [SerializeField] private Outline kvkOutline;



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

    public void CheckOnValueChange()
    {
        // Unticking marks the field invalid right away, but ticking only restores the outline;
        // isValid becomes true in CheckOnEndEdit.
        if (!kvkkToggle.isOn)
        {
            kvkOutline.effectColor = Color.red;
            isValid = false;
        }
        else if (kvkkToggle.isOn)
        {
            kvkOutline.effectColor = defaultOutlineColor;
        }
        
        
        
    }

    public void UpdateHintOnLanguageChange(CurrentLanguage currentLanguage) {
        var hintUi = SingletonMonoBehaviour<PlayfabUserRegistration>.instance.registerErrorPrompter;
        // Runs on every language change, whether or not the toggle is on.
        hintUi.kvkkError.text = hintUi.kvkkErrorMessage.GetMessageWithcurrentLanguage(currentLanguage);
    }

    public void CheckOnEndEdit()
    {
        if (!kvkkToggle.isOn)
        {
            kvkOutline.effectColor = Color.red;
            
            SingletonMonoBehaviour<PlayfabUserRegistration>.instance.registerErrorPrompter.OnKvkkError();

            isValid = false;
        }
        else if (kvkkToggle.isOn)
        {
            kvkOutline.effectColor = defaultOutlineColor;
            isValid = true;
        }
    }

    public bool IsValid()
    {
        CheckOnEndEdit();
        return isValid;
    }

    /// <summary>
    /// Only clears the toggle; outline colour and isValid keep their current values.
    /// </summary>
    public void ResetValidatable()
    {
        kvkkToggle.isOn = false;
    }
}
