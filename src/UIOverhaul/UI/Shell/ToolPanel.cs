/*
 * Builds the shell's vertical tool strip by adding icon buttons, dividers and state toggles to one
 * container in a fixed order, with a flexible spacer pushing the theme toggle to the far end.
 * Three tool buttons switch tools through ToolManager and are tracked so OnToolChanged can move
 * the active highlight and show the shape submenu only for CreateShape. The other buttons open
 * overlays or a menu. The products, safezone, unit and theme toggles draw their state once at
 * build time and then follow their owner's change event, so clicks only flip the source state.
 */
using System;
using System.Collections.Generic;
using UIOverhaul.Tools;
using UIOverhaul.Export;
using UIOverhaul.AIRender;
using UIOverhaul.Screenshot;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Selection;
using UIOverhaul.Units;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Keeps the buttons and icons whose look changes after build so event handlers can restyle
    /// them; those handlers are attached inside Build, so they never run before the elements exist.
    /// </summary>
    public class ToolPanel
    {
        /// <summary>
        /// Only Select, Measure and CreateShape are added through AddToolButton, so only those
        /// three can carry the active-tool highlight.
        /// </summary>
        private readonly Dictionary<ToolType, Button> _buttons = new Dictionary<ToolType, Button>();
        /// <summary>
        /// Starts at the enum's default value; the first OnToolChanged call tries to clear a
        /// highlight on that type, which does nothing because none has been set yet.
        /// </summary>
        private ToolType _activeType;
        private ShapeSubmenu _shapeSubmenu;
        /// <summary>
        /// Null until Build has run.
        /// </summary>
        public ShapeSubmenu ShapeSubmenu => _shapeSubmenu;
        private VisualElement _safezoneToggleIcon;
        private Button _safezoneBtn;
        private VisualElement _productsToggleIcon;
        private Button _productsBtn;

        /// <summary>
        /// Kept so UpdateUnitVisual can restyle the two letters whenever the unit system changes.
        /// </summary>
        private Label _unitLetterMetric;
        private Label _unitLetterImperial;
        private Button _unitBtn;

        public void Build(VisualElement container)
        {
            // 1. Product Catalog
            BuildCatalogButton(container);
            AddDivider(container);

            // 2. Core Tools
            AddToolButton(container, ToolType.Select, "lucide--mouse-pointer-2", "Select");

            AddDivider(container);

            // 3. Annotation tools (Measure, Create Shape)
            AddToolButton(container, ToolType.Measure, "lucide--ruler", "Measure");
            AddToolButton(container, ToolType.CreateShape, "lucide--shapes", "Create Shape");

            // 4. Scene tools — Environment
            BuildEnvironmentButton(container);

            AddDivider(container);

            // AI Render
            BuildAIRenderButton(container);

            // Screenshot
            BuildScreenshotButton(container);

            // Gallery
            BuildGalleryButton(container);

            // 3D Export
            BuildExport3DButton(container);

            AddDivider(container);

            // Products show/hide
            BuildProductsToggle(container);

            // Safezone show/hide
            BuildSafezoneToggle(container);

            // Units toggle (below safezone)
            BuildUnitToggle(container);

            // Spacer (pushes theme toggle to the bottom)
            var spacer = new VisualElement();
            // Taking all leftover space in the container places the theme toggle added after it at
            // the far end of the strip.
            spacer.style.flexGrow = 1f;
            container.Add(spacer);

            // Theme toggle
            BuildThemeToggle(container);

            // Build shape submenu as a sibling floating panel inside the left wing
            var wingContainer = container.parent ?? container;
            // The submenu goes into wingContainer, the container's parent, so it sits beside the
            // tool column rather than inside it. It falls back to the column itself when the
            // column has no parent yet.
            _shapeSubmenu = new ShapeSubmenu();
            _shapeSubmenu.Build(wingContainer);

            // Subscribe to tool changes
            ToolManager.Instance.OnToolChanged += OnToolChanged;
            // Called by hand to paint the current tool's highlight and submenu state. It must come
            // after the submenu is created, or the null-conditional calls would skip showing it
            // when CreateShape is already active.
            OnToolChanged(ToolManager.Instance.ActiveToolType);
        }

        /// <summary>Adds a tool button showing the icon image and attaches a text tooltip.</summary>
        private void AddToolButton(VisualElement parent, ToolType type, string iconResource, string tooltip)
        {
            // The click only asks ToolManager to switch; the highlight moves later when
            // OnToolChanged fires, so the buttons stay in sync with tool switches made any other
            // way.
            var btn = new Button(() =>
            {
                ToolManager.Instance.SwitchTool(type);
            });
            // The element name comes from the enum name, e.g. ToolType.CreateShape gives
            // tool-createshape.
            btn.name = "tool-" + type.ToString().ToLower();
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            // Icons load by name from a Resources folder; if the texture is missing the button is
            // blank but still clickable and still gets its tooltip.
            var tex = Resources.Load<Texture2D>("Icons/" + iconResource);
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
            }

            btn.Add(inner);
            parent.Add(btn);

            // Indexed by tool type so OnToolChanged can look up the button to highlight.
            _buttons[type] = btn;
            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        private void AddDivider(VisualElement parent)
        {
            var divider = new VisualElement();
            divider.AddToClassList("tool-btn-divider");
            parent.Add(divider);
        }

        private void OnToolChanged(ToolType newType)
        {
            // The old highlight is removed before the new one is added, so at most one tracked
            // button carries the active class; a type with no button clears the old highlight and
            // adds none.
            if (_buttons.TryGetValue(_activeType, out var old))
                old.RemoveFromClassList("tool-btn--active");

            if (_buttons.TryGetValue(newType, out var active))
                active.AddToClassList("tool-btn--active");

            _activeType = newType;

            // The submenu is visible only while CreateShape is active; the null checks cover calls
            // made before the submenu exists.
            if (newType == ToolType.CreateShape)
                _shapeSubmenu?.Show();
            else
                _shapeSubmenu?.Hide();
        }

        /// <summary>
        /// Buttons built here and in the other Build methods are not stored in _buttons, so they
        /// never receive the active-tool highlight.
        /// </summary>
        private void BuildCatalogButton(VisualElement container)
        {
            var btn = new Button(() => { ProductCatalogOverlay.Instance.Toggle(); });
            btn.name = "tool-catalog";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");
            // An inline white tint leaves the texture's own colours unchanged and overrides any
            // tint a style sheet gives tool-btn-icon.
            inner.style.unityBackgroundImageTintColor = Color.white;

            var tex = Resources.Load<Texture2D>("Icons/alvobex-mark");
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
            }

            btn.Add(inner);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Product Catalog");
        }

        private void BuildEnvironmentButton(VisualElement container)
        {
            var btn = new Button(() => { EnvironmentPanel.Instance.Toggle(); });
            btn.name = "tool-environment";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/lucide--tree-pine");
            if (tex != null)
                inner.style.backgroundImage = new StyleBackground(tex);

            btn.Add(inner);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Environment");
        }

        private void BuildAIRenderButton(VisualElement container)
        {
            var btn = new Button(() => { AIRenderOverlay.Instance.Toggle(); });
            btn.name = "tool-airender";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/ai-render-icon");
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
            }
            else
            {
                // Fallback: sparkle emoji as text
                var fallback = new Label("✨");
                fallback.style.fontSize = 20;
                fallback.style.unityTextAlign = TextAnchor.MiddleCenter;
                // Percent sizes make the label fill the icon box, so MiddleCenter alignment
                // centres the glyph within it.
                fallback.style.width = Length.Percent(100);
                fallback.style.height = Length.Percent(100);
                inner.Add(fallback);
            }

            btn.Add(inner);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "AI Render Studio");
        }

        private void BuildScreenshotButton(VisualElement container)
        {
            // Calls Show rather than Toggle, unlike the catalog, environment and AI render
            // buttons.
            var btn = new Button(() => { ScreenshotOverlay.Instance.Show(); });
            btn.name = "tool-screenshot";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/screenshot-icon");
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
            }
            else
            {
                var fallback = new Label("📷");
                fallback.style.fontSize = 18;
                fallback.style.unityTextAlign = TextAnchor.MiddleCenter;
                fallback.style.width = Length.Percent(100);
                fallback.style.height = Length.Percent(100);
                inner.Add(fallback);
            }

            btn.Add(inner);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Screenshot");
        }

        private void BuildGalleryButton(VisualElement container)
        {
            // Opens the gallery through the same overlay the screenshot button uses.
            var btn = new Button(() => { ScreenshotOverlay.Instance.ShowGallery(); });
            btn.name = "tool-gallery";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/gallery-icon");
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
            }
            else
            {
                var fallback = new Label("🖼");
                fallback.style.fontSize = 18;
                fallback.style.unityTextAlign = TextAnchor.MiddleCenter;
                fallback.style.width = Length.Percent(100);
                fallback.style.height = Length.Percent(100);
                inner.Add(fallback);
            }

            btn.Add(inner);
            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Gallery");
        }

        private void BuildExport3DButton(VisualElement container)
        {
            // Created without a click action because the handler needs btn as the menu anchor, and
            // a lambda in btn's own initializer cannot read the still-unassigned variable; the
            // handler is attached once btn exists.
            var btn = new Button();
            btn.name = "tool-export3d";
            btn.AddToClassList("tool-btn");

            var inner = new VisualElement();
            inner.AddToClassList("tool-btn-icon");

            // Use existing Lucide cube icon
            var tex = Resources.Load<Texture2D>("Icons/lucide--box");
            if (tex != null)
            {
                inner.style.backgroundImage = new StyleBackground(tex);
                // The icon element is added only in this branch; without the texture, a text label
                // goes straight into the button and inner is never attached.
                btn.Add(inner);
            }
            else
            {
                var fallback = new Label("3D");
                fallback.AddToClassList("tool-btn-text");
                btn.Add(fallback);
            }

            btn.clicked += () => Show3DExportMenu(btn);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "3D Export");
        }

        private void Show3DExportMenu(VisualElement anchor)
        {
            // A fresh menu is built on every click; false leaves both items unchecked.
            var menu = new GenericDropdownMenu();
            menu.AddItem("Export GLB...", false, () => SceneExporter.Instance.ExportGlb());
            menu.AddItem("Export FBX...", false, () => SceneExporter.Instance.ExportFbx());
            // The anchor's world rectangle places the dropdown against the button.
            menu.DropDown(anchor.worldBound, anchor);
        }

        private void BuildProductsToggle(VisualElement container)
        {
            _productsBtn = new Button(() =>
            {
                // The click only flips the registry's state; the icon follows through the
                // OnVisibilityChanged subscription, not here.
                bool visible = SceneObjectRegistry.AreProductsVisible;
                SceneObjectRegistry.SetAllVisible(!visible);
            });
            _productsBtn.name = "tool-products";
            _productsBtn.AddToClassList("tool-btn");

            _productsToggleIcon = new VisualElement();
            _productsToggleIcon.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/playground-icon");
            if (tex != null)
            {
                _productsToggleIcon.style.backgroundImage = new StyleBackground(tex);
            }

            _productsBtn.Add(_productsToggleIcon);
            container.Add(_productsBtn);

            // Set initial state
            UpdateProductsVisual(SceneObjectRegistry.AreProductsVisible);

            // Subscribe to changes
            SceneObjectRegistry.OnVisibilityChanged += UpdateProductsVisual;
        }

        /// <summary>
        /// Visible products keep the icon at full opacity and hidden ones dim it to 0.35. The
        /// tooltip is re-registered to name the action the next click performs.
        /// </summary>
        private void UpdateProductsVisual(bool visible)
        {
            if (_productsToggleIcon != null)
            {
                _productsToggleIcon.style.opacity = visible ? 1f : 0.35f;
            }

            TooltipHelper.RegisterTooltip(_productsBtn, visible ? "Hide Scene Products" : "Show Scene Products");
        }
        private void BuildSafezoneToggle(VisualElement container)
        {
            _safezoneBtn = new Button(() =>
            {
                // Same pattern as the products toggle, but the state lives on the manager instance
                // rather than a static registry.
                var manager = Safezone.SafezoneManager.Instance;
                manager.SetAllVisible(!manager.AreSafezonesVisible);
            });
            _safezoneBtn.name = "tool-safezone";
            _safezoneBtn.AddToClassList("tool-btn");

            _safezoneToggleIcon = new VisualElement();
            _safezoneToggleIcon.AddToClassList("tool-btn-icon");

            var tex = Resources.Load<Texture2D>("Icons/safezone-icon");
            if (tex != null)
            {
                _safezoneToggleIcon.style.backgroundImage = new StyleBackground(tex);
            }

            _safezoneBtn.Add(_safezoneToggleIcon);
            container.Add(_safezoneBtn);

            // Set initial state
            UpdateSafezoneVisual(Safezone.SafezoneManager.Instance.AreSafezonesVisible);

            // Subscribe to changes
            Safezone.SafezoneManager.Instance.OnVisibilityChanged += UpdateSafezoneVisual;
        }

        private void UpdateSafezoneVisual(bool visible)
        {
            if (_safezoneToggleIcon != null)
            {
                _safezoneToggleIcon.style.opacity = visible ? 1f : 0.35f;
            }

            TooltipHelper.RegisterTooltip(_safezoneBtn, visible ? "Hide Safezones" : "Show Safezones");
        }

        private void BuildUnitToggle(VisualElement container)
        {
            _unitBtn = new Button(() =>
            {
                // Toggle only flips the unit system; the letters change through the OnUnitsChanged
                // subscription.
                UnitsManager.Instance.Toggle();
            });
            _unitBtn.name = "tool-unit";
            _unitBtn.AddToClassList("tool-btn");

            var stack = new VisualElement();
            stack.AddToClassList("tool-btn-unit-stack");
            // Ignoring picking on the stack and its labels lets pointer events fall through to the
            // button, so clicks and the button's tooltip work anywhere over the letters.
            stack.pickingMode = PickingMode.Ignore;

            _unitLetterMetric = new Label("m");
            _unitLetterMetric.AddToClassList("tool-btn-unit-letter");
            _unitLetterMetric.pickingMode = PickingMode.Ignore;

            var sep = new Label("/");
            sep.AddToClassList("tool-btn-unit-separator");
            sep.pickingMode = PickingMode.Ignore;

            _unitLetterImperial = new Label("ft");
            _unitLetterImperial.AddToClassList("tool-btn-unit-letter");
            _unitLetterImperial.pickingMode = PickingMode.Ignore;

            stack.Add(_unitLetterMetric);
            stack.Add(sep);
            stack.Add(_unitLetterImperial);

            _unitBtn.Add(stack);
            container.Add(_unitBtn);

            UpdateUnitVisual(UnitsManager.Instance.Current);
            UnitsManager.Instance.OnUnitsChanged += UpdateUnitVisual;
        }

        private void UpdateUnitVisual(UnitSystem sys)
        {
            // Any system other than Metric is shown as imperial: Metric makes m active and ft
            // inactive, otherwise the two swap.
            bool isMetric = sys == UnitSystem.Metric;

            if (_unitLetterMetric != null)
            {
                // Active and inactive classes are set as complementary pairs, so after each update
                // every letter carries exactly one of them.
                _unitLetterMetric.EnableInClassList("tool-btn-unit-letter--active", isMetric);
                _unitLetterMetric.EnableInClassList("tool-btn-unit-letter--inactive", !isMetric);
            }
            if (_unitLetterImperial != null)
            {
                _unitLetterImperial.EnableInClassList("tool-btn-unit-letter--active", !isMetric);
                _unitLetterImperial.EnableInClassList("tool-btn-unit-letter--inactive", isMetric);
            }

            // The tooltip names both the system the next click switches to and the current one.
            TooltipHelper.RegisterTooltip(_unitBtn,
                isMetric ? "Switch to Imperial (ft) — Current: Metric (m)" : "Switch to Metric (m) — Current: Imperial (ft)");
        }

        private void BuildThemeToggle(VisualElement container)
        {
            var btn = new Button(() => { AppShell.Instance.ToggleTheme(); });
            btn.name = "theme-toggle";
            btn.AddToClassList("tool-btn");
            btn.AddToClassList("theme-toggle-btn");

            // Its text is set only by ApplyThemeVisual, which runs right below and again on every
            // theme change.
            var label = new Label();
            label.AddToClassList("theme-toggle-label");
            btn.Add(label);

            container.Add(btn);
            TooltipHelper.RegisterTooltip(btn, "Toggle Light/Dark Theme");

            // ApplyThemeVisual is a local function declared further down; it captures label, so
            // the handler updates this button's label.
            ApplyThemeVisual(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += ApplyThemeVisual;

            void ApplyThemeVisual(ShellTheme theme)
            {
                // Dark shows a sun and Light a moon, the icon of the theme a click switches to. A
                // value that is neither Dark nor Light gets the moon and neither class.
                label.text = theme == ShellTheme.Dark ? "☀" : "☾";
                label.EnableInClassList("theme-icon--dark", theme == ShellTheme.Dark);
                label.EnableInClassList("theme-icon--light", theme == ShellTheme.Light);
            }
        }
    }
}
