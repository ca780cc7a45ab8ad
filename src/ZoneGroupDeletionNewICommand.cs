/*
 * Deletes a zone group together with every zone in it and unregisters the group from the manager's
 * list, dictionary and selection. The group's parent object is deactivated, not destroyed, and
 * Undo calls the group's Restore.
 */
using System.Collections.Generic;
using System.Linq;
public class ZoneGroupDeletionNewICommand : NewICommand
{
    ZoneButtonGroup deletedGroup;
    public ZoneGroupDeletionNewICommand(ZoneButtonGroup group)
    {
        deletedGroup = group;
    }

    public void Execute()
    {
        if (deletedGroup.zones.Count > 0)
        {
            // The loop runs over a ToList copy, so it keeps working even if deleting a zone
            // changes deletedGroup.zones.
            foreach (var item in deletedGroup.zones.ToList())
            {
                item.DeleteWithoutCommand();
            }
        }
        deletedGroup.Deselect();
        SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroups.Remove(deletedGroup);
        SingletonMonoBehaviour<ZoneGroupManager>.instance.zoneButtonGroupDic.Remove(deletedGroup.groupID);
        deletedGroup.UpdateGroupHeight();
        // The parent object is hidden after UpdateGroupHeight has run on the emptied group.
        deletedGroup.transform.parent.gameObject.SetActive(false);
        SingletonMonoBehaviour<ZoneGroupManager>.instance.selectedZoneGroups.Remove(deletedGroup);
    }

    public void Undo()
    {
        deletedGroup.Restore();
    }

    public void Redo()
    {
        Execute();
    }
}
