/*
 * Tracks the zone groups shown in the zone button list. zoneButtonGroups holds them in creation
 * order, and zoneButtonGroupDic indexes the same groups by groupID. Groups are made from one
 * prefab under zoneButtonListParent, and a zone leaves any previous group before it joins a new
 * one. Bulk operations such as deleting, deselecting and checking add buttons loop over copies of
 * the lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZoneGroupManager : SingletonMonoBehaviour<ZoneGroupManager>
{
    #region Variables
    public List<ZoneButtonGroup> zoneButtonGroups = new List<ZoneButtonGroup>();
    public Dictionary<int, ZoneButtonGroup> zoneButtonGroupDic = new Dictionary<int, ZoneButtonGroup>();
    public List<ZoneButtonGroup> selectedZoneGroups = new List<ZoneButtonGroup>();

    [SerializeField] private GameObject groupButtonPrefab;
    public Transform zoneButtonListParent;

    private RectTransform zoneButtonListParentRect;
    #endregion

    private void Start()
    {
        zoneButtonListParentRect = zoneButtonListParent.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Only creates and names the group object; the rest of the setup is left to
    /// GroupCreationNewICommand, which gets this manager, the new object and a true flag through
    /// NewCommandManager.
    /// </summary>
    public void CreateGroupButton()
    {
        GameObject newZoneButtonGroup = Instantiate(groupButtonPrefab, zoneButtonListParent);
        newZoneButtonGroup.name = "Group";

        NewCommandManager.instance.AddCommand(new GroupCreationNewICommand(this, newZoneButtonGroup, true));
    }

    /// <summary>
    /// Picks the first free ID starting from the group count. With groups holding IDs 0 and 2, the
    /// count is 2, ID 2 is taken, so the new group gets 3. The top-centre pivot is set before the
    /// group is registered in both collections.
    /// </summary>
    public ZoneButtonGroup CreateGroupButtonWithoutAddingSelectedZones()
    {
        GameObject newZoneButtonGroup = Instantiate(groupButtonPrefab, zoneButtonListParent);
        newZoneButtonGroup.name = "Group" + zoneButtonGroups.Count.ToString();

        ZoneButtonGroup zoneButtonGroup = newZoneButtonGroup.GetComponentInChildren<ZoneButtonGroup>();
        int newGroupID = zoneButtonGroups.Count;
        while (zoneButtonGroupDic.ContainsKey(newGroupID))
        {
            newGroupID++;
        }
        zoneButtonGroup.groupID = newGroupID;
        newZoneButtonGroup.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
        zoneButtonGroupDic[zoneButtonGroup.groupID] = zoneButtonGroup;
        zoneButtonGroups.Add(zoneButtonGroup);

        return zoneButtonGroup;
    }
    /// <summary>
    /// Uses the caller's ID with no search for a free one. The dictionary indexer replaces any
    /// group stored under that ID, while the list still gets the new group appended.
    /// </summary>
    public void CreateZoneGroupWithIndex(int groupID)
    {
        GameObject newZoneButtonGroup = Instantiate(groupButtonPrefab, zoneButtonListParent);
        newZoneButtonGroup.name = "Group" + zoneButtonGroups.Count.ToString();

        ZoneButtonGroup zoneButtonGroup = newZoneButtonGroup.GetComponentInChildren<ZoneButtonGroup>();
        zoneButtonGroup.groupID = groupID;
        newZoneButtonGroup.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
        zoneButtonGroupDic[groupID] = zoneButtonGroup;
        zoneButtonGroups.Add(zoneButtonGroup);
    }


    #region Zone - Group Interactions

    // Called when the plus button on the zone button is pressed to add the selected zones
    public void AddSelectedZonesToZoneGroup(ZoneButtonGroup zoneGroup)
    {
        // Skipped when nothing is selected or the target group is itself selected. The selected
        // zones are copied first, so the loop is unaffected if DeSelect changes ZoneManager's
        // selection.
        if (ZoneManager.instance.selectedZones.Count > 0 && !zoneGroup.isSelected)
        {
            foreach (Zone zone in ZoneManager.instance.selectedZones.ToArray())
            {
                if (!zoneGroup.zones.Contains(zone))
                {
                    // Zones already in the target are skipped, and a zone in another group is
                    // removed from it first.
                    if(zone.zoneButtonGroup != null && zone.zoneButtonGroup != zoneGroup)
                    {
                        zone.zoneButtonGroup.RemoveZoneFromGroup(zone);
                    }
                    // Goes through NewCommandManager, unlike AddGivenZonesToZoneGroup, which adds
                    // directly and does not check whether the group is selected.
                    NewCommandManager.instance.AddCommand(new GroupZoneAdditionNewICommand(zone, zoneGroup));
                    zone.DeSelect();
                }
            }
        }
    }

    public void AddGivenZonesToZoneGroup(ZoneButtonGroup zoneGroup, List<Zone> zones)
    {
        if (zones.Count > 0)
        {          
            foreach (Zone zone in zones)
            {
                if (!zoneGroup.zones.Contains(zone))
                {
                    if (zone.zoneButtonGroup != null && zone.zoneButtonGroup != zoneGroup)
                    {
                        zone.zoneButtonGroup.RemoveZoneFromGroup(zone);
                    }
                    zoneGroup.AddZoneToGroup(zone);
                    zone.DeSelect();
                }
            }
        }
    }

    #endregion

    public void RemoveZonesFromZoneGroup(ZoneButtonGroup zoneGroup)
    {
        if(zoneGroup.zones != null && zoneGroup.zones.Count > 0)
        {
            // Loops over a copy because RemoveZoneFromGroup is called on the same group whose
            // zones list is being walked.
            foreach (Zone zone in zoneGroup.zones.ToList())
            {
                zoneGroup.RemoveZoneFromGroup(zone);
            }
        }
    }

    public void SetActivenessOfAllGroupDragAreas(bool active)
    {
        foreach(ZoneButtonGroup zoneGroup in zoneButtonGroups)
        {
            zoneGroup.SetActivenessOfDragArea(active);
        }
    }

    public void DeleteAllZoneGroups()
    {
        if(zoneButtonGroups.Count <= 0)
        {
            return;
        }
        // Loops over a copy, so the loop does not enumerate zoneButtonGroups itself while each
        // Delete runs.
        foreach (ZoneButtonGroup zoneButtonGroup in zoneButtonGroups.ToList())
        {
            zoneButtonGroup.Delete();
        }
    }

    public void DeselectAllGroups()
    {
        if(selectedZoneGroups.Count <= 0)
        {
            return;
        }
        

        foreach (ZoneButtonGroup group in selectedZoneGroups.ToList())
        {
            group.Deselect();  
        }
    }

    public void CheckAllGroupsForAddZoneButtonActiveness()
    {
        if(zoneButtonGroups.Count <= 0)
        {
            return;
        }
        foreach (ZoneButtonGroup group in zoneButtonGroups.ToList())
        {
            group.CheckAddZoneButtonAvailability();
        }
    }

}
