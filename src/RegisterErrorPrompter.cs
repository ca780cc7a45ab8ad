// Shows the registration errors under the form: the KVKK consent hint and the answer of a failed sign-up.
using TMPro;
using UnityEngine;

public class RegisterErrorPrompter : MonoBehaviour
{
    public TMP_Text kvkkError;
    public TMP_Text registerError;

    public LocalizedErrorMessage kvkkErrorMessage;
    public LocalizedErrorMessage emailIsNotAvailableErrorMessage;
    public LocalizedErrorMessage usernameExistsErrorMessage;
    public LocalizedErrorMessage unknownErrorMessage;

    public void OnKvkkError()
    {
        Show(kvkkError, kvkkErrorMessage.GetMessageWithcurrentLanguage(SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage));
    }

    public void OnEmailIsNotAvailableError(string message)
    {
        Show(registerError, message);
    }

    public void OnUsernameExistError(string message)
    {
        Show(registerError, message);
    }

    public void OnUnknownError(string message)
    {
        Show(registerError, message);
    }

    private void Show(TMP_Text errorText, string message)
    {
        errorText.text = message;
        errorText.gameObject.SetActive(true);
    }
}
