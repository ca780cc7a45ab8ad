using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Commands;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.Tools;

namespace UIOverhaul.UI.Shell
{
    public class LayerPanel
    {
        TreeView _treeView;
        LayerTreeDragDrop _dragDrop;
        bool _treePopulated;
        /// <summary>
        /// Re-entrancy guard: when GroundAreaManager.Select() programmatically
        /// updates TreeView.SetSelection, the SelectionChanged callback would
        /// otherwise call back into Manager.Select and bounce.
        /// </summary>
        bool _suppressSelectionEcho;

        // ── Icons ──
        Texture2D _visibleIcon;
        Texture2D _hiddenIcon;
        Texture2D _addIcon;
        Texture2D _deleteIcon;
        Texture2D _folderIcon;
        Texture2D _editIcon;

        public TreeView TreeView => _treeView;

        /// <summary>
        /// Rebuild tree view from LayerManager root items, preserving the
        /// expansion state of layer rows.
        /// </summary>
        public void RefreshTree()
        {
            if (_treeView == null) return;

            // Drag-drop is per-drag state; cancel any in-flight drag because
            // the source item may be removed by the rebuild.
            _dragDrop?.CancelDrag();

            // Snapshot which layer items are currently expanded so we can
            // restore that state after SetRootItems() rebuilds the tree.
            var expanded = new HashSet<int>();
            if (_treePopulated)
            {
                foreach (var layer in LayerManager.Instance.DepthFirstTraversal())
                {
                    if (_treeView.IsExpanded(layer.Id))
                        expanded.Add(layer.Id);
                }
            }

            var rootData = new List<TreeViewItemData<LayerTreeItem>>();
            foreach (var item in LayerManager.Instance.RootItems)
            {
                rootData.Add(BuildTreeData(item));
            }

            _treeView.SetRootItems(rootData);
            _treeView.Rebuild();
            _treePopulated = true;

            // Restore expansion state for layers that the user had already opened.
            foreach (var id in expanded)
                _treeView.ExpandItem(id);

            // Reset pointer tracking — the tree was just destroyed and rebuilt,
            // so any cached pressed/dragged VE references from the old tree
            // are now stale and would cause exceptions.
            AppShell.Instance?.ResetPointerTracking();

            // Sync selection from whatever's currently active in the scene.
            SyncSelectionFromScene();
        }

        /// <summary>
        /// Returns whichever TreeView row the user has selected, or null.
        /// </summary>
        public LayerTreeItem GetSelectedItem()
        {
            if (_treeView == null) return null;
            foreach (var idx in _treeView.selectedIndices)
            {
                var item = _treeView.GetItemDataForIndex<LayerTreeItem>(idx);
                if (item != null) return item;
            }
            return null;
        }

        /// <summary>
        /// Returns the layer the selected tree row belongs to:
        /// - Layer row? Returns it directly.
        /// - Area row?   Returns its Parent.
        /// - Anything else or null? Returns null.
        /// </summary>
        public LayerTreeItem GetSelectedLayer()
        {
            var sel = GetSelectedItem();
            if (sel == null) return null;
            if (sel.NodeType == LayerNodeType.Area) return sel.Parent;
            if (sel.NodeType == LayerNodeType.Layer) return sel;
            return null;
        }

