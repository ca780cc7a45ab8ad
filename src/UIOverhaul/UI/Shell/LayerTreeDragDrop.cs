/*
 * Implements pointer-driven drag-and-drop reordering for the layer TreeView. A primary-button
 * press on a row only records a candidate item. Once the pointer moves past a small threshold, the
 * drag starts: the pointer is captured so the ScrollView cannot pan, and a ghost label follows the
 * cursor. Each later move finds the row under the pointer, picks an above, inside or below zone,
 * and shows either a drop line or a row highlight. Release issues a MoveLayerItemCommand through
 * CommandManager and then resets the shared drag fields. The ghost and line overlays are added to
 * the TreeView's parent only after its first layout.
 */
using System.Collections.Generic;
using UIOverhaul.Commands;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Manual pointer-based drag-and-drop for the layer TreeView.
    /// Uses Pointer Capture to intercept all pointer events on the TreeView,
    /// preventing the ScrollView from panning while a drag is active.
    /// </summary>
    public class LayerTreeDragDrop
    {
        private readonly TreeView _treeView;

        // Drag state
        private LayerTreeItem _draggedItem;
        private bool _isDragging;
        /// <summary>
        /// -1 means no pointer is tracked; EndDrag uses this to skip releasing capture.
        /// </summary>
        private int _dragPointerId = -1;
        private Vector2 _pointerStart;

        // Current drop target
        private LayerTreeItem _currentTarget;
        private DropZone _currentZone;
        private VisualElement _ghost;
        private VisualElement _dropLine;
        private VisualElement _sourceRow;
        private VisualElement _highlightedRow;

        /// <summary>
        /// The distance, in world (panel) units, that the pointer must move from the press point
        /// before a press becomes a drag, so plain clicks still select rows.
        /// </summary>
        private const float DragThreshold = 6f;
        /// <summary>
        /// The fraction of a row's height at the top and bottom that counts as an above or below
        /// drop; the middle half is the inside band.
        /// </summary>
        private const float EdgeRatio = 0.25f;

        // The parent container where we add the ghost and drop line as children.
        private VisualElement _overlayParent;

        private enum DropZone { Above, Inside, Below }

        public LayerTreeDragDrop(TreeView treeView)
        {
            _treeView = treeView;
            CreateOverlays();

            // Registered in the trickle-down phase so the press is seen on its way down to the
            // row's child elements, before they handle it.
            _treeView.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
            _treeView.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            _treeView.RegisterCallback<PointerUpEvent>(OnPointerUp);
            // Capture can be lost without a pointer up. The drag is then ended without releasing
            // capture, since it is already gone.
            _treeView.RegisterCallback<PointerCaptureOutEvent>(_ =>
            {
                if (_isDragging) EndDrag(false);
            });
        }

        private void CreateOverlays()
        {
            // Drop line
            _dropLine = new VisualElement();
            _dropLine.name = "layer-drop-line";
            _dropLine.pickingMode = PickingMode.Ignore;
            _dropLine.style.position = Position.Absolute;
            _dropLine.style.height = 3;
            _dropLine.style.backgroundColor = new Color(0.25f, 0.56f, 1f, 1f);
            _dropLine.style.borderTopLeftRadius = 2;
            _dropLine.style.borderTopRightRadius = 2;
            _dropLine.style.borderBottomLeftRadius = 2;
            _dropLine.style.borderBottomRightRadius = 2;
            _dropLine.style.display = DisplayStyle.None;

            var dot = new VisualElement();
            dot.pickingMode = PickingMode.Ignore;
            dot.style.position = Position.Absolute;
            dot.style.width = 8;
            dot.style.height = 8;
            dot.style.borderTopLeftRadius = 4;
            dot.style.borderTopRightRadius = 4;
            dot.style.borderBottomLeftRadius = 4;
            dot.style.borderBottomRightRadius = 4;
            dot.style.backgroundColor = new Color(0.25f, 0.56f, 1f, 1f);
            dot.style.left = -4;
            dot.style.top = -3;
            _dropLine.Add(dot);

            // Ghost
            _ghost = new VisualElement();
            _ghost.name = "layer-drag-ghost";
            _ghost.pickingMode = PickingMode.Ignore;
            _ghost.style.position = Position.Absolute;
            _ghost.style.display = DisplayStyle.None;
            _ghost.style.flexDirection = FlexDirection.Row;
            _ghost.style.alignItems = Align.Center;
            _ghost.style.paddingLeft = 8;
            _ghost.style.paddingRight = 10;
            _ghost.style.paddingTop = 4;
            _ghost.style.paddingBottom = 4;
            _ghost.style.backgroundColor = new Color(0.12f, 0.12f, 0.12f, 0.94f);
            _ghost.style.borderTopLeftRadius = 6;
            _ghost.style.borderTopRightRadius = 6;
            _ghost.style.borderBottomLeftRadius = 6;
            _ghost.style.borderBottomRightRadius = 6;
            _ghost.style.borderTopWidth = 1;
            _ghost.style.borderBottomWidth = 1;
            _ghost.style.borderLeftWidth = 1;
            _ghost.style.borderRightWidth = 1;
            _ghost.style.borderTopColor = new Color(0.25f, 0.56f, 1f, 0.8f);
            _ghost.style.borderBottomColor = new Color(0.25f, 0.56f, 1f, 0.8f);
            _ghost.style.borderLeftColor = new Color(0.25f, 0.56f, 1f, 0.8f);
            _ghost.style.borderRightColor = new Color(0.25f, 0.56f, 1f, 0.8f);

            var ghostDot = new VisualElement();
            ghostDot.name = "ghost-dot";
            ghostDot.pickingMode = PickingMode.Ignore;
            ghostDot.style.width = 12;
            ghostDot.style.height = 12;
            ghostDot.style.borderTopLeftRadius = 3;
            ghostDot.style.borderTopRightRadius = 3;
            ghostDot.style.borderBottomLeftRadius = 3;
            ghostDot.style.borderBottomRightRadius = 3;
            ghostDot.style.marginRight = 6;
            _ghost.Add(ghostDot);

            var ghostLabel = new Label();
            ghostLabel.name = "ghost-label";
            ghostLabel.pickingMode = PickingMode.Ignore;
            ghostLabel.style.color = Color.white;
            ghostLabel.style.fontSize = 12;
            ghostLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _ghost.Add(ghostLabel);

            // Defer adding overlays until the TreeView has been laid out
            _treeView.RegisterCallback<GeometryChangedEvent>(OnFirstLayout);
        }

        private void OnFirstLayout(GeometryChangedEvent evt)
        {
            // Unregistered at once so the overlays are attached only once, on the first geometry
            // change.
            _treeView.UnregisterCallback<GeometryChangedEvent>(OnFirstLayout);

            // Use the TreeView's parent as the parent for overlays
            _overlayParent = _treeView.parent ?? _treeView;

            if (_dropLine.parent == null)
                _overlayParent.Add(_dropLine);
            if (_ghost.parent == null)
                _overlayParent.Add(_ghost);
        }

        // ── Pointer events ──

        private void OnPointerDown(PointerDownEvent evt)
        {
            // Only button 0 (the primary button) can start a drag.
            if (evt.button != 0) return;

            // Skip if clicking an action button (visibility/rename)
            var target = evt.target as VisualElement;
            // Presses on the visibility or rename buttons, or on anything inside them, are left to
            // those buttons.
            if (target != null && IsActionButton(target)) return;

            var row = FindRow(evt.target as VisualElement);
            if (row == null) return;

            int index = GetRowIndex(row);
            if (index < 0) return;
            var item = _treeView.GetItemDataForIndex<LayerTreeItem>(index);
            if (item == null) return;

            // Only a candidate is stored here. _isDragging stays false until OnPointerMove sees
            // the threshold crossed.
            _draggedItem = item;
            _pointerStart = evt.position;
            _isDragging = false;
            _dragPointerId = evt.pointerId;
        }

        private void OnPointerMove(PointerMoveEvent evt)
        {
            // With no recorded press, pointer moves are ignored entirely.
            if (_draggedItem == null) return;

            var worldPos = (Vector2)evt.position;

            if (!_isDragging)
            {
                // For example, a 4-unit move returns here, while a 6-unit move starts the drag.
                if (Vector2.Distance(worldPos, _pointerStart) < DragThreshold) return;
                StartDrag(evt.pointerId);
            }

            // Move ghost — convert world pos to local coords of the overlay parent
            if (_overlayParent != null)
            {
                var localPos = _overlayParent.WorldToLocal(worldPos);
                // The ghost is offset 14 units right of and 12 units above the pointer, so it does
                // not cover the row being hovered.
                _ghost.style.left = localPos.x + 14f;
                _ghost.style.top = localPos.y - 12f;
                // Keeps the ghost above sibling elements, including the drop line, as it moves.
                _ghost.BringToFront();
            }

            var targetRow = FindRowAtWorldPosition(worldPos);
            if (targetRow == null) { ClearDropTarget(); return; }

            int targetIndex = GetRowIndex(targetRow);
            if (targetIndex < 0) { ClearDropTarget(); return; }

            var item = _treeView.GetItemDataForIndex<LayerTreeItem>(targetIndex);
            // Hovering over empty space, an unmapped row or the dragged item's own row leaves no
            // drop target, so release does nothing.
            if (item == null || item == _draggedItem) { ClearDropTarget(); return; }

            // Determine zone from world rect
            var rowBound = targetRow.worldBound;
            // For a 20-unit-tall row, a pointer 3 units down gives 0.15, which is Above. At 10
            // units it gives 0.5, which is Inside for a Layer and Below for any other node type.
            // At 17 units it gives 0.85, which is Below.
            float y = (worldPos.y - rowBound.yMin) / rowBound.height;
            DropZone zone;
            if (y < EdgeRatio) zone = DropZone.Above;
            else if (y > 1f - EdgeRatio) zone = DropZone.Below;
            else zone = item.NodeType == LayerNodeType.Layer ? DropZone.Inside : DropZone.Below;

            if (zone == DropZone.Inside)
            {
                // An inside drop onto a node that lies within the dragged item's own subtree is
                // refused.
                if (item == _draggedItem || item.IsDescendantOf(_draggedItem))
                {
                    ClearDropTarget();
                    return;
                }
            }

            _currentTarget = item;
            _currentZone = zone;
            ShowDropFeedback(targetRow, zone);
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (_draggedItem == null) return;

            // A click that never crossed the threshold leaves _isDragging false, so nothing moves.
            if (_isDragging && _currentTarget != null)
                PerformDrop();

            EndDrag(true);
        }

        /// <summary>
        /// Cancel any in-progress drag, releasing pointer capture and hiding overlays.
        /// Safe to call when no drag is active.
        /// </summary>
        public void CancelDrag()
        {
            // Also clears a pending press that never became a drag.
            if (_isDragging || _draggedItem != null)
                EndDrag(true);
        }

        // ── Drag lifecycle ──

        private void StartDrag(int pointerId)
        {
            _isDragging = true;
            // Capturing on the TreeView routes later pointer events to it, which stops the
            // ScrollView from treating the drag as a pan.
            PointerCaptureHelper.CapturePointer(_treeView, pointerId);

            _ghost.style.display = DisplayStyle.Flex;
            var label = _ghost.Q<Label>("ghost-label");
            if (label != null) label.text = _draggedItem.Name;

            // Set ghost dot color based on node type
            var dot = _ghost.Q("ghost-dot");
            if (dot != null)
            {
                // Area nodes show their ground material's fill color, or gray if no asset is
                // found. Other nodes use a translucent gray.
                if (_draggedItem.NodeType == LayerNodeType.Area && _draggedItem.AreaRef != null)
                {
                    var asset = GroundMaterialDefs.GetAsset(_draggedItem.AreaRef.MaterialType);
                    dot.style.backgroundColor = asset != null ? asset.FillColor : Color.gray;
                }
                else
                {
                    dot.style.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.7f);
                }
            }

            // The source row can be null if the item has no bound row element, so the class is
            // added conditionally.
            _sourceRow = FindRowForItem(_draggedItem);
            _sourceRow?.AddToClassList("layer-row--dragging");
        }

        private void EndDrag(bool releasePointer)
        {
            // Capture is released only if this tree view still holds it for the tracked pointer.
            if (releasePointer && _dragPointerId >= 0 && PointerCaptureHelper.HasPointerCapture(_treeView, _dragPointerId))
                PointerCaptureHelper.ReleasePointer(_treeView, _dragPointerId);

            _ghost.style.display = DisplayStyle.None;
            ClearDropTarget();

            if (_sourceRow != null)
            {
                _sourceRow.RemoveFromClassList("layer-row--dragging");
                _sourceRow = null;
            }

            // Resetting these fields makes later moves and releases no-ops until the next press.
            _draggedItem = null;
            _currentTarget = null;
            _isDragging = false;
            _dragPointerId = -1;
        }

        // ── Drop feedback ──

        private void ShowDropFeedback(VisualElement targetRow, DropZone zone)
        {
            // Only one row carries the drop-target class at a time.
            ClearHighlight();

            if (zone == DropZone.Inside)
            {
                _dropLine.style.display = DisplayStyle.None;
                // An inside drop is shown by a class on the row, styled elsewhere, and the drop
                // line is hidden.
                targetRow.AddToClassList("layer-row--drop-target");
                _highlightedRow = targetRow;
            }
            else
            {
                // Before the first layout there is no overlay parent, so no line is shown. The
                // caller has still set the target, so release can still perform the drop.
                if (_overlayParent == null) return;

                // Use worldBound for reliable positioning
                var worldBound = targetRow.worldBound;
                // Convert world bound to local coords of overlay parent
                var localMin = _overlayParent.WorldToLocal(new Vector2(worldBound.xMin, worldBound.yMin));
                // The row's corners are mapped into the overlay parent's space, so the line
                // matches the row's width and position even when the list is scrolled.
                var localMax = _overlayParent.WorldToLocal(new Vector2(worldBound.xMax, worldBound.yMax));

                _dropLine.style.display = DisplayStyle.Flex;
                _dropLine.style.left = localMin.x;
                _dropLine.style.width = localMax.x - localMin.x;
                float lineY = zone == DropZone.Above ? localMin.y : localMax.y;
                // The line is 3 units tall; moving it up 1 unit makes it straddle the row edge.
                _dropLine.style.top = lineY - 1f;
                _dropLine.BringToFront();
            }
        }

        private void ClearDropTarget()
        {
            _dropLine.style.display = DisplayStyle.None;
            ClearHighlight();
            // Clearing the target also makes OnPointerUp skip PerformDrop.
            _currentTarget = null;
        }

        private void ClearHighlight()
        {
            if (_highlightedRow != null)
            {
                _highlightedRow.RemoveFromClassList("layer-row--drop-target");
                _highlightedRow = null;
            }
        }

        // ── Perform move ──

        private void PerformDrop()
        {
            var dragged = _draggedItem;
            var target = _currentTarget;
            var zone = _currentZone;

            switch (zone)
            {
                case DropZone.Above:
                {
                    var targetParent = target.Parent;
                    // The destination index is computed within the target's sibling list, using
                    // its parent (null for root items).
                    int targetIndex = IndexInSiblings(target);
                    // When moving within the same parent, removing the dragged item before
                    // the target shifts indices down by one, so compensate.
                    if (dragged.Parent == targetParent)
                    {
                        int draggedIndex = IndexInSiblings(dragged);
                        // Example: in [A,B,C,D], dropping A (index 0) above C (index 2) gives 2,
                        // lowered to 1. That is C's position in [B,C,D]. When the dragged item
                        // comes after the target, no change is needed.
                        if (draggedIndex >= 0 && draggedIndex < targetIndex)
                            targetIndex--;
                    }
                    CommandManager.Instance.Execute(new MoveLayerItemCommand(dragged, targetParent, targetIndex));
                    break;
                }
                case DropZone.Below:
                {
                    var targetParent = target.Parent;
                    // Example: in [A,B,C,D], dropping A below C gives 3, lowered to 2. That is the
                    // slot right after C in [B,C,D].
                    int targetIndex = IndexInSiblings(target) + 1;
                    if (dragged.Parent == targetParent)
                    {
                        int draggedIndex = IndexInSiblings(dragged);
                        if (draggedIndex >= 0 && draggedIndex < targetIndex)
                            targetIndex--;
                    }
                    CommandManager.Instance.Execute(new MoveLayerItemCommand(dragged, targetParent, targetIndex));
                    break;
                }
                case DropZone.Inside:
                    // An inside drop appends the dragged item as the last child of the target.
                    CommandManager.Instance.Execute(new MoveLayerItemCommand(dragged, target, target.Children.Count));
                    break;
            }
        }

        // ── Helpers ──

        /// <summary>
        /// Walk up from element to find the stamped "layer-row" container.
        /// </summary>
        private VisualElement FindRow(VisualElement element)
        {
            // The walk stops at the TreeView, so elements outside it never match.
            while (element != null && element != _treeView)
            {
                if (element.ClassListContains("layer-row"))
                    return element;
                element = element.parent;
            }
            return null;
        }

        /// <summary>
        /// Find the layer-row element containing the given world position.
        /// Uses worldBound checks on the ScrollView's content container directly.
        /// </summary>
        private VisualElement FindRowAtWorldPosition(Vector2 worldPos)
        {
            var sv = _treeView.Q<ScrollView>();
            if (sv == null) return null;

            // Iterate content container children (the actual virtualized items)
            foreach (var child in sv.contentContainer.Children())
            {
                if (child.worldBound.Contains(worldPos))
                {
                    // Prefers a descendant with the layer-row class and falls back to the item
                    // container itself.
                    return child.Q(null, "layer-row") ?? child;
                }
            }

            return null;
        }

        private int GetRowIndex(VisualElement row)
        {
            var sv = _treeView.Q<ScrollView>();
            if (sv == null) return -1;
            int count = _treeView.itemsSource != null ? _treeView.itemsSource.Count : 0;
            // The index is found by a linear scan over every item index. Indices with no root
            // element are skipped, and a match on the row or any of its ancestors counts.
            for (int i = 0; i < count; i++)
            {
                var child = _treeView.GetRootElementForIndex(i);
                // Because of the Contains check, either the container or the inner row maps to the
                // same index.
                if (child != null && (child == row || child.Contains(row))) return i;
            }
            return -1;
        }

        /// <summary>
        /// Find the visual row for a specific item by comparing data.
        /// </summary>
        private VisualElement FindRowForItem(LayerTreeItem item)
        {
            var sv = _treeView.Q<ScrollView>();
            if (sv == null) return null;
            int count = _treeView.itemsSource != null ? _treeView.itemsSource.Count : 0;
            for (int i = 0; i < count; i++)
            {
                // Items are matched by reference, so the first index holding this exact item wins.
                var data = _treeView.GetItemDataForIndex<LayerTreeItem>(i);
                if (data != item) continue;
                var child = _treeView.GetRootElementForIndex(i);
                return child == null ? null : (child.Q(null, "layer-row") ?? child);
            }
            return null;
        }

        private int IndexInSiblings(LayerTreeItem item)
        {
            // Root items have no parent, so their siblings come from LayerManager's root list.
            var siblings = item.Parent != null
                ? (IReadOnlyList<LayerTreeItem>)item.Parent.Children
                : LayerManager.Instance.RootItems;
            for (int i = 0; i < siblings.Count; i++)
                if (siblings[i] == item) return i;
            // An item not found among its siblings is treated as index 0.
            return 0;
        }

        private static bool IsActionButton(VisualElement el)
        {
            while (el != null)
            {
                // The match is by element name, checked on the element and each of its ancestors.
                if (el.name == "visibility-btn" || el.name == "rename-btn")
                    return true;
                el = el.parent;
            }
            return false;
        }
    }
}
