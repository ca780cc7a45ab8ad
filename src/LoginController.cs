// The account side of the old profile panel: builds the projects list entries, signs the user out and sends
// the password-recovery mail.
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class LoginController : SingletonMonoBehaviour<LoginController>
{
    public Transform projectPrefabParent;
    [SerializeField] private GameObject projectPrefab;

    // Newest first. A project with an id (created here or kept on this device) is also kept in the user's
    // saved projects, which saving updates and the user file stores.
    public void CreateProjectsListElement(Project project)
    {
        UserProjectPrefab element = Instantiate(projectPrefab, projectPrefabParent).GetComponent<UserProjectPrefab>();
        element.transform.SetAsFirstSibling();
        element.AssignProjectData(project);

        UserManager userManager = SingletonMonoBehaviour<UserManager>.instance;
        if (string.IsNullOrEmpty(project.projectID))
        {
            userManager.projectPrefabs.Add(element);
            return;
        }

        userManager.AddProjectPrefabToDic(project.projectID, element);
        var projects = userManager.currentUser.userProjects.projects;
        if (projects.All(saved => saved.projectID != project.projectID))
        {
            projects.Add(project);
        }
    }

    public void Logout(UserDataId user)
    {
        UserManager userManager = SingletonMonoBehaviour<UserManager>.instance;
        if (user == userManager.currentUser && !string.IsNullOrEmpty(user.email))
        {
            userManager.SaveCurrentUserData();
        }

        PlayFabClientAPI.ForgetAllCredentials();
        SingletonMonoBehaviour<NewLoginSystem>.instance.userID = "";
        SingletonMonoBehaviour<UserProfileUIManager>.instance.DeleteAllCreatedProjectPrefabs();
        SingletonMonoBehaviour<ProjectApi>.instance.projectFileNames.Clear();
        userManager.projectPrefabs.Clear();
        userManager.currentUser = new UserDataId();
        userManager.selectedProject = null;
        userManager.loadedProject = null;
        userManager.loadedProjectID = "";

        UserProfileUIManager profile = SingletonMonoBehaviour<UserProfileUIManager>.instance;
        profile.userPanel.SetActive(false);
        profile.loginPanel.SetActive(true);
        foreach (IInputNavigator navigator in profile.InputNavigators.Values)
        {
            navigator.DisableNavigator();
        }
        if (profile.InputNavigators.TryGetValue("loginNavigator", out IInputNavigator loginNavigator))
        {
            loginNavigator.EnableNavigator();
        }
    }

    public void ResetPassword(string email)
    {
        UserProfileUIManager profile = SingletonMonoBehaviour<UserProfileUIManager>.instance;
        PlayFabClientAPI.SendAccountRecoveryEmail(new SendAccountRecoveryEmailRequest { Email = email },
            result =>
            {
                profile.passwordRecoveryPanel.SetActive(false);
                profile.passwordRecoverySuccessPanel.SetActive(true);
            },
            error =>
            {
                Debug.LogWarning(error.GenerateErrorReport());
                profile.passwordRecoveryFailPanel.SetActive(true);
            });
    }
}
