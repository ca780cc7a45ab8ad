/*
 * Combines the moves of several knots into one undoable step by holding one
 * KnotMovementNewICommand per knot.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultipleKnotMovementNewICommand : NewICommand
{
    Vector3 difference;
    List<ZoneKnot> movedKnots = new List<ZoneKnot>();
    List<Vector3> startPositions = new List<Vector3>();
    List<KnotMovementNewICommand> movementCommands = new List<KnotMovementNewICommand>();

    public MultipleKnotMovementNewICommand(List<Vector3> startPositions, List<ZoneKnot> movedKnots, Vector3 commandStartPos, Vector3 gizmoCurrentPos)
    {
        this.startPositions = startPositions;
        this.movedKnots = movedKnots;
        // difference is commandStartPos minus gizmoCurrentPos and is added to every knot's start
        // position when the per-knot commands are built.
        difference = commandStartPos - gizmoCurrentPos;
    }
    public void Execute()
    {
        int i = 0;
        foreach (var knot in movedKnots)
        {
            // The per-knot commands are only created, not executed; startPositions must follow the
            // order of movedKnots and have at least as many entries.
            KnotMovementNewICommand currentCommand = new KnotMovementNewICommand(startPositions[i] + difference, knot.assignedZone, knot);
            movementCommands.Add(currentCommand);
            i++;
        }
    }

    public void Undo()
    {
        foreach (var item in movementCommands)
        {
            item.Undo();
        }
    }

    /// <summary>
    /// Redo calls each command's Redo rather than Execute, so the list is not extended again.
    /// </summary>
    public void Redo()
    {
        foreach (var item in movementCommands)
        {
            item.Redo();
        }
    }
}
