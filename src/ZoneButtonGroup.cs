/*
 * Shows a collapsible group row in the zone list that holds a list of Zones, whose ZoneButton rows
 * are moved under groupParent. AddZoneToGroup and RemoveZoneFromGroup keep three things in step:
 * the zones list, each zone's zoneButtonGroup, and each button's assignedGroup. After each change
 * they recompute the container height. UpdateGroupHeight and ShowOrHideGroupedZones turn off the
 * parent VerticalLayoutGroup while they resize and turn it back on afterwards. Selecting the group
 * selects or deselects all member zones together and registers the group with ZoneGroupManager and
 * DuplicateManager. Delete sends a command, while DeleteWithoutCommand and Restore hide or
 * reactivate the group directly.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZoneButtonGroup : MonoBehaviour, IZoneListButton, IDuplicatable, IDeletable ,IDropHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    #region Variables
    public bool isSelected { get; set; }
    public List<Zone> zones;
    public TextMeshProUGUI groupButtonText;
    public TextMeshProUGUI showOrHideText;
    [SerializeField] public Transform groupParent;
    /// <summary>
    /// ShowOrHideGroupedZones inverts this flag, so callers set it to false first to force the
    /// group open.
    /// </summary>
    public bool isShowing = true;
    /// <summary>
    /// Holds the container's starting size, taken in Awake, and is used as the collapsed size.
    /// </summary>
    Vector2 hideHeight = Vector2.zero;
    public DuplicatableType type;
    public DuplicatableType DuplicatableType { get; set; }
    public IDeletable deletable { get; set; }
    public IDuplicatable duplicatedObject { get; set; }

    [SerializeField] private Button groupButton;
    [SerializeField] private Button deleteGroupButton;
    [SerializeField] private Button showOrHideButton;
    [SerializeField] private Button addZoneButton;
    [SerializeField] private Outline outline;
    [SerializeField] private Transform zoneButtonGroupTransform;
    public int groupID;
    public string groupName;

    public Button openChangeNamePanelButton;
    [SerializeField] private GameObject zoneNameChangePanel;
    [SerializeField] private TMP_InputField newZoneNameInput;
    public Button changeNameButton;
    public Button closeChangeNamePanel;

    public GameObject groupDragArea;
    public VerticalLayoutGroup parentVerticalLayoutGroup;


    RectTransform zoneButtonGroupRectTransform;
    RectTransform rectTransform;

    Vector3 startPosition;

    bool isDragging = false;
    #endregion

    private void Awake()
    {
        zoneButtonGroupRectTransform = zoneButtonGroupTransform.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        hideHeight = zoneButtonGroupRectTransform.sizeDelta;
        // The layout group sits on the container's parent, which is the one turned off during
        // manual resizing.
        parentVerticalLayoutGroup = zoneButtonGroupTransform.parent.gameObject.GetComponent<VerticalLayoutGroup>();
        DuplicatableType = DuplicatableType.MainObject;
        type = DuplicatableType.MainObject;
        deletable = this;
    }

    public void SetOutlineActiveness(bool newValue)
    {
        isSelected = newValue;
        outline.enabled = newValue;
    }

    private void OnEnable()
    {
        addZoneButton.onClick.AddListener(CreateZoneInGroup);
        showOrHideButton.onClick.AddListener(ShowOrHideGroupedZones);
        groupButton.onClick.AddListener(Select);
        deleteGroupButton.onClick.AddListener(Delete);
        openChangeNamePanelButton.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(true));
        changeNameButton.onClick.AddListener(() => ChangeName(newZoneNameInput.text));
        changeNameButton.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(false));
        closeChangeNamePanel.onClick.AddListener(() => zoneNameChangePanel.gameObject.SetActive(false));
        newZoneNameInput.onValueChanged.AddListener(CheckInputIsEmpty);
        // Reads the current drawing state each time the group becomes active.
        CheckAddZoneButtonAvailability();
    }

    private void OnDisable()
    {
        addZoneButton.onClick.RemoveListener(CreateZoneInGroup);
        showOrHideButton.onClick.RemoveListener(ShowOrHideGroupedZones);
        groupButton.onClick.RemoveListener(Select);
        deleteGroupButton.onClick.RemoveListener(Delete);
        changeNameButton.onClick.RemoveAllListeners();
        openChangeNamePanelButton.onClick.RemoveAllListeners();
        closeChangeNamePanel.onClick.RemoveAllListeners();
        newZoneNameInput.onValueChanged.RemoveListener(CheckInputIsEmpty);
    }

    public void CreateZoneInGroup()
    {
        // After the new zone is created, the group is forced open and the add button state is
        // checked again.
        ZoneManager.instance.CreateZoneWithGroup(this);
        CheckShowOrHideButtonActiveness();
        isShowing = false;
        ShowOrHideGroupedZones();
        CheckAddZoneButtonAvailability();
    }

    public void AddZoneToGroup(Zone zone)
    {
        // A zone already in the list is not added twice, but the rest of the setup still runs.
        if (!zones.Contains(zone))
        {
            zones.Add(zone);
        }
        isShowing = false;

        zone.zoneButtonGroup = this;
        zone.zoneButton.SetGroup(this);
        zone.zoneButton.transform.SetParent(groupParent);
        // Makes the dragged row return under this group when a drag ends.
        zone.zoneButton.draggableButton.parentAfterDrag = groupParent;
        CheckShowOrHideButtonActiveness();
        UpdateGroupHeight();
        CheckAddZoneButtonAvailability();
        if (zone.isClosed == false)
        {
            // Unclosed zones get a close button, and ZoneButton.CloseAssignedZone uses that to
            // finish them.
            zone.zoneButton.closeZoneButton.gameObject.SetActive(true);
        }

        zone.zoneButton.removeGroupButton.gameObject.SetActive(true);
        ShowOrHideGroupedZones();
        zone.CheckZoneGroupSelection();
    }

    public void UpdateGroupHeight()
    {
        parentVerticalLayoutGroup.enabled = false;

        // Example: three rows of sizeDelta (200,40) and a header of (200,50) give y = 120 + 50 =
        // 170, plus 10*3 spacing, so the height is 200 and the width is kept.
        if (isShowing)
        {
            Vector2 newHeight = Vector2.zero;
            foreach (Zone zone in zones)
            {
                newHeight += zone.zoneButton.rectTransform.sizeDelta;
            }
            newHeight += rectTransform.sizeDelta;
            zoneButtonGroupRectTransform.sizeDelta = new Vector2(zoneButtonGroupRectTransform.sizeDelta.x, newHeight.y + (10 * zones.Count));
        }
        else
        {
            // When collapsed, the container takes the header's full sizeDelta.
            zoneButtonGroupRectTransform.sizeDelta = rectTransform.sizeDelta;
        }

        CheckShowOrHideButtonActiveness();
        parentVerticalLayoutGroup.enabled = true;
    }

    public void RemoveZoneFromGroup(Zone zone)
    {
        if(zones.Contains(zone))
        {
            zones.Remove(zone);
            // The selection check runs after the zone leaves the list but before its group link is
            // cleared.
            zone.CheckZoneGroupSelection();
            zone.zoneButtonGroup = null;
            zone.zoneButton.RemoveGroup();
            // The row moves to the group's grandparent and becomes its first child, at the top of
            // the list.
            zone.zoneButton.transform.SetParent(transform.parent.parent);
            zone.zoneButton.transform.SetAsFirstSibling();
            UpdateGroupHeight();
            CheckShowOrHideButtonActiveness();
        }
    }

    public void ShowOrHideGroupedZones()
    {
        parentVerticalLayoutGroup.enabled = false;

        // Opening shows the rows and sets the container to header size; the final
        // UpdateGroupHeight below then expands it with isShowing now true.
        if (!isShowing)
        {
            groupParent.gameObject.SetActive(true);
            UpdateGroupHeight();
            showOrHideText.text = "-";
        }
        else
        {
            // Closing applies hideHeight, but the final UpdateGroupHeight runs with isShowing
            // false, so the container ends at the header's sizeDelta.
            groupParent.gameObject.SetActive(false);
            zoneButtonGroupRectTransform.sizeDelta = hideHeight;
            showOrHideText.text = "+";
        }

        isShowing = !isShowing;
        UpdateGroupHeight();
        parentVerticalLayoutGroup.enabled = true;
    }

    public void OnDrop(PointerEventData eventData)
    {
    }

    #region Delete Conception

    public void Delete()
    {
        NewCommandManager.instance.AddCommand(new ZoneGroupDeletionNewICommand(this));
    }

    public void DeleteWithoutCommand()
    {
        if (zones.Count > 0)
        {
            // Loops over a copy, so changes to zones during deletion do not break the loop.
            foreach (Zone zone in zones.ToList())
            {
                zone.DeleteWithoutCommand();
            }
        }
        Deselect();
        ZoneGroupManager.instance.zoneButtonGroups.Remove(this);
        UpdateGroupHeight();
        // The parent is hidden rather than destroyed, so Restore can turn it back on.
        transform.parent.gameObject.SetActive(false);
    }

    public void Restore()
    {
        if (zones.Count > 0)
        {
            foreach (Zone zone in zones)
            {
                zone.Restore();
            }
        }
        ZoneGroupManager.instance.zoneButtonGroups.Add(this);
        transform.parent.gameObject.SetActive(true);
        UpdateGroupHeight();
    }

    #endregion

    public bool IsAllSelected()
    {
        int selectedCount = 0;
        foreach (Zone zone in zones)
        {
            if (zone.isSelected)
            {
                selectedCount++;
            }
        }

        // An empty group counts as all selected and also as all deselected; Select refuses empty
        // groups.
        return selectedCount == zones.Count;
    }

    public bool IsAllDeselected()
    {
        int selectedCount = 0;
        foreach (Zone zone in zones)
        {
            if (zone.isSelected)
            {
                selectedCount++;
            }
        }

        return selectedCount == 0;
    }

    public void Select()
    {
        if (zones.Count <= 0 || ZoneManager.instance.CheckIsDrawingOrNot())
        {
            Debug.LogError("Assigned zone is null");
            return;
        }

        // Example: with 2 of 3 zones selected, the third is selected; with all 3 selected, every
        // zone is deselected.
        bool isNeedToSelect = !IsAllSelected();

        foreach (Zone zone in zones)
        {
            if (isNeedToSelect)
            {
                if (!zone.isSelected)
                {
                    Debug.Log("Selected zone");
                    zone.Select();
                    if(!ZoneGroupManager.instance.selectedZoneGroups.Contains(this))
                    {
                        ZoneGroupManager.instance.selectedZoneGroups.Add(this);
                    }
                    SetOutlineActiveness(true);
                    DuplicateManager.instance.AddSelectedDuplicatable(this, gameObject);
                }
            }
            else
            {
                if (zone.isSelected)
                {
                    Debug.Log("Deselected zone");
                    zone.DeSelect();
                    ZoneGroupManager.instance.selectedZoneGroups.Remove(this);
                    DuplicateManager.instance.RemoveSelectedDuplicatable(this, gameObject);
                    SetOutlineActiveness(false);
                }
            }
            // Each member's row leaves the duplicate selection, so the group itself stays the
            // duplicatable.
            DuplicateManager.instance.RemoveSelectedDuplicatable(zone.zoneButton, zone.zoneButton.gameObject);
        }

        // Knot scale follows the camera's orthographic size, for example a size of 28 gives a
        // factor of 2.
        ScaleManager.instance.ScaleKnots(CameraViewController.instance.orthographicCam.m_Lens.OrthographicSize / 14);
    }

    public void Deselect()
    {
        // Only clears the group's own state; member zones keep their selection.
        DuplicateManager.instance.RemoveSelectedDuplicatable(this, gameObject);
        SetOutlineActiveness(false);
        ZoneGroupManager.instance.selectedZoneGroups.Remove(this);
    }

    public void SelectVisually()
    {
        SetOutlineActiveness(true);
        DuplicateManager.instance.AddSelectedDuplicatable(this, gameObject);
        isSelected = true;
    }

    /// <summary>
    /// ZoneButton.Select uses this to highlight the group without making it a duplicatable.
    /// </summary>
    public void SelectVisuallyWithoutAddingDuplicatable()
    {
        SetOutlineActiveness(true);
        isSelected = true;
    }

    public void Duplicate()
    {
        ZoneButtonGroup newGroup = ZoneGroupManager.instance.CreateGroupButtonWithoutAddingSelectedZones();
        newGroup.ChangeName(groupName);

        // Works on a snapshot ordered by descending priortyIndex; each copy is moved from whatever
        // group it landed in into the new group.
        foreach (Zone sourceZone in zones.ToArray().OrderByDescending(zone => zone.priortyIndex))
        {
            sourceZone.DeSelect();
            Zone newZone = sourceZone.DuplicateWithOutCommand();
            newZone.zoneButtonGroup.RemoveZoneFromGroup(newZone);
            newZone.zoneButtonGroup = newGroup;
            newGroup.AddZoneToGroup(newZone);

            // Removes the copy from the source group's list if it is still there, so only the new
            // group holds it.
            if (sourceZone.zoneButtonGroup.zones.Contains(newZone))
            {
                sourceZone.zoneButtonGroup.zones.Remove(newZone);
            }

            newZone.UpdateZoneBeziers();

            newZone.DeSelect();
            // The copy keeps the source's priority and name, and mesh render priority is
            // recalculated after each copy.
            newZone.priortyIndex = sourceZone.priortyIndex;
            newZone.zoneButton.ChangeNameText(sourceZone.zoneName);
            ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
        }

        // The source is deselected, the new group is selected and recorded as duplicatedObject,
        // and both groups are toggled.
        Deselect();
        newGroup.Select();
        duplicatedObject = newGroup;
        newGroup.ShowOrHideGroupedZones();
        ShowOrHideGroupedZones();
    }

    public void ChangeName(string newName)
    {
        groupName = newName;
        groupButtonText.text = groupName;
    }

    void CheckInputIsEmpty(string input)
    {
        if (input == string.Empty)
        {
            changeNameButton.interactable = false;
        }
        else
        {
            changeNameButton.interactable = true;
        }
    }

    public void SetActivenessOfDragArea(bool activeness)
    {
        groupDragArea.SetActive(activeness);
    }

    public void CheckAddZoneButtonAvailability()
    {
        // Zones cannot be added while one is being drawn.
        if (ZoneManager.instance.CheckIsDrawingOrNot())
        {
            addZoneButton.interactable = false;
        }
        else
        {
            addZoneButton.interactable = true;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void CheckShowOrHideButtonActiveness()
    {
        // The toggle is hidden when the group has no zones.
        if(zones.Count <= 0)
        {
            showOrHideButton.gameObject.SetActive(false);
        }
        else
        {
            showOrHideButton.gameObject.SetActive(true);
        }
    }
}
