/*
 * Holds the logged-in user's profile record and the current project selection. It saves the record
 * either to a local JSON file or to PlayFab user data. It also keeps the project prefabs in a
 * dictionary keyed by project ID, plus a list, so that a saved project's prefab can be refreshed
 * from the matching entry in currentUser.
 */
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using System.Linq;
using static SaveUserProjectStats;
using static UserProfileUIManager;

public class UserManager : SingletonMonoBehaviour<UserManager>
{
    public UserDataId currentUser;
    public string loadedProjectID = "";
    public UserType currentUserType;
    public Project selectedProject;
    public Project loadedProject;
    public Dictionary<string, UserProjectPrefab> AllProjectPrefabs = new Dictionary<string, UserProjectPrefab>();
    public List<UserProjectPrefab> projectPrefabs = new List<UserProjectPrefab>();

    public void SaveCurrentUserData()
    {
        string jsonData = JsonUtility.ToJson(currentUser);
        File.WriteAllText(Application.persistentDataPath + "/" + currentUser.email + ".json", jsonData);
    }

    public void SaveCurrentUserDataNew()
    {
        string jsonData = JsonUtility.ToJson(currentUser);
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

    public void DeleteOldSaveFile(UserData currentUser)
    {
        // Builds the same path as SaveCurrentUserData, so when the emails match it removes that
        // file.
        string filePath = Application.persistentDataPath + "/" + currentUser.Email + ".json";

        // Check if the file exists
        if (System.IO.File.Exists(filePath))
        {
            // Delete the file
            System.IO.File.Delete(filePath);
            Debug.Log("File deleted: " + filePath);
        }
        else
        {
            Debug.Log("File not found: " + filePath);
        }
    }

    public void UpdateLoadedProject(Project newSavedProject)
    {
        // Only null stops the update. The initial empty string passes, so the first save sets the
        // loaded ID.
        if (loadedProjectID == null)
        {
            return;
        }
        
        loadedProjectID = newSavedProject.projectID;
        UpdateProjectPrefabs(newSavedProject.projectID);
    }

    public void DeleteUserProject(string projectID)
    {
        // The ID is only null-checked and is not passed on, because the ProjectApi call takes no
        // argument.
        if (projectID == null)
        {
            return;
        }
        
        SingletonMonoBehaviour<ProjectApi>.instance.DeleteUserProject();
    }

    public void DeselectAllUserProjects()
    {
        selectedProject = null;
        // The selection is cleared before the refresh, so the detail view reads the null
        // selection.
        SingletonMonoBehaviour<UserProfileUIManager>.instance.ShowCurrentSelectedProjectDetail();
    }

    public void AddProjectPrefabToDic(string projectId, UserProjectPrefab newProjectPrefab)
    {
        // The dictionary keeps only the latest prefab per ID, while the list gets every added
        // prefab. Re-adding an ID therefore leaves the older prefab in projectPrefabs.
        if (AllProjectPrefabs.ContainsKey(projectId))
        {
            AllProjectPrefabs[projectId] = newProjectPrefab;
        }else
        {
            AllProjectPrefabs.Add(projectId, newProjectPrefab);
        }
        
        projectPrefabs.Add(newProjectPrefab);
    }

    public void UpdateProjectPrefabs(string updatedID)
    {
        if (AllProjectPrefabs.Count > 0 && AllProjectPrefabs.ContainsKey(updatedID))
        {
            Debug.LogError("Prefab Updated");
            // Takes the first project in currentUser with this ID, which requires
            // currentUser.userProjects to already hold that project.
            AllProjectPrefabs[updatedID].AssignProjectData(currentUser.userProjects.projects
                .Where(x => x.projectID == updatedID).ToList()[0]);
        }
        else
        {
            Debug.LogError("Not found");
        }
    }
}
