/*
 * Builds a keyboard-shortcut reference panel and the left-panel button that opens it, then shows
 * or hides the panel through a single SetOpen path. Build must run first, because it creates the
 * backdrop, card and toggle button that SetOpen writes to. It ends by closing the overlay so the
 * panel starts hidden. The toggle button, the close button, a pointer-down on the bare backdrop
 * and IDismissable.Dismiss all lead into SetOpen. SetOpen keeps _isOpen, the OverlayManager
 * registration, the backdrop's display and the button's active class in step. Each row is a plain
 * string, split into key-cap and separator labels when it is built.
 */
using System.Collections.Generic;
using UIOverhaul.Utilities;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class ShortcutOverlay : IDismissable
    {
        /// <summary>
        /// Outer layer that holds the card; its display style alone decides whether the overlay is
        /// visible.
        /// </summary>
        private VisualElement _backdrop;
        private VisualElement _card;
        private Button _toggleBtn;
        /// <summary>
        /// Mirrors the visible state; only SetOpen writes it.
        /// </summary>
        private bool _isOpen;

        public void Build(VisualElement overlayRoot, VisualElement leftPanel)
        {
            BuildOverlay(overlayRoot);
            BuildToggleButton(leftPanel);

            // The null-conditional skips pointer tracking when no AppShell instance exists, and
            // the overlay is still built.
            AppShell.Instance?.RegisterPanelPointerTracking(_backdrop);

            // Starts closed; this call also hides the backdrop and gives the button its inactive
            // style.
            SetOpen(false);
        }

        public void Toggle()
        {
            SetOpen(!_isOpen);
        }

        public bool IsOpen => _isOpen;

        private void BuildOverlay(VisualElement overlayRoot)
        {
            _backdrop = new VisualElement { name = "shortcut-overlay-backdrop" };
            _backdrop.AddToClassList("shortcut-overlay__backdrop");
            _backdrop.pickingMode = PickingMode.Position;
            // The check against target means presses on the card or its children, which become the
            // event target, leave the overlay open; only a press on the bare backdrop around the
            // card closes it.
            _backdrop.RegisterCallback<PointerDownEvent>(evt =>
            {
                if (evt.target == _backdrop)
                {
                    SetOpen(false);
                }
            }, TrickleDown.NoTrickleDown);
            overlayRoot.Add(_backdrop);

            _card = new VisualElement { name = "shortcut-overlay-card" };
            _card.AddToClassList("shortcut-overlay__card");
            // Position picking makes the card the event target for presses inside it, which the
            // backdrop handler above relies on.
            _card.pickingMode = PickingMode.Position;
            _backdrop.Add(_card);

            var header = new VisualElement();
            header.AddToClassList("shortcut-overlay__header");
            _card.Add(header);

            var title = new Label("Keyboard Shortcuts");
            title.AddToClassList("shortcut-overlay__title");
            header.Add(title);

            var closeBtn = new Button(() => { SetOpen(false); });
            closeBtn.AddToClassList("shortcut-overlay__close-btn");
            closeBtn.text = "✕";
            header.Add(closeBtn);
            TooltipHelper.RegisterTooltip(closeBtn, "Close");

            var scroll = new ScrollView(ScrollViewMode.Vertical);
            scroll.AddToClassList("shortcut-overlay__scroll");
            _card.Add(scroll);

            BuildSection(scroll, "TOOLS",
                new Row("Q", "Select tool"),
                new Row("W", "Measure tool"),
                new Row("E", "Create Shape tool"),
                new Row("R", "Open AI Render"));

            // The primary-modifier label is read once and inserted into the EDIT, DRAWING and
            // SELECTION rows, so those entries are not fixed text.
            var mod = InputUtil.PrimaryModifierLabel;
            BuildSection(scroll, "EDIT",
                new Row($"{mod} + Z", "Undo"),
                new Row($"{mod} + Y", "Redo"),
                new Row("Delete / Backspace", "Delete the selected products (or the active ground area in Create Shape tool)"),
                new Row("Esc", "Cancel current tool action"));

            BuildSection(scroll, "VIEW",
                new Row("F", "Frame selected (or all)"),
                new Row("Home", "Reset view"),
                new Row("Numpad 5", "Toggle 2D / 3D"),
                new Row("Numpad 7", "Top view"),
                new Row("Numpad 1", "Front view"),
                new Row("Numpad 3", "Right view"),
                new Row("Numpad 4", "Left view"),
                new Row("Numpad 9", "Isometric view"));

            BuildSection(scroll, "CAMERA (hold left mouse)",
                new Row("W A S D", "Move forward / left / back / right"),
                new Row("E / Q", "Move up / down (3D)"),
                new Row("Shift", "Sprint while moving"));

            BuildSection(scroll, "DRAWING",
                new Row("Enter", "Close polygon"),
                new Row("Right Click", "Close polygon"),
                new Row(mod + " (hold)", "Snap to grid while drawing"),
                new Row("Shift (hold)", "Axis-lock to horizontal / vertical in Point Draw"));

            BuildSection(scroll, "SELECTION",
                new Row("Shift + Click", "Toggle object in selection"),
                new Row(mod + " + Click", "Toggle object in selection"));
        }

        /// <summary>
        /// Adds the heading and its rows directly to parent as siblings, so sections are not
        /// wrapped in their own container and appear in call order.
        /// </summary>
        private void BuildSection(VisualElement parent, string label, params Row[] rows)
        {
            var sectionLabel = new Label(label);
            sectionLabel.AddToClassList("shortcut-overlay__section-label");
            parent.Add(sectionLabel);

            foreach (var row in rows)
            {
                parent.Add(BuildRow(row));
            }
        }

        private VisualElement BuildRow(Row row)
        {
            var rowEl = new VisualElement();
            rowEl.AddToClassList("shortcut-overlay__row");

            var keysRow = new VisualElement();
            keysRow.AddToClassList("shortcut-overlay__keys");
            // Each token becomes its own label; for example "Shift + Click" yields a "Shift" key,
            // a "+" separator and a "Click" key.
            foreach (var part in SplitKeys(row.Keys))
            {
                if (part == "+" || part == "/")
                {
                    var sep = new Label(part);
                    sep.AddToClassList("shortcut-overlay__key-sep");
                    keysRow.Add(sep);
                    continue;
                }

                var key = new Label(part);
                key.AddToClassList("shortcut-overlay__key");
                keysRow.Add(key);
            }
            rowEl.Add(keysRow);

            var desc = new Label(row.Description);
            desc.AddToClassList("shortcut-overlay__desc");
            rowEl.Add(desc);

            return rowEl;
        }

        /// <summary>
        /// An iterator, so tokens are produced lazily as BuildRow enumerates them.
        /// </summary>
        private static IEnumerable<string> SplitKeys(string input)
        {
            // Yields each key label and each "+"/"/" separator as its own token
            var buf = new System.Text.StringBuilder();
            foreach (var c in input)
            {
                // Spaces only end a token and are never emitted, so a run of spaces gives no empty
                // tokens, and "Numpad 5" becomes two keys, "Numpad" and "5".
                if (c == ' ')
                {
                    if (buf.Length > 0) { yield return buf.ToString(); buf.Clear(); }
                    continue;
                }
                if (c == '+' || c == '/')
                {
                    if (buf.Length > 0) { yield return buf.ToString(); buf.Clear(); }
                    yield return c.ToString();
                    continue;
                }
                buf.Append(c);
            }
            // Flushes the last token, which no trailing space or separator ended; an empty input
            // yields nothing.
            if (buf.Length > 0) yield return buf.ToString();
        }

        private void BuildToggleButton(VisualElement leftPanel)
        {
            // The button calls Toggle, so the same button both opens and closes the overlay.
            _toggleBtn = new Button(Toggle) { name = "shortcut-toggle-btn" };
            _toggleBtn.AddToClassList("tool-btn");
            _toggleBtn.AddToClassList("shortcut-toggle-btn");

            var icon = new Label("⌨");
            icon.AddToClassList("shortcut-toggle-btn__icon");
            _toggleBtn.Add(icon);

            leftPanel.Add(_toggleBtn);
            TooltipHelper.RegisterTooltip(_toggleBtn, "Keyboard Shortcuts (?)");
        }

        private void SetOpen(bool open)
        {
            // Every call reaches OverlayManager, including a close when the overlay is already
            // closed, as happens with the first SetOpen(false) in Build.
            if (open) OverlayManager.Instance.Register(this);
            else OverlayManager.Instance.Unregister(this);

            _isOpen = open;
            _backdrop.style.display = open ? DisplayStyle.Flex : DisplayStyle.None;
            // Highlights the toggle button while the overlay is open.
            _toggleBtn?.EnableInClassList("tool-btn--active", open);
        }

        /// <summary>
        /// An explicit interface member, reachable only through an IDismissable reference; it
        /// closes the overlay the same way the close button does.
        /// </summary>
        void IDismissable.Dismiss() => SetOpen(false);

        /// <summary>
        /// Immutable pair of a key string, later split by SplitKeys, and its description text.
        /// </summary>
        private readonly struct Row
        {
            public readonly string Keys;
            public readonly string Description;

            public Row(string keys, string description)
            {
                Keys = keys;
                Description = description;
            }
        }
    }
}
