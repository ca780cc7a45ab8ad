/*
 * Deletes several objects as one undo entry. It holds a DeleteObjectCommand for each target and
 * forwards Execute, Undo and Redo to all of them in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaDex
{
    public class MultipleDeleteObjectCommand : NewICommand
    {
        private int index; 
        private List<GameObject> objectsToDelete = new List<GameObject>();
        private List<ProductListButton> targetButtons = new List<ProductListButton>();
        private List<DeleteObjectCommand> commands = new List<DeleteObjectCommand>();
        public MultipleDeleteObjectCommand(List<GameObject> targets)
        {
            objectsToDelete = targets;
        }
        /// <summary>
        /// The per-object commands are built here, pairing objects and buttons by index, so
        /// targetButtons needs at least as many entries as targets; a null entry sends that object
        /// down the edit-mode-only path of DeleteObjectCommand.
        /// </summary>
        public MultipleDeleteObjectCommand(List<GameObject> target , List<ProductListButton> targetButtons)
        {
            objectsToDelete = target;
            this.targetButtons = targetButtons;
            index = 0;
            foreach(GameObject g in objectsToDelete)
            {
                commands.Add(new DeleteObjectCommand(g , this.targetButtons[index]));
                index++;
            }
           
        }

        public void Execute()
        {
            foreach (DeleteObjectCommand command in commands)
            {
                command.Execute();
            }
        }
        public void Undo()
        {
            foreach (DeleteObjectCommand command in commands)
            {
                command.Undo();
            }
        }
        public void Redo()
        {
            foreach (DeleteObjectCommand command in commands)
            {
                command.Execute();
            }

        }

    }
}
