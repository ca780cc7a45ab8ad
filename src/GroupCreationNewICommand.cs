/*
 * Undoable command that registers a new zone button group with the manager, can fill it with the
 * currently selected zones, and can remove and restore it. Execute must run first, because Undo
 * and Redo work on the group and zone list it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GroupCreationNewICommand : NewICommand
{
    private ZoneGroupManager _manager;
    private GameObject groupButtonObject;
    private bool createWithSelectedZones;

    /// <summary>
    /// Snapshot of the group's zones taken in Execute; Redo re-adds exactly these, and it stays
    /// empty when the group is made without selected zones.
    /// </summary>
    private List<Zone> groupZones = new List<Zone>();

    public GroupCreationNewICommand(ZoneGroupManager manager, GameObject groupButtonObject, bool createWithSelectedZones)
    {
        _manager = manager;
        this.groupButtonObject = groupButtonObject;
        this.createWithSelectedZones = createWithSelectedZones;
    }

    ZoneButtonGroup createdGroup;

    public void Execute()
    {
        // Count is read before the Add below, so the name and ID match the new index: with two
        // groups already registered this becomes Group2 with ID 2.
        groupButtonObject.name = "Group" + _manager.zoneButtonGroups.Count.ToString();
        createdGroup = groupButtonObject.GetComponentInChildren<ZoneButtonGroup>();
        createdGroup.groupID = _manager.zoneButtonGroups.Count;
        
        // This line of code fixed group displacement issue when switching decks
        groupButtonObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
        
        _manager.zoneButtonGroups.Add(createdGroup);

        if (createWithSelectedZones)
        {
            _manager.AddSelectedZonesToZoneGroup(createdGroup);
            groupZones = createdGroup.zones.ToList();
            
        }

        createdGroup.CheckAddZoneButtonAvailability();
        Debug.Log("execute count: " + groupZones.Count);
        createdGroup.Deselect();
    }

    public void Undo()
    {
        if (createWithSelectedZones)
        {
            SingletonMonoBehaviour<ZoneGroupManager>.instance.RemoveZonesFromZoneGroup(createdGroup);
        }
        createdGroup.DeleteWithoutCommand();
        createdGroup.CheckAddZoneButtonAvailability();
    }

    public void Redo()
    {
        Debug.Log("Redo count: " + groupZones.Count);
        
        createdGroup.groupParent.gameObject.SetActive(true);
        if (createWithSelectedZones)
        {
            SingletonMonoBehaviour<ZoneGroupManager>.instance.AddGivenZonesToZoneGroup(createdGroup, groupZones);
        }
        createdGroup.Restore();
        createdGroup.CheckAddZoneButtonAvailability();
    }
}
