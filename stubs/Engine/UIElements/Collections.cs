// Stand-in for Unity's UI Toolkit TreeView (TreeViewItemData, makeItem/bindItem, selection, expansion) and GenericDropdownMenu:
// rows and menu items are real elements that `dump` prints and `click` reaches.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public readonly struct TreeViewItemData<T>
    {
        private readonly List<TreeViewItemData<T>> m_Children;

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            m_Children = children ?? new List<TreeViewItemData<T>>();
        }

        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children => m_Children ?? new List<TreeViewItemData<T>>();
        public bool hasChildren => m_Children != null && m_Children.Count > 0;
    }

    // A tree of items shown as one row per visible (expanded) item inside a ScrollView; row i is the i-th child of
    // the ScrollView's contentContainer, and GetItemDataForIndex(i) its item.
    public class TreeView : BindableElement
    {
        public static readonly string ussClassName = "unity-tree-view";
        public static readonly string itemUssClassName = "unity-tree-view__item";
        public static readonly string itemToggleUssClassName = "unity-tree-view__item-toggle";
        public static readonly string itemIndentUssClassName = "unity-tree-view__item-indent";
        public static readonly string itemContentContainerUssClassName = "unity-tree-view__item-content";
        public static readonly string itemSelectedVariantUssClassName = "unity-collection-view__item--selected";

        private sealed class Node
        {
            public int id;
            public object data;
            public int depth;
            public Node parent;
            public readonly List<Node> children = new List<Node>();
        }

        private readonly ScrollView m_ScrollView;
        private readonly List<Node> m_Roots = new List<Node>();
        private readonly Dictionary<int, Node> m_ById = new Dictionary<int, Node>();
        private readonly HashSet<int> m_Expanded = new HashSet<int>();
        private readonly List<Node> m_Visible = new List<Node>();
        private readonly List<int> m_SelectedIds = new List<int>();
        private readonly List<VisualElement> m_RowContents = new List<VisualElement>();
        private int m_AnchorIndex = -1;

        public TreeView() : this(null, null) { }

        public TreeView(Func<VisualElement> makeItem, Action<VisualElement, int> bindItem)
        {
            AddToClassList(ussClassName);
            AddToClassList("unity-collection-view");
            focusable = true;
            this.makeItem = makeItem;
            this.bindItem = bindItem;
            m_ScrollView = new ScrollView(ScrollViewMode.Vertical) { isInternalPart = true };
            hierarchy.Add(m_ScrollView);
            RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<KeyDownEvent>(OnKeyDown);
        }

        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public Action<VisualElement, int> unbindItem { get; set; }
        public float fixedItemHeight { get; set; } = 22f;
        public SelectionType selectionType { get; set; } = SelectionType.Single;

        public event Action<IEnumerable<object>> selectionChanged;
        public event Action<IEnumerable<int>> selectedIndicesChanged;

        public override VisualElement contentContainer => m_ScrollView.contentContainer;

        // ---- data ----

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            m_Roots.Clear();
            m_ById.Clear();
            if (rootItems != null)
                foreach (var r in rootItems)
                    m_Roots.Add(BuildNode(r, null, 0));
            m_Expanded.RemoveWhere(id => !m_ById.ContainsKey(id));
            m_SelectedIds.RemoveAll(id => !m_ById.ContainsKey(id));
            RebuildVisible();
        }

        private Node BuildNode<T>(TreeViewItemData<T> item, Node parent, int depth)
        {
            var n = new Node { id = item.id, data = item.data, depth = depth, parent = parent };
            m_ById[item.id] = n;
            foreach (var c in item.children)
                n.children.Add(BuildNode(c, n, depth + 1));
            return n;
        }

        private void RebuildVisible()
        {
            m_Visible.Clear();
            void Visit(Node n)
            {
                m_Visible.Add(n);
                if (m_Expanded.Contains(n.id))
                    foreach (var c in n.children) Visit(c);
            }
            foreach (var r in m_Roots) Visit(r);
        }

        public T GetItemDataForIndex<T>(int index)
        {
            if (index < 0 || index >= m_Visible.Count) return default;
            return m_Visible[index].data is T t ? t : default;
        }

        // The visible rows' items, one per row index.
        public System.Collections.IList itemsSource => m_Visible;

        public VisualElement GetRootElementForIndex(int index) =>
            index >= 0 && index < contentContainer.childCount ? contentContainer[index] : null;

        public int GetIdForIndex(int index) => index >= 0 && index < m_Visible.Count ? m_Visible[index].id : -1;

        private int IndexOfId(int id) => m_Visible.FindIndex(n => n.id == id);

        // ---- expansion ----

        public bool IsExpanded(int id) => m_Expanded.Contains(id);

        public void ExpandItem(int id, bool expandAllChildren = false, bool refresh = true)
        {
            if (!m_ById.TryGetValue(id, out var n)) return;
            SetExpanded(n, true, expandAllChildren);
            if (refresh) RefreshAfterExpansion();
        }

        public void CollapseItem(int id, bool collapseAllChildren = false, bool refresh = true)
        {
            if (!m_ById.TryGetValue(id, out var n)) return;
            SetExpanded(n, false, collapseAllChildren);
            if (refresh) RefreshAfterExpansion();
        }

        private void SetExpanded(Node n, bool expanded, bool recursive)
        {
            if (n.children.Count > 0)
            {
                if (expanded) m_Expanded.Add(n.id);
                else m_Expanded.Remove(n.id);
            }
            if (recursive)
                foreach (var c in n.children) SetExpanded(c, expanded, true);
        }

        private void RefreshAfterExpansion()
        {
            RebuildVisible();
            Rebuild();
        }

        // ---- rows ----

        public void Rebuild()
        {
            RebuildVisible();
            var content = m_ScrollView.contentContainer;
            for (int i = 0; i < m_RowContents.Count && unbindItem != null; i++)
                unbindItem(m_RowContents[i], i);
            content.Clear();
            m_RowContents.Clear();
            // Every rebuild makes one row element for each visible item, and an item element is
            // never reused for another index. Unity's tree view creates only enough rows to fill
            // its viewport and rebinds them as it scrolls, so here bindItem runs once per visible
            // item and each row keeps its own element.
            for (int i = 0; i < m_Visible.Count; i++)
            {
                var node = m_Visible[i];
                var row = new VisualElement();
                row.AddToClassList(itemUssClassName);
                row.AddToClassList("unity-collection-view__item");
                row.style.position = Position.Absolute;
                row.style.left = 0;
                row.style.right = 0;
                row.style.top = i * fixedItemHeight;
                row.style.height = fixedItemHeight;

                var indent = new VisualElement { isInternalPart = true, pickingMode = PickingMode.Ignore };
                indent.AddToClassList(itemIndentUssClassName);
                indent.style.width = node.depth * 15f;
                row.Add(indent);

                var toggle = new Toggle { isInternalPart = node.children.Count == 0 };
                toggle.AddToClassList(itemToggleUssClassName);
                toggle.SetValueWithoutNotify(m_Expanded.Contains(node.id));
                toggle.style.visibility = node.children.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                int id = node.id;
                toggle.RegisterValueChangedCallback(evt =>
                {
                    evt.StopPropagation();
                    if (evt.newValue) ExpandItem(id);
                    else CollapseItem(id);
                });
                row.Add(toggle);

                // No layout engine: the item's holder fills the row slot, and the item fills the holder unless it sets a height.
                var holder = new VisualElement { isInternalPart = true };
                holder.AddToClassList(itemContentContainerUssClassName);
                holder.style.position = Position.Absolute;
                holder.style.left = node.depth * 15f;
                holder.style.top = 0;
                holder.style.right = 0;
                holder.style.bottom = 0;
                row.Add(holder);
                var item = makeItem != null ? makeItem() : new Label();
                if (item.style.height.keyword != StyleKeyword.Undefined) item.style.height = Length.Percent(100);
                holder.Add(item);
                m_RowContents.Add(item);
                content.Add(row);
                UpdateRowSelection(i);
            }
            RefreshItems();
            elementPanel?.MarkLayoutDirty();
        }

        // The depth a row shows by its indent (`dump` prints it).
        internal static int RowDepth(VisualElement row)
        {
            foreach (var c in row.physicalChildren)
                if (c.ClassListContains(itemIndentUssClassName)) return (int)Math.Round(c.style.width.value.value / 15f);
            return 0;
        }

        public void RefreshItems()
        {
            if (m_RowContents.Count != m_Visible.Count)
            {
                Rebuild();
                return;
            }
            for (int i = 0; i < m_RowContents.Count; i++)
            {
                if (bindItem != null) bindItem(m_RowContents[i], i);
                else if (m_RowContents[i] is Label l) l.text = m_Visible[i].data?.ToString();
            }
        }

        public void RefreshItem(int index)
        {
            if (index >= 0 && index < m_RowContents.Count && bindItem != null) bindItem(m_RowContents[index], index);
        }

        // ---- selection ----

        public int selectedIndex
        {
            get
            {
                foreach (var id in m_SelectedIds)
                {
                    int i = IndexOfId(id);
                    if (i >= 0) return i;
                }
                return -1;
            }
            set => SetSelection(value);
        }

        public IEnumerable<int> selectedIndices
        {
            get
            {
                var list = new List<int>();
                foreach (var id in m_SelectedIds)
                {
                    int i = IndexOfId(id);
                    if (i >= 0) list.Add(i);
                }
                return list;
            }
        }

        public object selectedItem
        {
            get
            {
                foreach (var id in m_SelectedIds)
                    if (m_ById.TryGetValue(id, out var n)) return n.data;
                return null;
            }
        }

        public IEnumerable<object> selectedItems
        {
            get
            {
                var list = new List<object>();
                foreach (var id in m_SelectedIds)
                    if (m_ById.TryGetValue(id, out var n)) list.Add(n.data);
                return list;
            }
        }

        public void SetSelection(int index) => SetSelection(index < 0 ? Array.Empty<int>() : new[] { index });

        public void SetSelection(IEnumerable<int> indices)
        {
            var ids = new List<int>();
            foreach (var i in indices)
                if (i >= 0 && i < m_Visible.Count) ids.Add(m_Visible[i].id);
            ApplySelection(ids);
        }

        public void SetSelectionById(int id) => SetSelectionById(new[] { id });

        public void SetSelectionById(IEnumerable<int> ids)
        {
            var list = new List<int>();
            bool expanded = false;
            foreach (var id in ids)
            {
                if (!m_ById.TryGetValue(id, out var n)) continue;
                list.Add(id);
                for (var p = n.parent; p != null; p = p.parent)
                    expanded |= m_Expanded.Add(p.id);
            }
            if (expanded) RefreshAfterExpansion();
            ApplySelection(list);
        }

        public void ClearSelection() => ApplySelection(new List<int>());

        private void ApplySelection(List<int> ids)
        {
            if (selectionType == SelectionType.None) ids.Clear();
            else if (selectionType == SelectionType.Single && ids.Count > 1) ids.RemoveRange(1, ids.Count - 1);
            bool same = ids.Count == m_SelectedIds.Count && !ids.Exists(id => !m_SelectedIds.Contains(id));
            m_SelectedIds.Clear();
            m_SelectedIds.AddRange(ids);
            for (int i = 0; i < m_RowContents.Count; i++) UpdateRowSelection(i);
            if (same) return;
            selectedIndicesChanged?.Invoke(selectedIndices);
            selectionChanged?.Invoke(selectedItems);
        }

        private void UpdateRowSelection(int index)
        {
            var content = m_ScrollView.contentContainer;
            if (index >= content.childCount || index >= m_Visible.Count) return;
            content[index].EnableInClassList(itemSelectedVariantUssClassName, m_SelectedIds.Contains(m_Visible[index].id));
        }

        // A left press on a row selects it (Ctrl/Cmd toggles, Shift extends, in Multiple mode).
        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != 0) return;
            var content = m_ScrollView.contentContainer;
            int index = -1;
            for (var e = evt.target as VisualElement; e != null && e != this; e = e.parent)
            {
                if (e.parent == content)
                {
                    index = content.IndexOf(e);
                    break;
                }
            }
            if (index < 0 || index >= m_Visible.Count) return;
            int id = m_Visible[index].id;
            var ids = new List<int>();
            if (selectionType == SelectionType.Multiple && evt.actionKey)
            {
                ids.AddRange(m_SelectedIds);
                if (!ids.Remove(id)) ids.Add(id);
                m_AnchorIndex = index;
            }
            else if (selectionType == SelectionType.Multiple && evt.shiftKey && m_AnchorIndex >= 0)
            {
                int a = Math.Min(m_AnchorIndex, index), b = Math.Max(m_AnchorIndex, index);
                for (int i = a; i <= b && i < m_Visible.Count; i++) ids.Add(m_Visible[i].id);
            }
            else
            {
                ids.Add(id);
                m_AnchorIndex = index;
            }
            ApplySelection(ids);
        }

        private void OnKeyDown(KeyDownEvent evt)
        {
            if (m_Visible.Count == 0) return;
            int cur = selectedIndex;
            // Only the four arrow keys are handled here. Unity's tree view also moves the
            // selection with Home, End, Page Up and Page Down.
            switch (evt.keyCode)
            {
                case KeyCode.UpArrow:
                    if (cur > 0) SetSelection(cur - 1);
                    break;
                case KeyCode.DownArrow:
                    if (cur < m_Visible.Count - 1) SetSelection(cur + 1);
                    break;
                case KeyCode.RightArrow:
                    if (cur >= 0) ExpandItem(m_Visible[cur].id);
                    break;
                case KeyCode.LeftArrow:
                    if (cur >= 0) CollapseItem(m_Visible[cur].id);
                    break;
            }
        }
    }

    // A menu of items shown as real elements at the top of the target's panel; picking an item runs its action and closes the menu.
    public class GenericDropdownMenu
    {
        public static readonly string ussClassName = "unity-base-dropdown";
        public static readonly string containerOuterUssClassName = "unity-base-dropdown__container-outer";
        public static readonly string itemUssClassName = "unity-base-dropdown__item";
        public static readonly string labelUssClassName = "unity-base-dropdown__label";
        public static readonly string checkmarkUssClassName = "unity-base-dropdown__checkmark";
        public static readonly string separatorUssClassName = "unity-base-dropdown__separator";

        private const float ItemHeight = 22f;

        private sealed class Entry
        {
            public string name;
            public bool isChecked;
            public bool separator;
            public Action action;
        }

        private readonly List<Entry> m_Entries = new List<Entry>();
        private VisualElement m_Root;

        public VisualElement contentContainer { get; private set; }

        public void AddItem(string itemName, bool isChecked, Action action)
            => m_Entries.Add(new Entry { name = itemName, isChecked = isChecked, action = action });

        public void AddSeparator(string path) => m_Entries.Add(new Entry { name = path, separator = true });

        /// <summary>
        /// The anchored argument is ignored: the menu is always placed below the given rect, at
        /// least 120 wide. In Unity, anchored set to true makes the menu's width match the rect's
        /// width.
        /// </summary>
        public void DropDown(Rect position, VisualElement targetElement = null, bool anchored = false)
        {
            var panel = targetElement?.panel;
            if (panel == null)
            {
                foreach (var p in Panel.LivePanelsTopFirst())
                {
                    panel = p;
                    break;
                }
            }
            if (panel == null) return;

            m_Root = new VisualElement { name = "unity-base-dropdown", focusable = true };
            m_Root.AddToClassList(ussClassName);
            m_Root.style.position = Position.Absolute;
            m_Root.style.left = 0;
            m_Root.style.top = 0;
            m_Root.style.right = 0;
            m_Root.style.bottom = 0;
            m_Root.RegisterCallback<PointerDownEvent>(evt =>
            {
                if (evt.target == m_Root) Hide();
            });
            m_Root.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Escape)
                {
                    Hide();
                    evt.StopPropagation();
                }
            });

            var outer = new VisualElement();
            outer.AddToClassList(containerOuterUssClassName);
            outer.style.position = Position.Absolute;
            outer.style.left = position.x;
            outer.style.top = position.yMax;
            outer.style.width = Math.Max(position.width, 120f);
            m_Root.Add(outer);
            contentContainer = outer;

            float y = 0f;
            foreach (var entry in m_Entries)
            {
                var e = entry;
                var item = new VisualElement();
                item.style.position = Position.Absolute;
                item.style.left = 0;
                item.style.right = 0;
                item.style.top = y;
                if (e.separator)
                {
                    item.AddToClassList(separatorUssClassName);
                    item.pickingMode = PickingMode.Ignore;
                    item.style.height = 1f;
                    y += 1f;
                    outer.Add(item);
                    continue;
                }
                item.AddToClassList(itemUssClassName);
                item.style.height = ItemHeight;
                item.EnableInClassList("unity-base-dropdown__item--checked", e.isChecked);
                var check = new VisualElement { pickingMode = PickingMode.Ignore, isInternalPart = true };
                check.AddToClassList(checkmarkUssClassName);
                item.Add(check);
                var label = new Label(e.name) { pickingMode = PickingMode.Ignore };
                label.AddToClassList(labelUssClassName);
                item.Add(label);
                new Clickable(() =>
                {
                    Hide();
                    e.action?.Invoke();
                }) { target = item };
                outer.Add(item);
                y += ItemHeight;
            }
            outer.style.height = y;

            panel.visualTree.Add(m_Root);
            m_Root.Focus();
        }

        private void Hide()
        {
            if (m_Root == null) return;
            var root = m_Root;
            m_Root = null;
            root.Blur();
            root.RemoveFromHierarchy();
        }
    }
}
