/*
 * Builds a UI Toolkit panel that lists every placed scene object carrying a product code, with a
 * count, a search box and one clickable row per object. Build creates the elements and subscribes
 * Render to registry, selection and product-cache events, so the whole list is rebuilt whenever
 * any of them fires. Render gets filtered, sorted entries from BuildRowEntries, and BuildRow
 * resolves each code against the decorative manifest or the product cache for its name, category
 * and thumbnail. Clicking a row selects its object through a command, and the lock icon toggles
 * pickability, deselecting an object that has just been locked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Selection;
using UIOverhaul.Products;
using UIOverhaul.Decoratives;
using UIOverhaul.Commands;
using UIOverhaul.Tools;

namespace UIOverhaul.UI.Shell
{
    public class ProductListPanel
    {
        private VisualElement _root;
        /// <summary>
        /// Holds the scroll view's content container, where rows are cleared and re-added. It stays
        /// null until Build runs, and Render checks for that.
        /// </summary>
        private VisualElement _list;
        private Label _countLabel;

        /// <summary>
        /// Holds the trimmed search text. An empty value means no filter.
        /// </summary>
        private string _searchTerm = string.Empty;
        private TextField _searchField;

        /// <summary>
        /// Creates the element tree under the parent and hooks the three change events. It is meant
        /// to run once, before any Render.
        /// </summary>
        public void Build(VisualElement parent)
        {
            _root = new VisualElement { name = "product-list-panel" };
            parent.Add(_root);

            var header = new VisualElement { name = "product-list-header" };
            _root.Add(header);

            var title = new Label("Scene Products");
            title.AddToClassList("product-list-title");
            header.Add(title);

            _countLabel = new Label("0");
            _countLabel.AddToClassList("product-list-count");
            header.Add(_countLabel);

            _searchField = new TextField { value = string.Empty };
            _searchField.name = "product-list-search";
            _searchField.RegisterValueChangedCallback(e =>
            {
                // A null value becomes empty. Trimming means a search of only spaces shows the
                // full list.
                _searchTerm = (e.newValue ?? string.Empty).Trim();
                Render();
            });
            // The ToolManager flag is true only while this field has focus. The matching FocusOut
            // handler clears it.
            _searchField.RegisterCallback<FocusInEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = true);
            _searchField.RegisterCallback<FocusOutEvent>(_ => ToolManager.Instance.UITextFieldHasFocus = false);
            _root.Add(_searchField);

            var scroll = new ScrollView(ScrollViewMode.Vertical) { name = "product-list-scroll" };
            _list = scroll.contentContainer;
            _root.Add(scroll);

            // Any of these events rebuilds the list. OnLoaded matters because names and thumbnails
            // for non-decorative codes come from the product cache.
            SceneObjectRegistry.OnChanged += Render;
            SelectionManager.Instance.OnSelectionChanged += Render;
            ProductCache.Instance.OnLoaded += Render;

            Render();
        }

        private void Render()
        {
            // Render can be reached before Build has created the list.
            if (_list == null) return;
            _list.Clear();

            var entries = BuildRowEntries(SceneObjectRegistry.All, _searchTerm);
            // Shows the number of filtered entries, not all registry objects. For example, if the
            // search "chair" matches 2 of 10 objects, the label reads 2.
            _countLabel.text = entries.Count.ToString();

            if (entries.Count == 0)
            {
                var empty = new Label(string.IsNullOrEmpty(_searchTerm) ? "No products placed yet." : "No placed products match this search.");
                empty.AddToClassList("product-list-empty");
                _list.Add(empty);
                return;
            }

            foreach (var entry in entries)
                _list.Add(BuildRow(entry));

            // Reached only when rows were added, because the empty case returns earlier.
            AppShell.Instance?.ResetPointerTracking();
        }

        /// <summary>
        /// Ordinal is the 1-based position among entries that share a code. ShowOrdinal is set when
        /// that code occurs more than once in the filtered list.
        /// </summary>
        private class RowEntry
        {
            public SceneObject Object;
            public string Code;
            public int Ordinal;
            public bool ShowOrdinal;
        }

        /// <summary>
        /// Drops nulls and objects without a code, applies the search, and sorts case-insensitively
        /// by code with instance ID as the tie-break. Then it numbers duplicates. For example,
        /// codes B, a, A sort to a, A (in ID order), then B. Counts are a=2 and B=1, so the rows
        /// become a #1, A #2 and B with no suffix.
        /// </summary>
        private static List<RowEntry> BuildRowEntries(IReadOnlyCollection<SceneObject> all, string term)
        {
            var rows = new List<RowEntry>();
            if (all == null) return rows;

            var filtered = new List<SceneObject>();
            foreach (var o in all)
            {
                if (o == null) continue;
                if (string.IsNullOrEmpty(o.ProductCode)) continue;
                if (!string.IsNullOrEmpty(term) && !Matches(o, term)) continue;
                filtered.Add(o);
            }

            filtered.Sort((a, b) =>
            {
                int cmp = string.Compare(a.ProductCode, b.ProductCode, System.StringComparison.OrdinalIgnoreCase);
                if (cmp != 0) return cmp;
                // The instance-ID tie-break keeps same-code objects in a fixed order between
                // renders, so their ordinals stay put.
                return a.GetInstanceID().CompareTo(b.GetInstanceID());
            });

            // A full counting pass has to come first, because ShowOrdinal depends on the total for
            // each code. Keys ignore case, like the sort.
            var counts = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var o in filtered)
            {
                counts.TryGetValue(o.ProductCode, out int c);
                counts[o.ProductCode] = c + 1;
            }

            // A second pass hands out running numbers per code in sorted order.
            var ordinals = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var o in filtered)
            {
                ordinals.TryGetValue(o.ProductCode, out int n);
                ordinals[o.ProductCode] = n + 1;
                rows.Add(new RowEntry
                {
                    Object = o,
                    Code = o.ProductCode,
                    Ordinal = n + 1,
                    ShowOrdinal = counts[o.ProductCode] > 1,
                });
            }

            return rows;
        }

        /// <summary>
        /// Returns true if the term occurs in the code, ignoring case. Otherwise it checks the
        /// decorative display name for "dec-" codes, or the product's list_name and then name for
        /// other codes.
        /// </summary>
        private static bool Matches(SceneObject obj, string term)
        {
            if (!string.IsNullOrEmpty(obj.ProductCode) && obj.ProductCode.IndexOf(term, System.StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            // Match decorative display name when code is a decorative.
            if (obj.ProductCode != null && obj.ProductCode.StartsWith("dec-", System.StringComparison.OrdinalIgnoreCase))
            {
                // Substring(4) strips the "dec-" prefix to get the manifest id.
                var item = DecorativeManifest.FindById(obj.ProductCode.Substring(4));
                if (item != null && !string.IsNullOrEmpty(item.displayName) &&
                    item.displayName.IndexOf(term, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            else if (ProductCache.Exists)
            {
                // Non-decorative codes are only looked up when a product cache exists. Otherwise
                // only the code itself can match.
                var product = ProductCache.Instance.FindByCode(obj.ProductCode);
                if (product != null)
                {
                    if (!string.IsNullOrEmpty(product.list_name) && product.list_name.IndexOf(term, System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
                    if (!string.IsNullOrEmpty(product.name) && product.name.IndexOf(term, System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
                }
            }
            return false;
        }

        private VisualElement BuildRow(RowEntry entry)
        {
            var row = new VisualElement { name = "product-list-row" };
            row.AddToClassList("product-list-row");
            if (entry.Object != null && SelectionManager.Instance.IsSelected(entry.Object))
                row.AddToClassList("product-list-row--selected");

            var thumbWrap = new VisualElement();
            thumbWrap.AddToClassList("product-list-thumb");
            row.Add(thumbWrap);

            // The image fills the wrapper absolutely and ignores picking, so clicks on it reach
            // the row.
            var thumbImage = new Image { scaleMode = ScaleMode.ScaleAndCrop, pickingMode = PickingMode.Ignore };
            thumbImage.style.position = UnityEngine.UIElements.Position.Absolute;
            thumbImage.style.left = 0; thumbImage.style.right = 0; thumbImage.style.top = 0; thumbImage.style.bottom = 0;
            thumbWrap.Add(thumbImage);

            bool isDecorative = entry.Code.StartsWith("dec-", System.StringComparison.OrdinalIgnoreCase);
            DecorativeItem decItem = isDecorative
                ? DecorativeManifest.FindById(entry.Code.Substring(4))
                : null;
            Product product = !isDecorative && ProductCache.Exists
                ? ProductCache.Instance.FindByCode(entry.Code)
                : null;

            if (isDecorative && decItem != null)
            {
                // The texture arrives through a callback. The parent check skips assigning it if a
                // later Render has already removed this row.
                DecorativeThumbnailRenderer.Instance.Request(decItem, tex =>
                {
                    if (tex != null && thumbImage.parent != null)
                        thumbImage.image = tex;
                });
            }
            else if (product != null && !string.IsNullOrEmpty(product.featured_image))
            {
                // Absolute URLs are used as they are. A relative path gets the shop base
                // prepended, with a slash added if it lacks one, so "img/a.png" and "/img/a.png"
                // give the same URL.
                var url = product.featured_image.StartsWith("http")
                    ? product.featured_image
                    : "https://shop.example" + (product.featured_image.StartsWith("/") ? "" : "/") + product.featured_image;
                ImageCache.Instance.RequestSprite(url, sprite =>
                {
                    if (sprite != null && thumbImage.parent != null)
                        thumbImage.sprite = sprite;
                });
            }

            var textCol = new VisualElement();
            textCol.AddToClassList("product-list-text-col");
            row.Add(textCol);

            // Name fallback order: decorative display name, then product list_name, then product
            // name, then the raw code.
            var displayName = entry.Code;
            if (isDecorative && decItem != null && !string.IsNullOrEmpty(decItem.displayName)) displayName = decItem.displayName;
            else if (product != null && !string.IsNullOrEmpty(product.list_name)) displayName = product.list_name;
            else if (product != null && !string.IsNullOrEmpty(product.name)) displayName = product.name;

            // Duplicates get a suffix with two spaces, such as "Sofa  #2".
            var nameLabel = new Label(entry.ShowOrdinal ? $"{displayName}  #{entry.Ordinal}" : displayName);
            nameLabel.AddToClassList("product-list-row-title");
            textCol.Add(nameLabel);

            // The second line shows the category for decoratives when one is present. Otherwise it
            // shows the code.
            var codeLabel = new Label(isDecorative
                ? (decItem != null && !string.IsNullOrEmpty(decItem.category) ? decItem.category : entry.Code)
                : entry.Code);
            codeLabel.AddToClassList("product-list-row-code");
            textCol.Add(codeLabel);

            // Lock toggle — cursor enabled (locked) or off (clickable for select/pick).
            var lockWrap = new VisualElement { name = "product-list-row-lock" };
            lockWrap.AddToClassList("product-list-row-lock");
            // The locked class is applied when the object is not pickable.
            if (entry.Object != null && !entry.Object.IsPickable)
                lockWrap.AddToClassList("product-list-row-lock--locked");

            // The icon is loaded from Resources for each row. If it is missing, the toggle has no
            // background image but still works.
            var cursorIcon = UnityEngine.Resources.Load<Texture2D>("Icons/lucide--mouse-pointer-2");
            if (cursorIcon != null)
                lockWrap.style.backgroundImage = new StyleBackground(cursorIcon);

            lockWrap.RegisterCallback<ClickEvent>(evt =>
            {
                ToggleLock(entry.Object);
                // Stopping propagation keeps a lock click from also triggering the row's select
                // handler.
                evt.StopPropagation();
            });
            row.Add(lockWrap);

            row.RegisterCallback<ClickEvent>(_ =>
            {
                SelectInstance(entry.Object);
            });

            return row;
        }

        /// <summary>
        /// Replaces the whole selection with this one object through an undoable command. Null or
        /// locked objects are ignored, so clicking a locked row does nothing.
        /// </summary>
        private static void SelectInstance(SceneObject obj)
        {
            if (obj == null) return;
            if (!obj.IsPickable) return;
            var target = new HashSet<SceneObject> { obj };
            var before = SelectionManager.Instance.GetSelectionSnapshot();
            CommandManager.Instance.Execute(new Commands.SelectionCommand(before, target));
        }

        /// <summary>
        /// Flips pickability directly, without a command. If the object has just become locked and
        /// is selected, a command removes it from the selection snapshot, and it runs only if it
        /// changes something.
        /// </summary>
        private void ToggleLock(SceneObject obj)
        {
            if (obj == null) return;
            obj.IsPickable = !obj.IsPickable;
            // If just locked and currently selected, remove it from the selection.
            if (!obj.IsPickable && SelectionManager.Instance.IsSelected(obj))
            {
                var before = SelectionManager.Instance.GetSelectionSnapshot();
                var after = new HashSet<SceneObject>(before);
                after.Remove(obj);
                var cmd = new Commands.SelectionCommand(before, after);
                if (!cmd.IsNoOp())
                    CommandManager.Instance.Execute(cmd);
            }
            // Rebuilds the list so the row's lock class and selection highlight match the new
            // state.
            Render();
        }
    }
}
