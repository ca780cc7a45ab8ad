/*
 * The constructor walks the layer's subtree once and snapshots each area node that still has a
 * live area. Execute records the layer's parent and sibling index, removes the layer through
 * DeleteItem and destroys each snapshotted area GameObject, while the tree node objects stay
 * referenced by the snapshots. Undo recreates every area from its snapshot, links it back into its
 * original node, moves the whole layer back to where it was, and reapplies visibility. Since
 * snapshots are never refreshed, every undo restores the areas as they were when the command was
 * constructed.
 */
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Deletes a layer; snapshots the whole subtree's areas (vertices, material,
    /// border, curves, DWG link, edge-handle flags) so deleting a layer with content is
    /// undoable. Restores the original layer node and tree placement on undo.
    /// </summary>
    public class DeleteLayerCommand : ICommand
    {
        private readonly LayerTreeItem _layer;
        private readonly GroundAreaManager _areaManager;

        /// <summary>
        /// One entry per area node in the subtree, in depth-first order.
        /// </summary>
        private readonly List<AreaSnapshot> _snapshots = new List<AreaSnapshot>();
        /// <summary>
        /// Filled by Execute rather than the constructor, so they reflect where the layer was at
        /// the moment of deletion.
        /// </summary>
        private LayerTreeItem _previousParent;
        private int _previousIndex;

        public DeleteLayerCommand(LayerTreeItem layer)
        {
            _layer = layer;
            _areaManager = GroundAreaManager.Instance;
            CollectAreaSnapshots(_layer, _snapshots);
        }

        private struct AreaSnapshot
        {
            /// <summary>
            /// The node is kept so Undo can attach the recreated area to the same tree item.
            /// </summary>
            public LayerTreeItem Node;
            public List<Vector2> Vertices;
            public GroundMaterialType Material;
            public string CustomMaterialId;
            public string Name;
            public bool IsOpen;
            public bool SupportsEdgeHandles;
            public bool HasBorder;
            public string DwgShapeId;
            public List<GroundArea.GroundArea.BezierAnchor> Anchors;
        }

        public void Execute()
        {
            _previousParent = _layer.Parent;
            var siblings = _previousParent == null
                ? (IList<LayerTreeItem>)LayerManager.Instance.RootItems
                : _previousParent.Children;
            // The IndexOf helper gives 0 when the layer is not among its siblings.
            _previousIndex = IndexOf(siblings, _layer);

            LayerManager.Instance.DeleteItem(_layer);

            foreach (var snap in _snapshots)
            {
                // AreaRef is read at run time; after an undo it holds the recreated area, so a
                // redo destroys that one.
                var area = snap.Node.AreaRef;
                if (area != null) Object.Destroy(area.gameObject);
            }
        }

        public void Undo()
        {
            foreach (var snap in _snapshots)
            {
                // skipLayerAssign is used because the node already exists in the preserved subtree
                // and must not get a second tree entry.
                var area = _areaManager.CreateArea(snap.Vertices, snap.Material, snap.Name, snap.IsOpen,
                    skipLayerAssign: true, customMaterialId: snap.CustomMaterialId);
                if (area != null)
                {
                    area.SupportsEdgeHandles = snap.SupportsEdgeHandles;
                    area.HasBorder = snap.HasBorder;
                    area.DwgShapeId = snap.DwgShapeId;
                    if (snap.Anchors != null) area.SetBezierAnchors(snap.Anchors);
                }
                // Assigned even when creation failed, leaving the node with no area and no scene
                // object.
                snap.Node.AreaRef = area;
                snap.Node.SceneObject = area != null ? area.gameObject : null;
            }

            // The preserved layer node comes back with its children attached, so the subtree
            // structure returns as it was.
            LayerManager.Instance.MoveItem(_layer, _previousParent, _previousIndex);
            // The recreated areas take the subtree's hidden rows into account again.
            LayerManager.Instance.SetVisibility(_layer, _layer.IsVisibleSelf);
        }

        /// <summary>
        /// Checks the node itself before its children: a layer holding area A and then sublayer S
        /// with area B yields snapshots for A and then B.
        /// </summary>
        private static void CollectAreaSnapshots(LayerTreeItem item, List<AreaSnapshot> output)
        {
            if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
            {
                var area = item.AreaRef;
                output.Add(new AreaSnapshot
                {
                    Node = item,
                    Vertices = new List<Vector2>(area.Vertices),
                    Material = area.MaterialType,
                    CustomMaterialId = area.CustomMaterialId,
                    Name = area.AreaName,
                    IsOpen = area.IsOpen,
                    SupportsEdgeHandles = area.SupportsEdgeHandles,
                    HasBorder = area.HasBorder,
                    DwgShapeId = area.DwgShapeId,
                    Anchors = area.IsBezier ? new List<GroundArea.GroundArea.BezierAnchor>(area.BezierAnchorsList) : null
                });
            }
            foreach (var child in item.Children)
                CollectAreaSnapshots(child, output);
        }

        /// <summary>
        /// Unlike the lookup in DeleteAreaCommand, this gives 0 instead of -1 when the item is
        /// missing.
        /// </summary>
        private static int IndexOf(IList<LayerTreeItem> list, LayerTreeItem item)
        {
            for (int i = 0; i < list.Count; i++) if (list[i] == item) return i;
            return 0;
        }
    }
}
