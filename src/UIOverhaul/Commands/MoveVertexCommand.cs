/*
 * Records absolute old and new positions for one vertex index and writes one of them through
 * SetVertex, so undo and redo set a fixed value rather than applying an offset.
 */
using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>Command for moving a single vertex of a ground area.</summary>
    public class MoveVertexCommand : ICommand
    {
        private readonly GroundArea.GroundArea _area;
        /// <summary>
        /// Only the index is kept, so it must still refer to the same vertex whenever undo or redo
        /// runs.
        /// </summary>
        private readonly int _vertexIndex;
        private readonly Vector2 _oldPosition;
        private readonly Vector2 _newPosition;

        public MoveVertexCommand(GroundArea.GroundArea area, int vertexIndex, Vector2 oldPosition, Vector2 newPosition)
        {
            _area = area;
            _vertexIndex = vertexIndex;
            _oldPosition = oldPosition;
            _newPosition = newPosition;
        }

        public void Execute()
        {
            _area.SetVertex(_vertexIndex, _newPosition);
        }

        public void Undo()
        {
            _area.SetVertex(_vertexIndex, _oldPosition);
        }
    }
}
