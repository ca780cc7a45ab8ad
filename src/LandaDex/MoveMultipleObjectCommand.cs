/*
 * Groups the moves of several objects into one undo entry by wrapping one MoveSingleObjectCommand
 * per target.
 */
using System.Collections.Generic;
using UnityEngine;
namespace LandaDex
{
    public class MoveMultipleObjectCommand : NewICommand
    {
        private List<GameObject> _objectsToMove;
        private List<Vector3> _prePositions;
        private List<Vector3> _afterPositions = new List<Vector3>();
        private List<MoveSingleObjectCommand> _commands = new List<MoveSingleObjectCommand>();

        /// <summary>
        /// prePositions is paired with targets by index and must hold at least as many entries as
        /// there are targets, or Execute throws ArgumentOutOfRangeException.
        /// </summary>
        public MoveMultipleObjectCommand(List<GameObject> targets , List<Vector3> prePositions)
        {
            _objectsToMove = targets;
            _prePositions = prePositions;
        }
        public void Execute()
        {
            int index = 0;
            foreach (GameObject target in _objectsToMove)
            {
                MoveSingleObjectCommand command = new MoveSingleObjectCommand(_prePositions[index], target);
                _commands.Add(command);
                index++;
            }
        }
        /// <summary>
        /// Undo and Redo run the stored per-object commands in the order Execute created them.
        /// </summary>
        public void Undo()
        {
            foreach (MoveSingleObjectCommand command in _commands)
            {
                command.Undo();
            }
        }
        public void Redo()
        {
            foreach (MoveSingleObjectCommand command in _commands)
            {
                command.Redo();
            }
        }

    }
}
