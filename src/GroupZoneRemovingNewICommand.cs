/*
 * Removes one zone from one group as an undoable step; Undo adds it back to the same group, and
 * Redo repeats the removal.
 */
using UnityEngine;


public class GroupZoneRemovingNewICommand : NewICommand
{
    Zone removedZone;
    ZoneButtonGroup group;
    public GroupZoneRemovingNewICommand(Zone removedZone, ZoneButtonGroup group)
    {
        this.removedZone = removedZone;
        this.group = group;
    }
    public void Execute()
    {
        group.RemoveZoneFromGroup(removedZone);
    }

    public void Undo()
    {
        group.AddZoneToGroup(removedZone);
    }

    public void Redo()
    {
        Execute();
    }
}
