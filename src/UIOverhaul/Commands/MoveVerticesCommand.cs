using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// A single undoable operation covering every vertex of one area moved by
    /// one drag gesture (one drag = one Ctrl+Z). The index and position
    /// arrays are parallel.
    /// </summary>
    public class MoveVerticesCommand : ICommand
    {
        private readonly GroundArea.GroundArea _area;
        private readonly int[] _indices;
        private readonly Vector2[] _oldPositions;
        private readonly Vector2[] _newPositions;

        public MoveVerticesCommand(GroundArea.GroundArea area, int[] indices, Vector2[] oldPositions, Vector2[] newPositions)
        {
            _area = area;
            _indices = indices;
            _oldPositions = oldPositions;
            _newPositions = newPositions;
        }

        public void Execute()
        {
            for (int i = 0; i < _indices.Length; i++)
                _area.SetVertex(_indices[i], _newPositions[i]);
        }

        public void Undo()
        {
            for (int i = 0; i < _indices.Length; i++)
                _area.SetVertex(_indices[i], _oldPositions[i]);
        }
    }
}
