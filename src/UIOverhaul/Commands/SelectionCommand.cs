using System.Collections.Generic;
using UIOverhaul.Selection;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Undoable snapshot of a selection change. Two snapshots (before/after a
    /// click or ctrl-click) become one undo step.
    /// </summary>
    public class SelectionCommand : ICommand
    {
        private readonly HashSet<SceneObject> _oldSelection;
        private readonly HashSet<SceneObject> _newSelection;

        public SelectionCommand(HashSet<SceneObject> oldSelection, HashSet<SceneObject> newSelection)
        {
            _oldSelection = oldSelection;
            _newSelection = newSelection;
        }

        public void Execute()
        {
            SelectionManager.Instance.SetSelection(_newSelection);
        }

        public void Undo()
        {
            SelectionManager.Instance.SetSelection(_oldSelection);
        }

        /// <summary>True when both snapshots hold the same set of objects.</summary>
        public bool IsNoOp()
        {
            if (_oldSelection.Count != _newSelection.Count) return false;
            foreach (var obj in _oldSelection)
                if (!_newSelection.Contains(obj)) return false;
            return true;
        }
    }
}
