/*
 * Groups the currently selected zones into a given group as one undoable step. It records the
 * zones that joined, so Redo can re-add exactly those zones.
 */
using System.Collections.Generic;

public class GroupSelectedZonesNewICommand : NewICommand
{
    ZoneGroupManager _manager;
    UnityEngine.GameObject groupButtonObject;
    ZoneButtonGroup createdGroup;
    List<Zone> groupZones = new List<Zone>();
    public GroupSelectedZonesNewICommand(ZoneGroupManager manager, ZoneButtonGroup createdGroup)
    {
        _manager = manager;
        this.createdGroup = createdGroup;
    }
    public void Execute()
    {
        // Execute works through the injected manager, while Undo and Redo call the
        // ZoneGroupManager singleton instance directly.
        _manager.AddSelectedZonesToZoneGroup(createdGroup);
        groupZones = createdGroup.zones;
    }
    public void Undo()
    {
        SingletonMonoBehaviour<ZoneGroupManager>.instance.RemoveZonesFromZoneGroup(createdGroup);
    }
    public void Redo()
    {
        // Redo re-adds the zones recorded by Execute, not whatever is selected when Redo runs.
        SingletonMonoBehaviour<ZoneGroupManager>.instance.AddGivenZonesToZoneGroup(createdGroup, groupZones);
    }
}
