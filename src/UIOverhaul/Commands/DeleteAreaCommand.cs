/*
 * Execute untracks and destroys the area, and Undo builds a fresh area from the values captured in
 * the constructor, so the command must be created while the area is still intact, before Execute
 * runs. Tree parent, sibling index and the row's own visibility are also read at construction
 * time. After the area is recreated, it is put back at that place and its visibility is reapplied.
 * Each undo therefore produces a new GameObject, which _area then holds for the next redo.
 */
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Deletes a ground area, remembering its vertices, material, border, curves
    /// and DWG link so that undo can recreate it. Edge-handle flags (open areas /
    /// ground-level bezier points), visibility and layer-tree placement are
    /// captured and restored around the underlying recreate call.
    /// </summary>
    public class DeleteAreaCommand : ICommand
    {
        private readonly GroundAreaManager _manager;
        private readonly List<Vector2> _vertices;
        private readonly GroundMaterialType _material;
        private readonly string _customMaterialId;
        private readonly string _name;
        private readonly bool _isOpen;
        private readonly bool _supportsEdgeHandles;
        private readonly bool _hasBorder;
        private readonly string _dwgShapeId;
        private readonly List<GroundArea.GroundArea.BezierAnchor> _anchors;
        /// <summary>
        /// Stays true when the area has no tree node, so a node-less area is restored as visible.
        /// </summary>
        private readonly bool _visibleSelf = true;
        private readonly LayerTreeItem _originalParent;
        private readonly int _originalSiblingIndex;

        private GroundArea.GroundArea _area;

        public DeleteAreaCommand(GroundArea.GroundArea area)
        {
            _manager = GroundAreaManager.Instance;
            _area = area;
            _vertices = new List<Vector2>(area.Vertices);
            _material = area.MaterialType;
            _customMaterialId = area.CustomMaterialId;
            _name = area.AreaName;
            _isOpen = area.IsOpen;
            _supportsEdgeHandles = area.SupportsEdgeHandles;
            _hasBorder = area.HasBorder;
            _dwgShapeId = area.DwgShapeId;
            // Anchors are kept only for curved areas; null means Undo leaves the plain vertex
            // shape.
            _anchors = area.IsBezier ? new List<GroundArea.GroundArea.BezierAnchor>(area.BezierAnchorsList) : null;

            var node = LayerManager.Instance.FindAreaNode(area);
            if (node != null)
            {
                _visibleSelf = node.IsVisibleSelf;
                _originalParent = node.Parent;
                // Position among the parent's children for nested nodes, or among the root items
                // otherwise; either lookup gives -1 when the node is absent.
                _originalSiblingIndex = _originalParent != null
                    ? _originalParent.Children.IndexOf(node)
                    : IndexOfRoot(node);
            }
            else
            {
                _originalParent = null;
                // Without a tree node there is no place to return to, so the restore gets a null
                // parent and -1.
                _originalSiblingIndex = -1;
            }
        }

        private static int IndexOfRoot(LayerTreeItem node)
        {
            var roots = LayerManager.Instance.RootItems;
            for (int i = 0; i < roots.Count; i++) if (roots[i] == node) return i;
            return -1;
        }

        public void Execute()
        {
            if (_area != null)
            {
                // The area is untracked first, because Object.Destroy only takes effect at the end
                // of the frame.
                _manager.UntrackArea(_area);
                Object.Destroy(_area.gameObject);
                // Clearing the reference means a repeated Execute without an Undo in between does
                // nothing.
                _area = null;
            }
        }

        public void Undo()
        {
            // skipLayerAssign keeps the new area out of the tree for now, so it can be placed at
            // its old parent and index below.
            _area = _manager.CreateArea(_vertices, _material, _name, _isOpen, skipLayerAssign: true,
                customMaterialId: _customMaterialId);
            if (_area != null)
            {
                // These flags are not among the CreateArea arguments used here, so they are set on
                // the new area afterwards.
                _area.SupportsEdgeHandles = _supportsEdgeHandles;
                _area.HasBorder = _hasBorder;
                _area.DwgShapeId = _dwgShapeId;
                if (_anchors != null) _area.SetBezierAnchors(_anchors);
            }
            var parent = _originalParent;
            // If the old parent layer has since left the tree, the area is assigned with a null
            // parent instead.
            if (parent != null && !LayerManager.Instance.IsInTree(parent)) parent = null;
            var restored = LayerManager.Instance.AssignAreaToLayer(_area, parent, _originalSiblingIndex);
            // Hidden again if it or its layer was hidden (and its row's eye says so).
            if (restored != null)
            {
                LayerManager.Instance.SetVisibility(restored, _visibleSelf);
                // Listeners hear about the tree change only after visibility has been restored.
                LayerManager.Instance.NotifyTreeChanged();
            }
        }
    }
}
