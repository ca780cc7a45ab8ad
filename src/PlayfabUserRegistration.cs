/*
 * Registers a new PlayFab account from the values held in its public fields and reports the
 * outcome. RegistrationValidation fills name and surname and then calls RegisterUser. On success,
 * the inputs are cleared, a JSON profile record is written to the account's user data, the login
 * panel replaces the register panel, and only the login navigator is left enabled. On failure, the
 * PlayFab error code is mapped to a localized message on the error prompter.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;

public class PlayfabUserRegistration : SingletonMonoBehaviour<PlayfabUserRegistration>
{

    public string name;
    public string surname;
    public string email;
    public string phone;
    public string password;
    public bool canRegister;
    [SerializeField] public RegisterErrorPrompter registerErrorPrompter;


    public void RegisterUser()
    {
        // The display name joins name and surname with one space, so "Name" and "Surname" give
        // "Name Surname". RequireBothUsernameAndEmail is false, so the email is enough to create
        // the account.
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest
        {
            DisplayName = name + " " + surname,
            Email = email,
            Password = password,
            RequireBothUsernameAndEmail = false
        }, OnRegsitrationSuccess, OnRegistrationError);
    }

    public void OnRegsitrationSuccess(RegisterPlayFabUserResult Result)
    {
        SingletonMonoBehaviour<RegistrationValidation>.instance.ResetAllInputs();
        // This runs right after registration succeeds and relies on the session that the
        // registration call opened for the new player.
        SetUserData();
        SingletonMonoBehaviour<UserProfileUIManager>.instance.registerPanel.SetActive(false);
        SingletonMonoBehaviour<UserProfileUIManager>.instance.loginPanel.SetActive(true);

        Debug.Log(Result.Username + " registered succesfully");

        // Every navigator is disabled first, so after the loop only the login navigator responds
        // to Tab.
        foreach (KeyValuePair<string, IInputNavigator> navigator in SingletonMonoBehaviour<UserProfileUIManager>.instance
                     .InputNavigators)
        {
            navigator.Value.DisableNavigator();
        }

        SingletonMonoBehaviour<UserProfileUIManager>.instance.InputNavigators["loginNavigator"].EnableNavigator();
    }

    void SetUserData()
    {
        // userProjects starts as an empty list, so a new account's stored record carries no
        // projects.
        UserDataId currentUserData = new UserDataId()
        {
            name_surname = name + " " + surname,
            email = email,
            phone = phone
        };
        string jsonData = JsonUtility.ToJson(currentUserData);
        // The whole record is stored as one JSON string under the UserDataJson key.
        // UserManager.SaveCurrentUserDataNew writes the same key, so both methods replace the same
        // entry.
        var request = new UpdateUserDataRequest
        {
            Data = new Dictionary<string, string>
            {
                { "UserDataJson", jsonData }
            }
        };

        PlayFabClientAPI.UpdateUserData(request,
            result => { Debug.Log("Successfully updated user data"); },
            error =>
            {
                Debug.Log("Got error setting user data Ancestor to Arthur");
                Debug.Log(error.GenerateErrorReport());
            });
    }

    public void OnRegistrationError(PlayFabError Error)
    {
        var currentLanguage = SingletonMonoBehaviour<LocalizationManager>.instance.currentLanguage;
        // Only the email-taken and name-taken codes get specific prompts. Any other code falls
        // through to the generic message, and each message is fetched in the current language.
        if (Error.Error == PlayFabErrorCode.EmailAddressNotAvailable)
        {
            registerErrorPrompter.OnEmailIsNotAvailableError(
                registerErrorPrompter.emailIsNotAvailableErrorMessage.GetMessageWithcurrentLanguage(currentLanguage));
        }
        else if (Error.Error == PlayFabErrorCode.NameNotAvailable)
        {
            registerErrorPrompter.OnUsernameExistError(registerErrorPrompter.usernameExistsErrorMessage
                .GetMessageWithcurrentLanguage(currentLanguage));
        }
        else
        {
            registerErrorPrompter.OnUnknownError(registerErrorPrompter.unknownErrorMessage
                .GetMessageWithcurrentLanguage(currentLanguage));
        }

        Debug.LogError(Error.ErrorMessage);
    }
}
