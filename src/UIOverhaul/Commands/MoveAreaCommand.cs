/*
 * Stores a delta rather than positions: with (2, -1), Execute translates the area by (2, -1) and
 * Undo by (-2, 1), so Undo only reverses the move itself.
 */
using UIOverhaul.GroundArea;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>Command for moving a whole ground area by a delta.</summary>
    public class MoveAreaCommand : ICommand
    {
        private readonly GroundArea.GroundArea _area;
        private readonly Vector2 _delta;

        public MoveAreaCommand(GroundArea.GroundArea area, Vector2 delta)
        {
            _area = area;
            _delta = delta;
        }

        public void Execute()
        {
            _area.TranslateAll(_delta);
        }

        public void Undo()
        {
            _area.TranslateAll(-_delta);
        }
    }
}