        /// <summary>
        /// Build the layer panel UI into the given container.
        /// </summary>
        public void Build(VisualElement container)
        {
            _visibleIcon = Resources.Load<Texture2D>("Icons/lucide--eye");
            _hiddenIcon = Resources.Load<Texture2D>("Icons/lucide--eye-off");
            _addIcon = Resources.Load<Texture2D>("Icons/lucide--plus");
            _deleteIcon = Resources.Load<Texture2D>("Icons/delete");
            _folderIcon = Resources.Load<Texture2D>("Icons/lucide--folder");
            _editIcon = Resources.Load<Texture2D>("Icons/edit");

            var header = new VisualElement { name = "layers-header" };

            var title = new Label("Layers");
            title.AddToClassList("layers-title");
            header.Add(title);

            var addBtn = new Button(OnAddClicked);
            addBtn.AddToClassList("layers-header-btn");
            var addIcon = new VisualElement();
            addIcon.AddToClassList("layers-header-btn-icon");
            if (_addIcon != null)
                addIcon.style.backgroundImage = new StyleBackground(_addIcon);
            addBtn.Add(addIcon);
            header.Add(addBtn);

            var deleteBtnHeader = new Button(OnDeleteClicked);
            deleteBtnHeader.AddToClassList("layers-header-btn");
            var deleteIconHeader = new VisualElement();
            deleteIconHeader.AddToClassList("layers-header-btn-icon");
            if (_deleteIcon != null)
                deleteIconHeader.style.backgroundImage = new StyleBackground(_deleteIcon);
            deleteBtnHeader.Add(deleteIconHeader);
            header.Add(deleteBtnHeader);

            container.Add(header);

            TooltipHelper.RegisterTooltip(addBtn, "Add Layer");
            TooltipHelper.RegisterTooltip(deleteBtnHeader, "Delete Layer");

            // ── TreeView ──
            _treeView = new TreeView();
            _treeView.name = "layers-tree";
            _treeView.selectionType = SelectionType.Multiple;
            _treeView.makeItem = MakeLayerRow;
            _treeView.bindItem = BindLayerRow;
            _treeView.fixedItemHeight = 48f;
            _treeView.style.flexGrow = 1f;
            container.Add(_treeView);

            _dragDrop = new LayerTreeDragDrop(_treeView);

            // Bidirectional area selection sync
            _treeView.selectionChanged += OnTreeSelectionChanged;
            LayerManager.Instance.OnTreeChanged += RefreshTree;
            GroundAreaManager.Instance.OnAreaMetadataChanged += RefreshTree;
            GroundAreaManager.Instance.OnSelectionChanged += OnSceneAreaSelectionChanged;

            RefreshTree();
        }

        /// <summary>
        /// TreeView makeItem callback. Builds the per-row UI: thumbnail, name
        /// label (text-mode), rename icon button, visibility icon button.
        /// Layer and area rows share the same visual structure; StyleSheets
        /// style them via .layer-row--layer / .layer-row--area.
        /// </summary>
        VisualElement MakeLayerRow()
        {
            var row = new VisualElement();
            row.AddToClassList("layer-row");

            // Thumbnail
            var thumbnail = new VisualElement();
            thumbnail.AddToClassList("layer-thumbnail");
            thumbnail.name = "thumbnail";
            row.Add(thumbnail);

            // Name label (text mode by default)
            var nameLabel = new Label();
            nameLabel.AddToClassList("layer-name");
            nameLabel.name = "name";
            row.Add(nameLabel);

            // Rename button (shown for layer rows only)
            var renameBtn = new Button();
            renameBtn.AddToClassList("layer-rename-btn");
            renameBtn.name = "rename-btn";
            var renameIcon = new VisualElement();
            renameIcon.AddToClassList("layer-rename-icon");
            renameIcon.name = "rename-icon";
            renameBtn.Add(renameIcon);
            row.Add(renameBtn);

            // Visibility eye button (all rows)
            var visBtn = new Button();
            visBtn.AddToClassList("layer-visibility-btn");
            visBtn.name = "visibility-btn";
            var visIcon = new VisualElement();
            visIcon.AddToClassList("layer-visibility-icon");
            visIcon.name = "visibility-icon";
            visBtn.Add(visIcon);
            row.Add(visBtn);

            return row;
        }

