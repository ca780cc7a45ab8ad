/*
 * Builds a collapsible user guide panel made of titled sections of icon-and-text rows, plus a
 * toggle button in the left panel. Build must run before Toggle. Build creates the panel under the
 * overlay root and adds the button to the left panel. It then registers the panel for pointer
 * tracking when AppShell has an instance, and closes the panel without animation. Opening and
 * closing only swap CSS classes on the panel and the button, so the motion and visibility come
 * from the style sheet. Each row's icon is a texture from Resources when one loads, and otherwise
 * a text or emoji glyph.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// User guide panel for the tool. Presented as a floating panel (not a
    /// permanent sidebar) so the canvas width doesn't shrink when it's open;
    /// its toggle button sits in the left panel. Contents are sectioned rows
    /// of icons with short descriptions.
    /// </summary>
    public class HelpPanel
    {
        private VisualElement _panel;
        private Button        _toggleBtn;
        private Button        _chevronBtn;
        /// <summary>
        /// Holds the state last passed to SetOpen; Toggle inverts it.
        /// </summary>
        private bool          _isOpen;

        public void Build(VisualElement overlayRoot, VisualElement leftPanel)
        {
            BuildPanel(overlayRoot);
            BuildToggleButton(leftPanel);
            // If AppShell.Instance is null, the panel is simply not registered for pointer
            // tracking.
            AppShell.Instance?.RegisterPanelPointerTracking(_panel);
            // The panel starts closed with animation suppressed, so it does not slide shut on
            // first render.
            SetOpen(false, animate: false);
        }

        /// <summary>
        /// Toggle requires Build to have run first, because SetOpen dereferences _panel without a
        /// null check.
        /// </summary>
        public void Toggle() => SetOpen(!_isOpen, animate: true);

        private void BuildPanel(VisualElement overlayRoot)
        {
            _panel = new VisualElement { name = "help-panel" };
            _panel.AddToClassList("help-panel");
            // Position picking makes the panel itself a pointer target, so clicks on it land on
            // the panel.
            _panel.pickingMode = PickingMode.Position;
            overlayRoot.Add(_panel);

            var header = new VisualElement { name = "help-panel-header" };
            header.AddToClassList("help-panel__header");
            _panel.Add(header);

            var titleIcon = new Label("?");
            titleIcon.AddToClassList("help-panel__title-icon");
            header.Add(titleIcon);

            var title = new Label("User Guide") { name = "help-panel-title" };
            title.AddToClassList("help-panel__title");
            header.Add(title);

            // The header chevron calls the same Toggle as the left-panel button, so both controls
            // keep _isOpen in step.
            _chevronBtn = new Button(Toggle) { name = "help-panel-chevron" };
            _chevronBtn.AddToClassList("help-panel__chevron-btn");
            var chevronIcon = new Label("›");
            chevronIcon.AddToClassList("help-panel__chevron-icon");
            _chevronBtn.Add(chevronIcon);
            header.Add(_chevronBtn);
            TooltipHelper.RegisterTooltip(_chevronBtn, "Close");

            var scrollView = new ScrollView(ScrollViewMode.Vertical)
            {
                name = "help-panel-scroll"
            };
            scrollView.AddToClassList("help-panel__scroll");
            _panel.Add(scrollView);

            // Sections appear in call order. Each one adds its label and then its rows directly
            // into the scroll view's content.
            BuildSection(scrollView, "BASIC TOOLS",
                new HelpEntry("lucide--mouse-pointer-2", "Select",
                    "Pick and edit models or ground areas."),
                new HelpEntry("lucide--ruler", "Measure",
                    "Measure distance between two points."));

            // Resource-icon entries (built with the constructor) and glyph entries (built with
            // HelpEntry.Glyph) can be mixed. A glyph entry never tries to load from Resources.
            BuildSection(scrollView, "DRAWING & GROUND",
                new HelpEntry("lucide--shapes", "Create Shape",
                    "Add rectangles, circles or polygons with a chosen material."),
                HelpEntry.Glyph("▲", "Polygon",
                    "In the Create Shape panel, click to place vertices one by one and close by clicking the first point."),
                HelpEntry.Glyph("✎", "Free Draw",
                    "In the Create Shape panel, hold and drag the mouse to sketch a freeform area."));

            BuildSection(scrollView, "VIEW & LAYOUT",
                HelpEntry.Glyph("3D", "2D / 3D View",
                    "Top-bar toggle between top-down and orbit camera modes."),
                new HelpEntry("lucide--eye", "Safezones",
                    "Top-bar button that shows or hides the safety zones around playground models."),
                HelpEntry.Glyph("☀", "Theme",
                    "Left-panel button that toggles between light and dark mode."),
                HelpEntry.Glyph("m", "Units",
                    "Top-bar button that switches between metric (m) and imperial (ft)."));

            // Constructor-built entries carry no glyph. If the named texture is missing from
            // Resources/Icons, the tile for that row stays empty.
            BuildSection(scrollView, "OBJECT OPERATIONS",
                new HelpEntry("alvobex-mark", "Product Catalog",
                    "Alvobex-branded button at the top of the left panel; opens a full-screen overlay listing all products. Click a card to download and drop the model into the scene."),
                new HelpEntry("rotate", "Rotate",
                    "Selection action bar button that turns the selected model around its vertical axis."),
                new HelpEntry("delete", "Delete",
                    "Selection action bar button that removes the selected model or ground area. The Delete / Backspace keys do the same."));

            BuildSection(scrollView, "OUTPUT & ACTIONS",
                HelpEntry.Glyph("📷", "Screenshot",
                    "Top-bar button that captures the current camera view as a PNG."),
                HelpEntry.Glyph("🖼", "Gallery",
                    "Top-bar button that browses saved screenshots and AI renders."),
                new HelpEntry("lucide--box", "Export 3D",
                    "Top-bar dropdown that saves the scene as a GLB or FBX model."),
                HelpEntry.Glyph("✨", "AI Render",
                    "Left-panel button that generates a photorealistic preview of the scene."));
        }

        /// <summary>
        /// params lets each call list any number of rows; a call with zero entries adds only the
        /// section label.
        /// </summary>
        private void BuildSection(VisualElement parent, string label, params HelpEntry[] entries)
        {
            var header = new Label(label);
            header.AddToClassList("help-panel__section-label");
            parent.Add(header);

            foreach (var entry in entries)
                parent.Add(BuildRow(entry));
        }

        private VisualElement BuildRow(HelpEntry entry)
        {
            var row = new VisualElement();
            row.AddToClassList("help-panel__row");

            var icon = new VisualElement();
            icon.AddToClassList("help-panel__icon-tile");
            Texture2D iconTexture = null;
            // The path is "Icons/" plus the resource name, so "lucide--ruler" loads
            // Resources/Icons/lucide--ruler. A missing asset returns null and falls through to the
            // glyph branch.
            if (!string.IsNullOrEmpty(entry.IconResource))
            {
                iconTexture = Resources.Load<Texture2D>("Icons/" + entry.IconResource);
            }

            // A texture takes priority over a glyph. With neither, the tile is still added, just
            // empty.
            if (iconTexture != null)
            {
                var img = new VisualElement();
                img.AddToClassList("help-panel__icon-img");
                img.style.backgroundImage = new StyleBackground(iconTexture);
                icon.Add(img);
            }
            else if (!string.IsNullOrEmpty(entry.IconGlyph))
            {
                // Emoji (UTF-16 surrogate pair) gets its own style class.
                bool isEmoji = char.IsHighSurrogate(entry.IconGlyph[0]);
                // Only the first char is tested. "3D" starts with '3', which is not a high
                // surrogate, so it gets the text class. Characters outside the Basic Multilingual
                // Plane begin with a high surrogate and get the emoji class.
                var glyph = new Label(entry.IconGlyph);
                glyph.AddToClassList("help-panel__icon-glyph");
                glyph.AddToClassList(isEmoji ? "help-panel__icon-glyph--emoji" : "help-panel__icon-glyph--text");
                icon.Add(glyph);
            }
            row.Add(icon);

            var text = new VisualElement();
            text.AddToClassList("help-panel__row-text");
            row.Add(text);

            var title = new Label(entry.Title);
            title.AddToClassList("help-panel__row-title");
            text.Add(title);

            var desc = new Label(entry.Description);
            desc.AddToClassList("help-panel__row-desc");
            text.Add(desc);

            return row;
        }

        private void BuildToggleButton(VisualElement leftPanel)
        {
            _toggleBtn = new Button(Toggle) { name = "help-toggle-btn" };
            // Shares the "tool-btn" class, whose "tool-btn--active" modifier SetOpen toggles to
            // show whether the panel is open.
            _toggleBtn.AddToClassList("tool-btn");
            _toggleBtn.AddToClassList("help-toggle-btn");

            var icon = new Label("?");
            icon.AddToClassList("help-toggle-btn__icon");
            _toggleBtn.Add(icon);

            leftPanel.Add(_toggleBtn);
            TooltipHelper.RegisterTooltip(_toggleBtn, "User Guide");
        }

        private void SetOpen(bool open, bool animate)
        {
            _isOpen = open;
            // The open and closed classes are always set as opposites, so exactly one of them is
            // present at any time.
            _panel.EnableInClassList("help-panel--open", open);
            _panel.EnableInClassList("help-panel--closed", !open);

            // Suppress the css transition for the initial style so the panel
            // starts at its rest state without a visible pop on first render.
            _panel.EnableInClassList("help-panel--no-anim", !animate);
            // When not animating, the no-anim class is removed 16 ms later through the panel's
            // scheduler. The rest state is styled first, and later toggles animate normally.
            if (!animate)
            {
                _panel.schedule.Execute(() =>
                    _panel.RemoveFromClassList("help-panel--no-anim"))
                    .StartingIn(16);
            }

            // The null-conditional covers a missing button. Within Build, BuildToggleButton has
            // already run before this point.
            _toggleBtn?.EnableInClassList("tool-btn--active", open);
        }

        /// <summary>
        /// Immutable description of one row. IconResource and IconGlyph are alternatives, and the
        /// constructors always leave at least one of them null.
        /// </summary>
        private readonly struct HelpEntry
        {
            public readonly string IconResource;
            public readonly string IconGlyph;
            public readonly string Title;
            public readonly string Description;

            /// <summary>
            /// Resource-icon form: IconGlyph is null, so BuildRow relies only on the texture for
            /// this entry.
            /// </summary>
            public HelpEntry(string iconResource, string title, string description)
            {
                IconResource = iconResource;
                IconGlyph = null;
                Title = title;
                Description = description;
            }

            /// <summary>
            /// A named factory is needed because a second public three-string constructor would
            /// clash with the resource one. It passes a null IconResource, so BuildRow skips the
            /// texture load and shows the glyph.
            /// </summary>
            public static HelpEntry Glyph(string glyph, string title, string description)
                => new HelpEntry(null, glyph, title, description);

            private HelpEntry(string iconResource, string iconGlyph, string title, string description)
            {
                IconResource = iconResource;
                IconGlyph = iconGlyph;
                Title = title;
                Description = description;
            }
        }
    }
}
