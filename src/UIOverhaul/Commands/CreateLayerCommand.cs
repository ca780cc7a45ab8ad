/*
 * Creates a layer node on the first Execute and keeps it; Undo removes it from the tree, and redo
 * re-inserts that same node under the stored parent with int.MaxValue as the index.
 */
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>Command for creating a (possibly empty) layer folder in the tree.</summary>
    public class CreateLayerCommand : ICommand
    {
        private readonly string _name;
        private readonly LayerTreeItem _parent;
        private LayerTreeItem _created;

        public CreateLayerCommand(string name = null, LayerTreeItem parent = null)
        {
            _name = name;
            _parent = parent;
        }

        public LayerTreeItem CreatedLayer => _created;

        public void Execute()
        {
            // Re-inserting the existing node keeps the object returned by CreatedLayer valid
            // across undo and redo.
            if (_created != null) LayerManager.Instance.MoveItem(_created, _parent, int.MaxValue);
            else _created = LayerManager.Instance.CreateLayer(_name, _parent);
        }

        public void Undo()
        {
            if (_created != null) LayerManager.Instance.DeleteItem(_created);
        }
    }
}
