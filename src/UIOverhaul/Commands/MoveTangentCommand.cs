/*
 * Holds absolute old and new positions for one handle of one bezier anchor, HandleOut when _isOut
 * is true and HandleIn otherwise, and writes one of them through SetBezierHandle.
 */
using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Undoable dragging of a bezier area control point's HandleIn or
    /// HandleOut.
    /// </summary>
    public class MoveTangentCommand : ICommand
    {
        private readonly GroundArea.GroundArea _area;
        private readonly int _anchorIndex;
        private readonly bool _isOut;
        private readonly Vector2 _oldPosition;
        private readonly Vector2 _newPosition;

        /// <summary>
        /// The anchor index must still address the same anchor when undo or redo runs, because only
        /// the index is kept.
        /// </summary>
        public MoveTangentCommand(GroundArea.GroundArea area, int anchorIndex, bool isOut, Vector2 oldPosition, Vector2 newPosition)
        {
            _area = area;
            _anchorIndex = anchorIndex;
            _isOut = isOut;
            _oldPosition = oldPosition;
            _newPosition = newPosition;
        }

        public void Execute()
        {
            _area.SetBezierHandle(_anchorIndex, _isOut, _newPosition);
        }

        public void Undo()
        {
            _area.SetBezierHandle(_anchorIndex, _isOut, _oldPosition);
        }
    }
}