        void BindLayerRow(VisualElement element, int index)
        {
            var item = _treeView.GetItemDataForIndex<LayerTreeItem>(index);
            if (item == null) return;

            element.EnableInClassList("layer-row--layer", item.NodeType == LayerNodeType.Layer);
            element.EnableInClassList("layer-row--area", item.NodeType == LayerNodeType.Area);

            var nameLabel = element.Q<Label>("name");
            if (nameLabel != null)
            {
                nameLabel.text = item.Name;
                nameLabel.style.display = DisplayStyle.Flex;
            }

            // Drop any stale name field that may linger if the rename was aborted
            // before FocusOut could clean it up.
            element.Q<TextField>("name-field")?.RemoveFromHierarchy();

            // Thumbnail
            var thumbnail = element.Q("thumbnail");
            if (thumbnail != null)
            {
                if (item.NodeType == LayerNodeType.Layer)
                {
                    // Folder icon for layers
                    if (_folderIcon != null)
                        thumbnail.style.backgroundImage = new StyleBackground(_folderIcon);
                    else
                        thumbnail.style.backgroundImage = StyleKeyword.None;
                    thumbnail.style.backgroundColor = StyleKeyword.None;
                }
                else if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                {
                    // Material preview: solid fill color
                    thumbnail.style.backgroundImage = StyleKeyword.None;
                    var asset = GroundMaterialDefs.GetAsset(item.AreaRef.MaterialType);
                    thumbnail.style.backgroundColor = asset != null ? asset.FillColor : Color.gray;
                }
                else
                {
                    thumbnail.style.backgroundImage = StyleKeyword.None;
                    thumbnail.style.backgroundColor = StyleKeyword.None;
                }
            }

            // Rename button: layer rows only
            var renameBtn = element.Q<Button>("rename-btn");
            if (renameBtn != null)
            {
                bool isLayer = item.NodeType == LayerNodeType.Layer;
                renameBtn.style.display = isLayer ? DisplayStyle.Flex : DisplayStyle.None;
                var renameIcon = element.Q("rename-icon");
                if (renameIcon != null && _editIcon != null)
                    renameIcon.style.backgroundImage = new StyleBackground(_editIcon);
                if (isLayer)
                {
                    renameBtn.clickable = new Clickable(() => EnterRenameMode(element, item));
                }
            }

            // Visibility button: all rows
            var visIcon = element.Q("visibility-icon");
            var visBtn = element.Q<Button>("visibility-btn");
            if (visIcon != null)
                UpdateVisibilityIcon(visIcon, item.IsVisibleSelf);

            if (visBtn != null)
            {
                visBtn.clickable = new Clickable(() =>
                {
                    var newVisible = !item.IsVisibleSelf;
                    LayerManager.Instance.SetVisibility(item, newVisible);
                    UpdateVisibilityIcon(visIcon, item.IsVisibleSelf);
                });
            }
        }

        void EnterRenameMode(VisualElement row, LayerTreeItem item)
        {
            var nameLabel = row.Q<Label>("name");
            if (nameLabel == null) return;

            // Clean up any stale field from a previous rename that didn't unwind.
            row.Q<TextField>("name-field")?.RemoveFromHierarchy();

            var nameField = new TextField();
            nameField.AddToClassList("layer-name-field");
            nameField.name = "name-field";
            nameField.SetValueWithoutNotify(item.Name);

            var idx = row.IndexOf(nameLabel);
            row.Insert(idx + 1, nameField);
            nameLabel.style.display = DisplayStyle.None;

            // Suppress tool shortcuts while typing.
            if (ToolManager.Instance != null)
                ToolManager.Instance.UITextFieldHasFocus = true;

            // Escape sets this; suppresses commit on FocusOut.
            bool cancel = false;

            // Focus + select-all must happen after the field is fully attached
            // to the hierarchy, so schedule the focus on the next tick.
            nameField.schedule.Execute(() =>
            {
                nameField.Focus();
                nameField.SelectAll();
            }).StartingIn(0);

            void ExitRename()
            {
                if (ToolManager.Instance != null)
                    ToolManager.Instance.UITextFieldHasFocus = false;
                nameField.RemoveFromHierarchy();
                nameLabel.style.display = DisplayStyle.Flex;
            }

            nameField.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                {
                    nameField.Blur();
                    evt.StopPropagation();
                }
                else if (evt.keyCode == KeyCode.Escape)
                {
                    cancel = true;
                    nameField.Blur();
                    evt.StopPropagation();
                }
            });

