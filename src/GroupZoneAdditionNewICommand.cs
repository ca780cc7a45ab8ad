/*
 * Adds one zone to one group as an undoable step; Undo removes that zone from the same group, and
 * Redo repeats Execute.
 */
using UnityEngine;


public class GroupZoneAdditionNewICommand : NewICommand
{
    Zone addedZone;
    ZoneButtonGroup addedGroup;
    public GroupZoneAdditionNewICommand(Zone addedZone, ZoneButtonGroup addedGroup)
    {
        this.addedZone = addedZone;
        this.addedGroup = addedGroup;
    }
    public void Execute()
    {
        addedGroup.AddZoneToGroup(addedZone);
    }

    public void Undo()
    {
        addedGroup.RemoveZoneFromGroup(addedZone);
    }

    public void Redo()
    {
        Execute();
    }
}
