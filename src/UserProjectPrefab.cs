// One entry of the projects list: shows a project's name and date and, when clicked, selects it (a registered
// user's project is then downloaded to show its details).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UserProjectPrefab : MonoBehaviour
{
    public Project projectData { get; set; }
    public TMP_Text projectNameText;
    public TMP_Text projectDateText;
    public Color selectedColor = new Color(0.9f, 1f, 1f);

    private Button button;
    private Color normalColor = Color.white;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button.targetGraphic != null)
        {
            normalColor = button.targetGraphic.color;
        }
        button.onClick.AddListener(Select);
    }

    public void Select()
    {
        SingletonMonoBehaviour<UserProfileUIManager>.instance.SelectUserPrefab(this);
        SetHighlight(true);
        SingletonMonoBehaviour<ProjectApi>.instance.GetProjectData(projectNameText.text + "-" + projectDateText.text, this);
    }

    public void Deselect()
    {
        SetHighlight(false);
    }

    public void AssignProjectData(Project project)
    {
        projectData = project;
        projectNameText.text = project.projectName;
        projectDateText.text = project.date;
    }

    // New contents for this entry's project (a loaded or saved project): the texts follow, and so does the
    // details panel while this entry is the selected one.
    public void UpdateProjectData(Project project)
    {
        AssignProjectData(project);
        if (SingletonMonoBehaviour<UserProfileUIManager>.instance.selectedUserPrefab == this)
        {
            SingletonMonoBehaviour<UserManager>.instance.selectedProject = project;
            SingletonMonoBehaviour<UserProfileUIManager>.instance.ShowCurrentSelectedProjectDetail();
        }
    }

    private void SetHighlight(bool selected)
    {
        if (button != null && button.targetGraphic != null)
        {
            button.targetGraphic.color = selected ? selectedColor : normalColor;
        }
    }
}
