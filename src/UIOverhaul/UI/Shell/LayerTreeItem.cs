using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Data model for a single node in the layer tree.
    /// </summary>
    public class LayerTreeItem
    {
        private static int _nextId;

        public int Id { get; }

        /// <summary>
        /// Persistent GUID of this item; a new one is assigned on construction.
        /// </summary>
        public string Guid { get; set; }
        public LayerNodeType NodeType { get; }

        private string _name;
        public string Name
        {
            get => NodeType == LayerNodeType.Area
                ? (AreaRef != null ? AreaRef.AreaName : _name)
                : _name;
            set => _name = value;
        }

        /// <summary>Runtime thumbnail for this item</summary>
        public Texture2D Thumbnail { get; set; }

        /// <summary>
        /// Whether this item is visible considering its own toggle AND all ancestors.
        /// </summary>
        public bool IsEffectivelyVisible
        {
            get
            {
                if (!IsVisibleSelf) return false;
                return Parent?.IsEffectivelyVisible ?? true;
            }
        }

        /// <summary>
        /// The Unity GameObject in the scene that this item represents (if any).
        /// </summary>
        public GameObject SceneObject { get; set; }

        /// <summary>
        /// The GroundArea component if this item is an Area node.
        /// </summary>
        public UIOverhaul.GroundArea.GroundArea AreaRef { get; set; }

        public LayerTreeItem Parent { get; set; }
        public List<LayerTreeItem> Children { get; } = new List<LayerTreeItem>();
        public bool IsVisibleSelf { get; set; } = true;
        public bool IsExpanded { get; set; } = true;

        public LayerTreeItem(string name, GameObject sceneObject = null)
        {
            Id = _nextId++;
            Guid = System.Guid.NewGuid().ToString("N");
            NodeType = LayerNodeType.Layer;
            Name = name;
            SceneObject = sceneObject;
        }

        public LayerTreeItem(string name, UIOverhaul.GroundArea.GroundArea area)
        {
            Id = _nextId++;
            Guid = System.Guid.NewGuid().ToString("N");
            NodeType = LayerNodeType.Area;
            Name = name;
            AreaRef = area;
            SceneObject = area != null ? area.gameObject : null;
        }

        public LayerTreeItem AddChild(string name, GameObject sceneObject = null)
        {
            var child = new LayerTreeItem(name, sceneObject) { Parent = this };
            Children.Add(child);
            return child;
        }

        public void AddChild(LayerTreeItem child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public void InsertChild(int index, LayerTreeItem child)
        {
            index = Mathf.Clamp(index, 0, Children.Count);
            child.Parent = this;
            Children.Insert(index, child);
        }

        public bool RemoveChild(LayerTreeItem child)
        {
            if (Children.Remove(child))
            {
                child.Parent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove this item from its current parent.
        /// </summary>
        public void Detach()
        {
            Parent?.RemoveChild(this);
        }

        /// <summary>
        /// Returns true if ancestor is in our parent chain.
        /// </summary>
        public bool IsDescendantOf(LayerTreeItem ancestor)
        {
            var current = Parent;
            while (current != null)
            {
                if (current == ancestor) return true;
                current = current.Parent;
            }
            return false;
        }
    }
}
