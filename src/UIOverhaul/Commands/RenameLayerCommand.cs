/*
 * Switches a tree item's Name between the name read at construction and the new one, notifying the
 * layer tree after each change.
 */
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.Commands
{
    /// <summary>Command for renaming a layer tree item.</summary>
    public class RenameLayerCommand : ICommand
    {
        private readonly LayerTreeItem _layer;
        private readonly string _oldName;
        private readonly string _newName;

        public RenameLayerCommand(LayerTreeItem layer, string newName)
        {
            _layer = layer;
            // The old name is read when the command is built, not when it first executes.
            _oldName = layer.Name;
            _newName = newName;
        }

        public void Execute()
        {
            if (_layer == null) return;
            _layer.Name = _newName;
            LayerManager.Instance.NotifyTreeChanged();
        }

        public void Undo()
        {
            if (_layer == null) return;
            _layer.Name = _oldName;
            LayerManager.Instance.NotifyTreeChanged();
        }
    }
}
