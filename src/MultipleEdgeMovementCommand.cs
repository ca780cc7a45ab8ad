/*
 * Combines the moves of several edges into one undoable step by holding one
 * EdgeMovementNewICommand per edge.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultipleEdgeMovementCommand : NewICommand
{
    Vector3 commandStartPosition;
    Vector3 gizmoPosition;

    List<ZoneEdge> movedEdges = new List<ZoneEdge>();
    List<EdgeMovementNewICommand> movementCommands = new List<EdgeMovementNewICommand>();
    Dictionary<int, Vector3> intersectKnots = new Dictionary<int, Vector3>();
    public MultipleEdgeMovementCommand(Vector3 commandStartPosition, List<ZoneEdge> movedEdges, Vector3 gizmoCurrentPos, Dictionary<int, Vector3> intersectKnots)
    {
        this.commandStartPosition = commandStartPosition;
        this.movedEdges = movedEdges;
        gizmoPosition = gizmoCurrentPos;
        this.intersectKnots = intersectKnots;
    }
    public void Execute()
    {
        int i = 0;
        foreach (var edge in movedEdges)
        {
            // Every per-edge command gets the same start position, the same gizmo position and the
            // same intersect dictionary instance, so all edges shift by the same offset.
            EdgeMovementNewICommand currentCommand = new EdgeMovementNewICommand(commandStartPosition, gizmoPosition, edge, intersectKnots);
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

    public void Redo()
    {
        // Undo and Redo run the per-edge commands in list order; Redo does not call Execute, so
        // the list is not extended again.
        foreach (var item in movementCommands)
        {
            item.Redo();
        }
    }
}
