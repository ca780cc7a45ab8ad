/*
 * Deletes several zones in one undoable step, as used by the Delete key. Each zone is removed from
 * its group and deleted, and Undo restores every zone's button in array order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZoneButtonMultipleDeletionNewICommand : NewICommand
{
    Zone[] deletedZones;
    public ZoneButtonMultipleDeletionNewICommand(Zone[] zones)
    {
        deletedZones = zones;
    }
    public void Execute()
    {
        foreach (var item in deletedZones)
        {
            DeleteZoneButton(item);
        }
    }

    public void Undo()
    {
        foreach (var item in deletedZones)
        {
            if (item != null)
                item.zoneButton.Restore();
        }
    }

    public void Redo()
    {
        // Redo reruns Execute over the same array.
        Execute();
    }
    void DeleteZoneButton(Zone assignedZone)
    {
        if (assignedZone != null)
        {
            // Unlike the single-zone command, this does not call CheckAddZoneButtonAvailability;
            // null entries are skipped by the check above.
            if (assignedZone.zoneButtonGroup != null)
            {
                assignedZone.zoneButtonGroup.zones.Remove(assignedZone);
                assignedZone.zoneButtonGroup.UpdateGroupHeight();
            }
            assignedZone.Delete();
            SingletonMonoBehaviour<DuplicateManager>.instance.RemoveSelectedDuplicatable(assignedZone.zoneButton, assignedZone.zoneButton.gameObject);
        }
    }
}
