/*
 * Serializable data types used with JsonUtility. UserDataId is the profile record that is saved
 * locally and to PlayFab, and it nests the user's project list. UserSavedProjects finds and
 * updates projects in that list by matching projectID.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;

[System.Serializable]
public class UserDataId
{
    public string email;
    public string name_surname;
    public string phone;
    public UserSavedProjects userProjects = new UserSavedProjects();
}

[System.Serializable]
public class UserData
{
    public string Name;
    public string Surname;
    public string Email;
    public string PhoneNumber;
    public UserSavedProjects savedProjects;
}

[System.Serializable]
public class UserSavedProjects
{
    public List<Project> projects = new List<Project>();

    /// <summary>
    /// Copies the fields into the existing object instead of replacing it, so any other reference
    /// to that Project sees the new values. projectID itself is not copied.
    /// </summary>
    public void UpdateGivenProjectData(Project newProjectData)
    {
        // Every project with a matching ID is updated. If no ID matches, nothing changes.
        foreach (Project x in projects)
        {
            if (x.projectID == newProjectData.projectID)
            {
                x.savedAreas = newProjectData.savedAreas;
                x.models = newProjectData.models;
                x.projectName = newProjectData.projectName;
                x.totalCost = newProjectData.totalCost;
                x.savedGroups = newProjectData.savedGroups;
                x.addressInfo = newProjectData.addressInfo;
                x.referenceScale = newProjectData.referenceScale;
                x.mapImagePosition = newProjectData.mapImagePosition;
                UnityEngine.Debug.LogError("UpdatedName: " + x.projectName);
            }
        }
    }

    /// <summary>
    /// Returns the first project whose ID matches, or null if none matches.
    /// </summary>
    public Project GetProjectWithProjectID(string projectID)
    {
        foreach (Project x in projects)
        {
            if (x.projectID == projectID)
            {
                return x;
            }
        }

        return null;
    }
}