            nameField.RegisterCallback<FocusOutEvent>(_ =>
            {
                var newName = nameField.value?.Trim();
                ExitRename();
                if (cancel) return;
                if (string.IsNullOrEmpty(newName) || newName == item.Name) return;
                var cmd = new RenameLayerCommand(item, newName);
                CommandManager.Instance.Execute(cmd);
            });
        }

        void UpdateVisibilityIcon(VisualElement icon, bool isVisible)
        {
            var tex = isVisible ? _visibleIcon : _hiddenIcon;
            if (tex != null)
                icon.style.backgroundImage = new StyleBackground(tex);
            icon.EnableInClassList("layer-visibility-icon--hidden", !isVisible);
        }

        /// <summary>
        /// Recursively build TreeViewItemData from LayerTreeItem.
        /// </summary>
        TreeViewItemData<LayerTreeItem> BuildTreeData(LayerTreeItem item)
        {
            if (item.Children.Count == 0)
            {
                return new TreeViewItemData<LayerTreeItem>(item.Id, item);
            }

            var childData = new List<TreeViewItemData<LayerTreeItem>>();
            foreach (var child in item.Children)
            {
                childData.Add(BuildTreeData(child));
            }
            return new TreeViewItemData<LayerTreeItem>(item.Id, item, childData);
        }

        /// <summary>
        /// Handle Add button click - creates a new layer.
        /// </summary>
        void OnAddClicked()
        {
            // Find parent: selected layer or null (root level)
            var selected = GetSelectedLayer();
            CommandManager.Instance.Execute(new CreateLayerCommand(null, selected));
        }

        /// <summary>
        /// Handle Delete button click - deletes selected layers or areas.
        /// </summary>
        void OnDeleteClicked()
        {
            if (_treeView == null) return;

            var indices = _treeView.selectedIndices;
            var itemsToRemove = new List<LayerTreeItem>();
            foreach (var idx in indices)
            {
                var item = _treeView.GetItemDataForIndex<LayerTreeItem>(idx);
                if (item != null)
                    itemsToRemove.Add(item);
            }

            // For multi-select: remove children whose parent is also selected
            // to avoid double-removal.
            itemsToRemove.RemoveAll(item => HasAncestorIn(item, itemsToRemove));

            foreach (var item in itemsToRemove)
            {
                if (item.NodeType == LayerNodeType.Area && item.AreaRef != null)
                {
                    var cmd = new DeleteAreaCommand(item.AreaRef);
                    CommandManager.Instance.Execute(cmd);
                }
                else
                {
                    var cmd = new DeleteLayerCommand(item);
                    CommandManager.Instance.Execute(cmd);
                }
            }
        }


        /// <summary>
        /// True if any ancestor of <paramref name="item"/> is also present in
        /// <paramref name="set"/>. Used to skip child rows when their parent is
        /// being deleted in the same operation.
        /// </summary>
        static bool HasAncestorIn(LayerTreeItem item, List<LayerTreeItem> set)
        {
            for (var p = item.Parent; p != null; p = p.Parent)
                if (set.Contains(p)) return true;
            return false;
        }

        /// <summary>
        /// User clicked a selectable item (Layer or Area) in the TreeView.
        /// Forward to GroundAreaManager — but only if an Area row was actually
        /// selected, since the tree view contains both Layer and Area nodes.
        /// </summary>
        void OnTreeSelectionChanged(IEnumerable<object> items)
        {
            if (_suppressSelectionEcho) return;

            GroundArea.GroundArea target = null;
            foreach (var obj in items)
            {
                if (obj is LayerTreeItem item
                    && item.NodeType == LayerNodeType.Area
                    && item.AreaRef != null)
                {
                    target = item.AreaRef;
                    break;
                }
            }
            if (target == null) return;

            _suppressSelectionEcho = true;
            try { GroundAreaManager.Instance.Select(target); }
            finally { _suppressSelectionEcho = false; }
        }

        /// <summary>Scene-side selection changed — mirror in the tree.</summary>
        void OnSceneAreaSelectionChanged()
        {
            SyncSelectionFromScene();
        }

        void SyncSelectionFromScene()
        {
            if (_suppressSelectionEcho) return;
            if (_treeView == null) return;
            if (!GroundAreaManager.Exists) return;
            var current = GroundAreaManager.Instance.SelectedArea;
            if (current == null) return;
            var matchId = -1;
            foreach (var item in LayerManager.Instance.DepthFirstTraversal())
            {
                if (item.NodeType == LayerNodeType.Area && item.AreaRef == current)
                {
                    matchId = item.Id;
                    break;
                }
            }
            if (matchId < 0) return;
            _suppressSelectionEcho = true;
            try { _treeView.SetSelectionById(matchId); }
            finally { _suppressSelectionEcho = false; }
        }
    }
}
