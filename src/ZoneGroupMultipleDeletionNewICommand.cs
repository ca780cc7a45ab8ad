/*
 * Deletes several zone groups and their zones in one undoable step, as used by the Delete key;
 * Undo restores each group in array order.
 */
using System.Collections.Generic;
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
            // Unlike the single-group command, this iterates zones directly, deletes each with
            // Delete, and leaves zoneButtonGroupDic untouched.
            foreach (var item in deletedGroup.zones)
            {
                item.Delete();
            }
        }
        deletedGroup.Deselect();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroups.Remove(deletedGroup);
        deletedGroup.UpdateGroupHeight();
        // Only deactivates the parent object, so the same group instance is still there for
        // Restore.
        deletedGroup.transform.parent.gameObject.SetActive(false);
        SingletonMonoBehaviour<ZoneGroupManager>.instance.selectedZoneGroups.Remove(deletedGroup);
    }
}
