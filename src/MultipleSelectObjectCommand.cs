/*
 * Groups one SelectObjectCommand per object so that a box selection is undone and redone as a
 * single step; each operation is forwarded to the children in list order.
 */
using System.Collections.Generic;
using UnityEngine;


public class MultipleSelectObjectCommand : NewICommand
{
    List<GameObject> selectedGameObjects = new List<GameObject>();

    List<SelectObjectCommand> commands = new List<SelectObjectCommand>();
    /// <summary>
    /// The child commands are built once, from the objects in the list at construction.
    /// </summary>
    public MultipleSelectObjectCommand(List<GameObject> target)
    {
        this.selectedGameObjects = target;

        foreach (GameObject gameObject in this.selectedGameObjects)
        {
            SelectObjectCommand command = new SelectObjectCommand(gameObject);

            this.commands.Add(command);
        }

    }
    public void Execute()
    {
        // Logs how many objects this selection covers before selecting them.
        Debug.Log("SelectedObjectCount: " + selectedGameObjects.Count);

        foreach (SelectObjectCommand command in this.commands)
        {
            command.Execute();
        }
    }
    public void Undo()
    {
        foreach (SelectObjectCommand command in this.commands)
        {
            command.Undo();
        }
    }

    public void Redo()
    {
        foreach (SelectObjectCommand command in this.commands)
        {
            command.Redo();
        }

    }


}
