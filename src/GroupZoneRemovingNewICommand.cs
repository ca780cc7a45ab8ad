/*
 * Removes one zone from one group as an undoable step; Undo adds it back to the same group, and
 * Redo repeats the removal.
 */
using UnityEngine;


public class GroupZoneRemovingNewICommand : NewICommand
{
    Zone addedZone;
    ZoneButtonGroup addedGroup;
    public GroupZoneRemovingNewICommand(Zone addedZone, ZoneButtonGroup addedGroup)
    {
        this.addedZone = addedZone;
        this.addedGroup = addedGroup;
    }
    public void Execute()
    {
        addedGroup.RemoveZoneFromGroup(addedZone);
    }

    public void Undo()
    {
        addedGroup.AddZoneToGroup(addedZone);
    }

    public void Redo()
    {
        Execute();
    }
}
