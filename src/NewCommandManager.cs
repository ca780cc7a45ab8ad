// The scene editor's undo history. AddCommand runs a command once and records it as one step; Ctrl+Z undoes
// the last step and Ctrl+Y (or Ctrl+Shift+Z) redoes it, in the orthographic (editing) view as the undo button.
using System.Collections.Generic;
using UnityEngine;

public class NewCommandManager : SingletonMonoBehaviour<NewCommandManager>
{
    private readonly Stack<NewICommand> undoCommands = new Stack<NewICommand>();
    private readonly Stack<NewICommand> redoCommands = new Stack<NewICommand>();
    private int executingDepth;

    public int UndoCount => undoCommands.Count;
    public int RedoCount => redoCommands.Count;

    private void Update()
    {
        if (Singleton<CameraViewController>.instance != null &&
            Singleton<CameraViewController>.instance.currentType != CameraMovementType.Orthographic)
        {
            return;
        }

        bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        if (control && (Input.GetKeyDown(KeyCode.Y) || (shift && Input.GetKeyDown(KeyCode.Z))))
        {
            Redo();
        }
        else if (control && Input.GetKeyDown(KeyCode.Z))
        {
            Undo();
        }
    }

    // A command added while another one executes (a group creation adds its zones through commands) is run
    // but not recorded: it is part of the outer step, whose Undo and Redo cover it.
    public void AddCommand(NewICommand command)
    {
        executingDepth++;
        try
        {
            command.Execute();
        }
        finally
        {
            executingDepth--;
        }

        if (executingDepth > 0)
        {
            return;
        }

        undoCommands.Push(command);
        redoCommands.Clear();
        RefreshUndoButton();
    }

    public void Undo()
    {
        if (undoCommands.Count <= 0)
        {
            return;
        }

        NewICommand command = undoCommands.Pop();
        command.Undo();
        redoCommands.Push(command);
        RefreshUndoButton();
    }

    public void Redo()
    {
        if (redoCommands.Count <= 0)
        {
            return;
        }

        NewICommand command = redoCommands.Pop();
        command.Redo();
        undoCommands.Push(command);
        RefreshUndoButton();
    }

    public void ResetCommands()
    {
        undoCommands.Clear();
        redoCommands.Clear();
        RefreshUndoButton();
    }

    private void RefreshUndoButton()
    {
        if (NewUIController.instance != null && Singleton<CameraViewController>.instance != null)
        {
            NewUIController.instance.SetUndoButtonActiveness();
        }
    }
}
