/*
 * Shows one Zone as a row in the zone list and connects the row's own Button and its delete,
 * rename and remove-from-group buttons to that zone. Awake caches components and marks the row as
 * a MainObject duplicatable. OnEnable attaches the listeners and OnDisable removes them, so they
 * follow the object's active state. ZoneButtonGroup calls SetGroup and RemoveGroup, which switch
 * the row between ChildObject and MainObject. Delete and group removal are sent to
 * NewCommandManager as commands, while DeleteWithoutCommand, Restore and DeleteWithoutZone make
 * the changes directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Awake fetches the Button, and selection switches the Outline on and off, so both must be on the
/// object.
/// </summary>
[RequireComponent(typeof(Button), typeof(Outline))]
public class ZoneButton : MonoBehaviour, IZoneListButton, IDeletable, IDuplicatable, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public DuplicatableType DuplicatableType { get; set; }
    public IDeletable deletable { get; set; }
    public IDuplicatable duplicatedObject { get; set; }
    public bool isSelected { get; set; }
    /// <summary>
    /// Set by AssignZoneAndButton, which also links the zone back to this row; selection, renaming
    /// and duplication dereference it.
    /// </summary>
    [HideInInspector] public Zone assignedZone;
    Button zoneButton;
    [HideInInspector] public RectTransform rectTransform;
    /// <summary>
    /// Stays null while the row is ungrouped; Select uses it to update the group's outline.
    /// </summary>
    public ZoneButtonGroup assignedGroup;

    public Button deleteZoneButton;
    [SerializeField] private Outline outline;
    public Button openChangeNamePanelButton;
    [SerializeField] private GameObject zoneNameChangePanel;
    [SerializeField] private TMP_InputField newZoneNameInput;
    public Button changeNameButton;
    public Button closeChangeNamePanel;

    public Button closeZoneButton;
    public Button removeGroupButton;
    public DraggableButton draggableButton;

    bool isDragging = false;
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI buttonText;

    Vector3 startPosition = Vector3.zero;

    private void Awake()
    {
        zoneButton = GetComponent<Button>();
        rectTransform = GetComponent<RectTransform>();
        startPosition = transform.position;
        DuplicatableType = DuplicatableType.MainObject;
        draggableButton = GetComponent<DraggableButton>();
        canvasGroup = GetComponent<CanvasGroup>();
        deletable = this;
    }

    private void OnEnable()
    {
        zoneButton.onClick.AddListener(Select);
        // Only sends a command when the zone belongs to a group, and passes the zone together with
        // its current group.
        removeGroupButton.onClick.AddListener(()=> { if (assignedZone.zoneButtonGroup != null) NewCommandManager.instance.AddCommand(new GroupZoneRemovingNewICommand(assignedZone, assignedZone.zoneButtonGroup)); });
        deleteZoneButton.onClick.AddListener(Delete);
        openChangeNamePanelButton.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(true));
        // Both listeners sit on the same button and run in the order they were added, so the new
        // name is applied before the panel closes.
        changeNameButton.onClick.AddListener(() => ChangeNameText(newZoneNameInput.text));
        changeNameButton.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(false));
        closeChangeNamePanel.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(false));
        newZoneNameInput.onValueChanged.AddListener(CheckInputIsEmpty);
    }

    private void OnDisable()
    {
        zoneButton.onClick.RemoveListener(Select);
        // The lambda listeners cannot be removed by reference, so these buttons are cleared
        // completely, including any listeners other code attached.
        removeGroupButton.onClick.RemoveAllListeners();
        deleteZoneButton.onClick.RemoveListener(Delete);
        changeNameButton.onClick.RemoveAllListeners();
        openChangeNamePanelButton.onClick.RemoveAllListeners();
        closeChangeNamePanel.onClick.RemoveAllListeners();
        newZoneNameInput.onValueChanged.RemoveListener(CheckInputIsEmpty);
    }

    public void SetOutlineActiveness(bool newValue)
    {
        isSelected = newValue;
        outline.enabled = newValue;
    }

    public void CloseAssignedZone()
    {
        if (assignedZone != null)
        {
            if (assignedZone.isClosed == false)
            {
                assignedZone.CloseZone();
            }
        }
        
        // The group re-checks whether its add-zone button is usable once the zone is closed.
        if (assignedZone.zoneButtonGroup != null)
        {
            assignedZone.zoneButtonGroup.CheckAddZoneButtonAvailability();
        }
        removeGroupButton.gameObject.SetActive(true);
    }

    public void SetGroup(ZoneButtonGroup group)
    {
        assignedGroup = group;
        // A grouped row leaves the duplicate selection and becomes a ChildObject, so duplication
        // is handled through its group.
        DuplicateManager.instance.RemoveSelectedDuplicatable(this, gameObject);
        DuplicatableType = DuplicatableType.ChildObject;
        // AddZoneToGroup calls this and then shows the button again, so the button ends up visible
        // for grouped rows.
        removeGroupButton.gameObject.SetActive(false);
    }

    public void RemoveGroup()
    {
        if (assignedGroup == null)
        {
            Debug.LogError("There is no group to remove!!");
            return;
        }

        // Runs while assignedGroup is still set; RemoveZoneFromGroup has already taken the zone
        // out of the group's list.
        assignedGroup.UpdateGroupHeight();
        DuplicateManager.instance.RemoveSelectedDuplicatable(this, gameObject);
        DuplicatableType = DuplicatableType.MainObject;
        removeGroupButton.gameObject.SetActive(false);
        assignedGroup = null;
    }

    public void AssignZoneAndButton(Zone newZone)
    {
        assignedZone = newZone;
        newZone.zoneButton = this;
    }

    public void Delete()
    {
        NewCommandManager.instance.AddCommand(new ZoneButtonDeletionNewICommand(assignedZone, this));
    }

    public void DeleteWithoutCommand()
    {
        if (assignedZone!=null)
        {
            if(assignedZone.zoneButtonGroup != null)
            {
                // The zone leaves the group's list before the height update, so the recomputed
                // height leaves this row out.
                assignedZone.zoneButtonGroup.zones.Remove(assignedZone);
                assignedZone.zoneButtonGroup.UpdateGroupHeight();
            }

            assignedZone.Delete();
            DuplicateManager.instance.RemoveSelectedDuplicatable(this, gameObject);
        }
    }

    public void Restore()
    {
        if(assignedZone != null)
        {
            assignedZone.Restore();
            if (assignedZone.zoneButtonGroup != null)
            {
                assignedZone.zoneButtonGroup.zones.Add(assignedZone);
                // ShowOrHideGroupedZones inverts isShowing, so setting it to false first forces
                // the group open.
                assignedZone.zoneButtonGroup.isShowing = false;
                assignedZone.zoneButtonGroup.ShowOrHideGroupedZones();
                assignedZone.zoneButtonGroup.UpdateGroupHeight();
                assignedZone.zoneButtonGroup.CheckAddZoneButtonAvailability();
            }
        }
    }

    /// <summary>
    /// Destroys the row but does not delete the zone; the manager's entry is only removed when the
    /// zone is grouped.
    /// </summary>
    public void DeleteWithoutZone()
    {
        if (assignedZone != null)
        {
            if (assignedZone.zoneButtonGroup != null)
            {
                assignedZone.zoneButtonGroup.zones.Remove(assignedZone);
                assignedZone.zoneButtonGroup.UpdateGroupHeight();
                ZoneButtonManager.instance.createdZoneButtons.Remove(assignedZone);
            }
        }
        Destroy(gameObject);
    }

    public void Select()
    {
        // Selection is blocked while a zone is being drawn.
        if (ZoneManager.instance.CheckIsDrawingOrNot())
        {
            Debug.LogError("Assigned zone is null");
            return;
        }

        // Toggles selection: an unselected zone is selected and outlined, and a selected one is
        // deselected.
        if (!assignedZone.isSelected)
        {
            assignedZone.Select();
            SetOutlineActiveness(true);

            if (assignedGroup != null)
            {
                assignedGroup.SelectVisuallyWithoutAddingDuplicatable();
            }
        }
        else
        {
            assignedZone.DeSelect();
            SetOutlineActiveness(false);

            if (assignedGroup != null)
            {
                // The group loses its outline only after its last selected zone is deselected.
                if(assignedGroup.IsAllDeselected())
                assignedGroup.Deselect();
            }
        }
    }

    public void Duplicate()
    {
        assignedZone.Duplicate();

    }

    public void CheckInputIsEmpty(string input)
    {
        // Only a truly empty string disables the button; whitespace still enables renaming.
        if (input == string.Empty)
        {
            changeNameButton.interactable = false;
        }
        else
        {
            changeNameButton.interactable = true;
        }
    }

    public void ChangeNameText(string zoneName)
    {
        buttonText.text = zoneName;
        // Updates both the visible label and the zone's stored name.
        assignedZone.zoneName = zoneName;
    }

    #region Not Necessary
    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
    #endregion

}
