/*
 * Deletes several zone groups and their zones in one undoable step, as used by the Delete key;
 * Undo restores each group in array order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZoneGroupMultipleDeletionNewICommand : NewICommand
{
    ZoneButtonGroup[] deletedGroups;
    public ZoneGroupMultipleDeletionNewICommand(ZoneButtonGroup[] groups)
    {
        deletedGroups = groups;
    }

    public void Execute()
    {
        foreach (var item in deletedGroups)
        {
            DeleteZoneGroup(item);
        }
    }

    public void Undo()
    {
        foreach (var item in deletedGroups)
        {
            item.Restore();
        }
    }

    public void Redo()
    {
        Execute();
    }

    private void DeleteZoneGroup(ZoneButtonGroup deletedGroup)
    {
        if (deletedGroup.zones.Count > 0)
        {
            // As in the single-group command: a copy is walked and the zones stay listed in the
            // group, so Restore brings them back with it.
            foreach (var item in deletedGroup.zones.ToList())
            {
                item.DeleteWithoutCommand();
            }
        }
        deletedGroup.Deselect();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroups.Remove(deletedGroup);
        SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroupDic.Remove(deletedGroup.groupID);
        deletedGroup.UpdateGroupHeight();
        // Only deactivates the parent object, so the same group instance is still there for
        // Restore.
        deletedGroup.transform.parent.gameObject.SetActive(false);
        SingletonMonoBehaviour<ZoneGroupManager>.instance.selectedZoneGroups.Remove(deletedGroup);
    }
}
