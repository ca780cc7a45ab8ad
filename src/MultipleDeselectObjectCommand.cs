/*
 * Groups one DeselectObjectCommand per object so that deselecting several objects is undone and
 * redone as a single step; each operation is forwarded to the child commands in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultipleDeselectObjectCommand : NewICommand
{
    List<GameObject> deselectedGameObjects = new List<GameObject>();

    List<DeselectObjectCommand> commands = new List<DeselectObjectCommand>();
    /// <summary>
    /// The list is kept by reference, and the child commands are built once here from the objects
    /// it holds at construction.
    /// </summary>
    public MultipleDeselectObjectCommand(List<GameObject> target)
    {
        this.deselectedGameObjects = target;

        foreach (GameObject gameObject in this.deselectedGameObjects)
        {
            DeselectObjectCommand command = new DeselectObjectCommand(gameObject);

            this.commands.Add(command);
        }

    }
    public void Execute()
    {
        foreach (DeselectObjectCommand command in this.commands)
        {
            command.Execute();
        }
    }

    public void Undo()
    {
        foreach (DeselectObjectCommand command in this.commands)
        {
            command.Undo();
        }
    }

    public void Redo()
    {
        foreach (DeselectObjectCommand command in this.commands)
        {
            command.Redo();
        }

    }


}
