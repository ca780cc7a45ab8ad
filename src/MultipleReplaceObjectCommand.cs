/*
 * Bundles several ReplaceObjectCommand instances so that one history entry swaps them all;
 * Execute, Undo and Redo each forward to every child in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultipleReplaceObjectCommand : NewICommand
{
    List<ReplaceObjectCommand> replaceObjectCommands = new List<ReplaceObjectCommand>();

    /// <summary>
    /// Keeps the caller's list itself, so later changes to that list change what this command
    /// replays.
    /// </summary>
    public MultipleReplaceObjectCommand(List<ReplaceObjectCommand> replaceObjectCommands)
    {
        this.replaceObjectCommands = replaceObjectCommands;
    }

    public void Execute()
    {

        foreach (ReplaceObjectCommand replaceObjectCommand in replaceObjectCommands)
        {
            replaceObjectCommand.Execute();
        }
    }

    public void Undo()
    {
        foreach (ReplaceObjectCommand replaceObjectCommand in replaceObjectCommands)
        {
            replaceObjectCommand.Undo();
        }
    }

    public void Redo()
    {
        foreach (ReplaceObjectCommand replaceObjectCommand in replaceObjectCommands)
        {
            replaceObjectCommand.Redo();
        }
    }
}
