// Signs the user in and holds the signed-in user's id (userID, the PlayFab player id; the project and
// product services take it as the user_id header). A registered user signs in with e-mail and password, the
// user data ("UserDataJson") becomes UserManager.currentUser and the project list comes from the project
// service; a guest gets a device id kept in PlayerPrefs and the projects saved in its user file on this device.
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;

public class NewLoginSystem : SingletonMonoBehaviour<NewLoginSystem>
{
    private const string UserDataKey = "UserDataJson";
    private const string GuestIdKey = "GuestDeviceID";

    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;
    public TMP_Text loginErrorText;
    public string userID = "";

    public void Login()
    {
        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest
        {
            Email = emailInputField.text,
            Password = passwordInputField.text
        }, OnLoginSuccess, OnLoginError);
    }

    public void LoginAsGuest()
    {
        if (!PlayerPrefs.HasKey(GuestIdKey))
        {
            PlayerPrefs.SetString(GuestIdKey, System.Guid.NewGuid().ToString("N"));
        }
        userID = PlayerPrefs.GetString(GuestIdKey);

        string userFile = Application.persistentDataPath + "/" + userID + ".json";
        UserDataId guest = File.Exists(userFile) ? JsonUtility.FromJson<UserDataId>(File.ReadAllText(userFile)) : null;
        if (guest == null || string.IsNullOrEmpty(guest.email))
        {
            guest = new UserDataId { email = userID, name_surname = userID };
        }
        guest.userProjects ??= new UserSavedProjects();

        List<Project> savedProjects = guest.userProjects.projects;
        guest.userProjects.projects = new List<Project>();
        StartSession(guest, UserType.Guest);
        SingletonMonoBehaviour<UserProfileUIManager>.instance.SetProfileUserDataTextsForGuestLogin(userID);
        foreach (Project project in savedProjects)
        {
            SingletonMonoBehaviour<LoginController>.instance.CreateProjectsListElement(project);
        }
    }

    private void OnLoginSuccess(LoginResult result)
    {
        userID = result.PlayFabId;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest { Keys = new List<string> { UserDataKey } }, OnUserDataReceived, OnLoginError);
    }

    private void OnUserDataReceived(GetUserDataResult result)
    {
        UserDataId user = null;
        if (result.Data != null && result.Data.TryGetValue(UserDataKey, out UserDataRecord record))
        {
            user = JsonUtility.FromJson<UserDataId>(record.Value);
        }
        user ??= new UserDataId();
        user.userProjects ??= new UserSavedProjects();
        if (string.IsNullOrEmpty(user.email))
        {
            user.email = emailInputField.text;
        }

        StartSession(user, UserType.Registered);
        SingletonMonoBehaviour<UserProfileUIManager>.instance.SetProfileUserDataTexts(user);
        ProjectApi projectApi = SingletonMonoBehaviour<ProjectApi>.instance;
        projectApi.ListUserProjects(projectApi.baseUrl + "/blobs/list", userID);
    }

    private void OnLoginError(PlayFabError error)
    {
        userID = "";
        loginErrorText.text = error.ErrorMessage;
        loginErrorText.gameObject.SetActive(true);
        Debug.LogWarning(error.GenerateErrorReport());
    }

    private void StartSession(UserDataId user, UserType userType)
    {
        UserManager userManager = SingletonMonoBehaviour<UserManager>.instance;
        userManager.currentUser = user;
        userManager.currentUserType = userType;

        UserProfileUIManager profile = SingletonMonoBehaviour<UserProfileUIManager>.instance;
        profile.loginPanel.SetActive(false);
        profile.userPanel.SetActive(true);
        profile.SetProfileInputsAndSaveButtonActiveness(userType == UserType.Registered);
        profile.SetProjectsMenuActive();
        // The product catalogue waits for the list of products that have a safezone.
        SingletonMonoBehaviour<ProductApi>.instance.CheckHaveSafezoneOrNot();
    }
}
