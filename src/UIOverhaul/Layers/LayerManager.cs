/*
 * Keeps an ordered forest of layer and area nodes and is the one place that changes its roots.
 * Callers create layers, attach ground areas, move, delete or replace nodes, and each of these
 * changes ends in NotifyTreeChanged. That call restacks all areas by height and then raises
 * OnTreeChanged, so listeners see heights that already match the new order. Visibility goes
 * through SetVisibility separately, which walks only the changed subtree. Lookups by area, by guid
 * or for membership all scan the depth-first order, so their cost grows with the tree.
 */
using System;
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.Layers
{
    public class LayerManager : MonoBehaviour
    {
        /// <summary>
        /// Reading Instance when no component exists creates a new GameObject carrying one, so it
        /// never returns null; use Exists to test without creating it.
        /// </summary>
        public static LayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[LayerManager]");
                    _instance = go.AddComponent<LayerManager>();
                }
                return _instance;
            }
        }

        public static bool Exists => _instance != null;

        public IReadOnlyList<LayerTreeItem> RootItems => _rootItems;

        public event Action OnTreeChanged;
        public event Action<LayerTreeItem> OnLayerVisibilityChanged;

        private static LayerManager _instance;
        private readonly List<LayerTreeItem> _rootItems = new();
        /// <summary>
        /// Used only for default names; it goes up with each unnamed layer, never goes down on
        /// delete and resets only in Clear.
        /// </summary>
        private int _layerCounter;

        /// <summary>
        /// Heights in world units: the lowest area sits at BaseY and each area above it is YStep
        /// higher.
        /// </summary>
        private const float BaseY = 0.005f;
        private const float YStep = 0.001f;

        private bool _isRecalculating;
        public bool IsRecalculating => _isRecalculating;

        /// <summary>
        /// A second instance destroys its own GameObject, so the static field keeps pointing at the
        /// first one.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        /// <summary>
        /// The field is cleared only when this is the registered instance, so destroying a
        /// duplicate cannot wipe out the real one.
        /// </summary>
        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        /// <summary>
        /// A blank name becomes "Layer N" from the counter; for example, the third unnamed layer is
        /// "Layer 3". A parent that is null or an area node puts the new layer at root level
        /// instead of failing.
        /// </summary>
        public LayerTreeItem CreateLayer(string name = null, LayerTreeItem parent = null)
        {
            if (string.IsNullOrEmpty(name))
                name = $"Layer {++_layerCounter}";

            var layer = new LayerTreeItem(name);
            if (parent != null && parent.NodeType == LayerNodeType.Layer)
            {
                parent.AddChild(layer);
            }
            else
            {
                _rootItems.Add(layer);
            }
            NotifyTreeChanged();
            return layer;
        }

        /// <summary>
        /// Takes the layer out of its parent's children, or out of the roots if it has no parent.
        /// </summary>
        public void DeleteLayer(LayerTreeItem layer)
        {
            if (layer == null) return;

            var areas = new List<GroundArea.GroundArea>();
            CollectAreas(layer, areas);

            if (layer.Parent != null)
            {
                layer.Parent.RemoveChild(layer);
            }
            else
            {
                _rootItems.Remove(layer);
            }

            foreach (var area in areas)
                if (area != null) Destroy(area.gameObject);

            NotifyTreeChanged();
        }

        /// <summary>
        /// Removes a node of either kind from its parent or from the roots.
        /// </summary>
        public void DeleteItem(LayerTreeItem item)
        {
            if (item == null) return;

            if (item.Parent != null)
            {
                item.Parent.RemoveChild(item);
            }
            else
            {
                _rootItems.Remove(item);
            }

            NotifyTreeChanged();
        }

        /// <summary>
        /// Wraps the area in a new area node named after it. An out-of-range insertIndex, including
        /// the default -1, appends. A target that is null or an area node puts the node at root
        /// level. An area that already has a node gets a second one.
        /// </summary>
        public LayerTreeItem AssignAreaToLayer(GroundArea.GroundArea area, LayerTreeItem targetLayer = null, int insertIndex = -1)
        {
            if (area == null) return null;

            var areaItem = new LayerTreeItem(area.AreaName, area);

            if (targetLayer != null && targetLayer.NodeType == LayerNodeType.Layer)
            {
                if (insertIndex >= 0 && insertIndex < targetLayer.Children.Count)
                    targetLayer.InsertChild(insertIndex, areaItem);
                else
                    targetLayer.AddChild(areaItem);
            }
            else
            {
                if (insertIndex >= 0 && insertIndex < _rootItems.Count)
                    _rootItems.Insert(insertIndex, areaItem);
                else
                    _rootItems.Add(areaItem);
            }

            NotifyTreeChanged();
            return areaItem;
        }

        public bool IsInTree(LayerTreeItem item)
        {
            if (item == null) return false;
            foreach (var node in DepthFirstTraversal())
                if (node == item) return true;
            return false;
        }

        /// <summary>
        /// Only the first node found for the area is removed. An area that is not in the tree is a
        /// no-op and raises no event.
        /// </summary>
        public void UnassignArea(GroundArea.GroundArea area)
        {
            if (area == null) return;

            var node = FindAreaNode(area);
            if (node != null)
            {
                if (node.Parent != null)
                    node.Detach();
                else
                    _rootItems.Remove(node);
                NotifyTreeChanged();
            }
        }

        public LayerTreeItem FindAreaNode(GroundArea.GroundArea area)
        {
            foreach (var item in DepthFirstTraversal())
            {
                if (item.NodeType == LayerNodeType.Area && item.AreaRef == area)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Rejected moves (onto itself, into its own subtree, or into an area node) return before
        /// anything is detached, so the tree is never left half-moved.
        /// </summary>
        public void MoveItem(LayerTreeItem item, LayerTreeItem newParent, int insertIndex)
        {
            if (item == null) return;

            if (newParent != null && (newParent == item || newParent.IsDescendantOf(item)))
                return; // prevent cycle

            if (newParent != null && newParent.NodeType == LayerNodeType.Area)
                return; // can't drop inside an area node

            if (item.Parent != null)
                item.Parent.RemoveChild(item);
            else
                _rootItems.Remove(item);

            if (newParent != null)
            {
                newParent.InsertChild(insertIndex, item);
            }
            else
            {
                // Only the root insert clamps here; with 4 remaining roots, index 99 becomes 4, an
                // append. Clearing Parent stops the node from reporting its old layer.
                insertIndex = Mathf.Clamp(insertIndex, 0, _rootItems.Count);
                item.Parent = null;
                _rootItems.Insert(insertIndex, item);
            }

            NotifyTreeChanged();
        }

        /// <summary>
        /// Walks the areas in depth-first order and gives the first one the greatest height, so
        /// rows earlier in the tree stack above later ones.
        /// </summary>
        public void RecalculateZOrder()
        {
            // While a pass runs, a re-entrant call returns at once; finally resets the flag even
            // if SetGroundY throws.
            if (_isRecalculating) return;
            _isRecalculating = true;

            try
            {
                var areaItems = new List<(LayerTreeItem item, int visualIndex)>();
                foreach (var item in DepthFirstTraversal())
                {
                    if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                    {
                        areaItems.Add((item, 0));
                    }
                }

                // With 3 areas, i=0 gets 0.005 + 2*0.001 = 0.007, i=1 gets 0.006 and i=2 gets
                // BaseY, 0.005.
                int totalCount = areaItems.Count;
                for (int i = 0; i < areaItems.Count; i++)
                {
                    int positionFromTop = totalCount - 1 - i;
                    float y = BaseY + positionFromTop * YStep;
                    areaItems[i].item.AreaRef.SetGroundY(y);
                }
            }
            finally
            {
                _isRecalculating = false;
            }
        }

        /// <summary>
        /// Stores the node's own flag, then pushes IsEffectivelyVisible to every area in the
        /// subtree, so hiding a layer reaches every area under it. Heights stay unchanged and
        /// OnTreeChanged is not raised.
        /// </summary>
        public void SetVisibility(LayerTreeItem item, bool visible)
        {
            if (item == null) return;
            item.IsVisibleSelf = visible;
            ApplyVisibilityRecursive(item);
            OnLayerVisibilityChanged?.Invoke(item);
        }

        private void ApplyVisibilityRecursive(LayerTreeItem item)
        {
            bool effective = item.IsEffectivelyVisible;
            if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
            {
                item.AreaRef.SetVisible(effective);
            }

            foreach (var child in item.Children)
                ApplyVisibilityRecursive(child);
        }

        /// <summary>
        /// Lazy pre-order: each node comes before its children and roots come in list order.
        /// Changing the tree during enumeration breaks the underlying List enumerators.
        /// </summary>
        public IEnumerable<LayerTreeItem> DepthFirstTraversal()
        {
            foreach (var root in _rootItems)
                foreach (var item in DepthFirst(root))
                    yield return item;
        }

        private static IEnumerable<LayerTreeItem> DepthFirst(LayerTreeItem item)
        {
            yield return item;
            foreach (var child in item.Children)
                foreach (var descendant in DepthFirst(child))
                    yield return descendant;
        }

        public LayerTreeItem FindByGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return null;
            foreach (var item in DepthFirstTraversal())
                if (item.Guid == guid) return item;
            return null;
        }

        /// <summary>
        /// Returns the first root that is a layer and creates one at root level only when none
        /// exists; nested layers are not considered.
        /// </summary>
        public LayerTreeItem GetOrCreateDefaultLayer()
        {
            foreach (var root in _rootItems)
            {
                if (root.NodeType == LayerNodeType.Layer)
                    return root;
            }
            return CreateLayer();
        }

        public LayerTreeItem GetActiveLayer()
        {
            return GetOrCreateDefaultLayer();
        }

        /// <summary>
        /// Drops every node and restarts default naming at "Layer 1".
        /// </summary>
        public void Clear()
        {
            _rootItems.Clear();
            _layerCounter = 0;
            NotifyTreeChanged();
        }

        /// <summary>
        /// Replaces the roots wholesale, and null leaves the tree empty. The list itself is copied,
        /// so later edits to the caller's list do not reach the tree, but the node objects are
        /// shared.
        /// </summary>
        public void SetRootItems(List<LayerTreeItem> items)
        {
            _rootItems.Clear();
            if (items != null)
                _rootItems.AddRange(items);
            foreach (var root in _rootItems)
                ApplyVisibilityRecursive(root);
            NotifyTreeChanged();
        }

        /// <summary>
        /// Heights are recalculated before listeners run, so handlers see final Y values.
        /// </summary>
        public void NotifyTreeChanged()
        {
            RecalculateZOrder();
            OnTreeChanged?.Invoke();
        }

        private static void CollectAreas(LayerTreeItem item, List<GroundArea.GroundArea> areas)
        {
            if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                areas.Add(item.AreaRef);

            foreach (var child in item.Children)
                CollectAreas(child, areas);
        }
    }
}
