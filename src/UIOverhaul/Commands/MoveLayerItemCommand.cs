/*
 * Moves a layer tree item to a new parent and index through LayerManager.MoveItem, recording the
 * old parent and index on each Execute so Undo can move it back.
 */
using System.Collections.Generic;
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Command for moving a tree item (layer or area) to a different parent
    /// and/or index.
    /// </summary>
    public class MoveLayerItemCommand : ICommand
    {
        private readonly LayerTreeItem _item;
        private readonly LayerTreeItem _newParent;
        private readonly int _newIndex;

        private LayerTreeItem _oldParent;
        private int _oldIndex;

        public MoveLayerItemCommand(LayerTreeItem item, LayerTreeItem newParent, int newIndex)
        {
            _item = item;
            _newParent = newParent;
            _newIndex = newIndex;
        }

        public void Execute()
        {
            // Captured again on every Execute, redo included, so Undo returns the item to where it
            // was just before the latest move.
            _oldParent = _item.Parent;
            var siblings = _oldParent == null
                ? (IList<LayerTreeItem>)LayerManager.Instance.RootItems
                : _oldParent.Children;
            // The old index is taken while the item is still in its old sibling list; the IndexOf
            // helper gives 0 if it is not found.
            _oldIndex = IndexOf(siblings, _item);
            LayerManager.Instance.MoveItem(_item, _newParent, _newIndex);
        }

        public void Undo()
        {
            LayerManager.Instance.MoveItem(_item, _oldParent, _oldIndex);
        }

        private static int IndexOf(IList<LayerTreeItem> list, LayerTreeItem item)
        {
            for (int i = 0; i < list.Count; i++) if (list[i] == item) return i;
            return 0;
        }
    }
}
