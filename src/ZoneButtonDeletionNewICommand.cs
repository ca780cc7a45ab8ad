/*
 * Deletes one zone as an undoable step. It takes the zone out of its group, updates the group
 * height, calls CheckAddZoneButtonAvailability, deletes the zone and drops its button from the
 * duplicate selection; Undo restores the button.
 */
using UnityEngine;

public class ZoneButtonDeletionNewICommand : NewICommand
{
    Zone assignedZone;
    ZoneButton deletedButton;
    public ZoneButtonDeletionNewICommand(Zone assignedZone, ZoneButton deletedButton)
    {
        this.assignedZone = assignedZone;
        this.deletedButton = deletedButton;
    }
    public void Execute()
    {
        // A null zone makes Execute do nothing.
        if (assignedZone != null)
        {
            if (assignedZone.zoneButtonGroup != null)
            {
                assignedZone.zoneButtonGroup.zones.Remove(assignedZone);
                assignedZone.zoneButtonGroup.UpdateGroupHeight();
                assignedZone.zoneButtonGroup.CheckAddZoneButtonAvailability();
            }
            assignedZone.Delete();
            SingletonMonoBehaviour<DuplicateManager>.instance.RemoveSelectedDuplicatable(deletedButton, deletedButton.gameObject);
        }
    }

    public void Undo()
    {
        deletedButton.Restore();
    }

    public void Redo()
    {
        Execute();
    }
}
