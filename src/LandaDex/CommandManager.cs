/*
 * Keeps an undo history of ICommand objects on a stack and handles keyboard shortcuts in the
 * orthographic camera view. AddCommand runs a command and then records it.
 * AddCommandWithoutExecuting records a command whose effect is already applied. UndoCommand pops
 * the newest entry and reverses it. After changes to the stack it asks NewUIController to refresh
 * the undo, delete and other functional buttons.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaDex
{

    public class CommandManager : SingletonMonoBehaviour<CommandManager>
    {

        /// <summary>
        /// Created in Start, so AddCommand, UndoCommand or ResetCommands called before Start would
        /// find it null.
        /// </summary>
        public Stack<ICommand> UserCommands;

        private void Start()
        {
            UserCommands = new Stack<ICommand> ();
        }
        #region shortCuts
        void Update()
        {
           
            // Shortcuts are read only while the camera is orthographic; in any other camera mode
            // Ctrl+Z and Delete do nothing here.
            if (Singleton<CameraViewController>.instance.currentType == CameraMovementType.Orthographic)
            {
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
                {
                    UndoCommand();
                }
                if(Input.GetKeyDown(KeyCode.Delete))
                {
                    ObjectDeleteCommander.Instance.InitilizeDeleteCommander();
                }
            }
           
        }
    #endregion shortCuts

        public void ResetCommands()
        {
            UserCommands.Clear();
            
            NewUIController.instance.SetUndoButtonActiveness();
            NewUIController.instance.CheckDeleteButtonActiveness();
        }

        public void UndoCommand()
        {
            if(UserCommands.Count <= 0)
            {
                NewUIController.instance.SetUndoButtonActiveness();
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                NewUIController.instance.CheckDeleteButtonActiveness();
                Debug.LogWarning("Can't Undo UserCommands Stack is empty");
                return;
            }

            ICommand lastCommand = UserCommands.Pop();
            lastCommand.Undo();
            // Buttons are refreshed only when this pop left the stack empty; while entries remain,
            // the undo button state is left as it is.
            if(UserCommands.Count <= 0)
            {
                NewUIController.instance.SetUndoButtonActiveness();
                NewUIController.instance.SetActivnessOfFunctionalButtons();
                NewUIController.instance.CheckDeleteButtonActiveness();
            }
            Debug.Log($"Command {lastCommand.GetType()} Undo");
        }

        public void AddCommand(ICommand command)
        {
            Debug.Log($"Command {command.GetType()} pushed");
            command.Execute();
            UserCommands.Push(command);
            NewUIController.instance.SetUndoButtonActiveness();
        }

        public void AddCommandWithoutExecuting(ICommand command)
        {
            Debug.Log($"Command {command.GetType()} pushed to stack");
            UserCommands.Push(command);
            NewUIController.instance.SetUndoButtonActiveness();
        }



    }
}
