using System;
using System.Collections.Generic;
using System.IO;
using UIOverhaul.GroundArea;
using UIOverhaul.Tools;
using UIOverhaul.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Floating Create Shape submenu shown as an overlay.
    /// Contains drawing mode, area input, and pre-made shapes.
    /// </summary>
    public class ShapeSubmenu : IDismissable
    {
        private VisualElement _root;
        private VisualElement _container;
        private bool _isPointerOver;

        // Buttons for highlighting active drawing mode
        private Button _polygonDrawBtn;
        private Button _freeDrawBtn;
        private Button _penDrawBtn;

        private FloatField _areaField;

        public bool IsVisible =>
            _container != null && _container.style.display == DisplayStyle.Flex;

        public bool IsPointerOver => _isPointerOver && IsVisible;

        public void Build(VisualElement root)
        {
            _root = root;

            // --- Container ---
            _container = new VisualElement();
            _container.name = "shape-submenu";
            _container.style.display = DisplayStyle.None;
            _container.pickingMode = PickingMode.Position;
            _container.RegisterCallback<PointerEnterEvent>(_ => _isPointerOver = true);
            _container.RegisterCallback<PointerLeaveEvent>(_ => _isPointerOver = false);

            // --- Header with close button ---
            var headerRow = new VisualElement();
            headerRow.style.flexDirection = FlexDirection.Row;
            headerRow.style.justifyContent = Justify.SpaceBetween;
            headerRow.style.alignItems = Align.Center;

            var title = new Label("Create Area / Path");
            title.AddToClassList("submenu-title");
            headerRow.Add(title);

            var closeBtn = new Button(Hide)
            {
                text = "X",
                tooltip = "Close panel"
            };
            closeBtn.style.width = 24f;
            closeBtn.style.height = 24f;
            closeBtn.style.fontSize = 14f;
            closeBtn.style.unityTextAlign = TextAnchor.MiddleCenter;
            closeBtn.style.borderTopWidth = 0f;
            closeBtn.style.borderBottomWidth = 0f;
            closeBtn.style.borderLeftWidth = 0f;
            closeBtn.style.borderRightWidth = 0f;
            closeBtn.style.backgroundColor = Color.clear;
            closeBtn.style.color = new Color(0.6f, 0.6f, 0.6f);
            headerRow.Add(closeBtn);

            _container.Add(headerRow);

            // --- Drawing Mode ---
            var drawSection = new VisualElement();
            drawSection.AddToClassList("submenu-section");
            drawSection.Add(MakeSectionLabel("Drawing Mode"));

            var drawBtnRow = new VisualElement();
            drawBtnRow.AddToClassList("submenu-btn-row");

            _polygonDrawBtn = MakeDrawModeBtn("Polygon",
                "Click to place vertices one by one.\nClick near first point to close.",
                () => SetMode(CreateShapeTool.DrawMode.Point));
            _freeDrawBtn = MakeDrawModeBtn("Free Draw",
                "Hold mouse and draw freely.\nRelease to create closed polygon.",
                () => SetMode(CreateShapeTool.DrawMode.Free));
            _penDrawBtn = MakeDrawModeBtn("Pen",
                "Maya Bezier Curve Tool.\nClick = smooth anchor (auto-tangent).\nClick + drag = manual tangent override.\nBackspace deletes the last anchor.\nClick first point / Enter / right-click to finish.",
                () => SetMode(CreateShapeTool.DrawMode.PointPen));

            drawBtnRow.Add(_polygonDrawBtn);
            drawBtnRow.Add(_freeDrawBtn);
            drawBtnRow.Add(_penDrawBtn);
            drawSection.Add(drawBtnRow);

            _container.Add(drawSection);
            _container.Add(MakeDivider());

            // --- Area / Material options ---
            var optSection = new VisualElement();
            optSection.AddToClassList("submenu-section");

            var areaRow = MakeOptionRow($"Area ({UnitsManager.AreaUnitLabel})");
            _areaRowLabel = areaRow.Q<Label>();
            _areaField = new FloatField
            {
                value = UnitsManager.SquareMetersToDisplay(50f)
            };
            _areaField.AddToClassList("submenu-float-field");
            _areaField.RegisterValueChangedCallback(evt =>
            {
                var tool = GetTool();
                if (tool != null)
                    tool.PreMadeArea = UnitsManager.ParseAreaToSquareMeters(evt.newValue);
            });
            // Re-display value when units switch.
            UnitsManager.Instance.OnUnitsChanged += _ =>
            {
                if (_areaRowLabel != null)
                    _areaRowLabel.text = $"Area ({UnitsManager.AreaUnitLabel})";
                var tool = GetTool();
                if (_areaField != null && tool != null)
                    _areaField.SetValueWithoutNotify(UnitsManager.SquareMetersToDisplay(tool.PreMadeArea));
            };
            _areaField.RegisterCallback<FocusInEvent>(_ => SetTextFieldFocus(true));
            _areaField.RegisterCallback<FocusOutEvent>(_ => SetTextFieldFocus(false));
            ForceFieldStyle(_areaField);
            areaRow.Add(_areaField);
            optSection.Add(areaRow);

            var matRow = MakeOptionRow("Material");
            // Built-ins + custom entries + sentinel. Populated via RebuildMaterialDropdown
            // once the dropdown is set up below.
            _materialDropdown = new DropdownField(new List<string>(), 0);
            _materialDropdown.AddToClassList("submenu-dropdown");
            ForceFieldStyle(_materialDropdown);

            _materialDropdown.RegisterValueChangedCallback(OnMaterialDropdownChanged);
            matRow.Add(_materialDropdown);
            optSection.Add(matRow);

            // Right-click on the dropdown opens a context menu with Delete Custom
            // when a custom texture is the active selection.
            _materialDropdown.RegisterCallback<ContextClickEvent>(_ =>
                ShowCustomMaterialContextMenu());

            RebuildMaterialDropdown();

            // Refresh our list when the library changes (imports, deletes).
            CustomMaterialLibrary.OnLibraryChanged += RebuildMaterialDropdown;

            _container.Add(optSection);
            _container.Add(MakeDivider());

            // --- Pre-made shapes ---
            var shapeSection = new VisualElement();
            shapeSection.AddToClassList("submenu-section");
            shapeSection.Add(MakeSectionLabel("Pre-made Shapes"));

            var shapeGrid = new VisualElement();
            shapeGrid.AddToClassList("submenu-shape-grid");
            shapeGrid.Add(MakeShapeBtn("Square", "■",
                GroundAreaFactory.ShapeType.Square));
            shapeGrid.Add(MakeShapeBtn("Rect", "▬",
                GroundAreaFactory.ShapeType.Rectangle));
            shapeGrid.Add(MakeShapeBtn("Triangle", "▲",
                GroundAreaFactory.ShapeType.Triangle));
            shapeGrid.Add(MakeShapeBtn("Circle", "●",
                GroundAreaFactory.ShapeType.Circle));
            shapeGrid.Add(MakeShapeBtn("L-Shape", "┗",
                GroundAreaFactory.ShapeType.LShape));
            shapeSection.Add(shapeGrid);

            _container.Add(shapeSection);

            root.Add(_container);
        }

        public void Show()
        {
            if (_container == null) return;
            OverlayManager.Instance.Register(this);
            _container.style.display = DisplayStyle.Flex;
            UpdateDrawModeHighlight();
        }

        public void Hide()
        {
            if (_container != null)
                _container.style.display = DisplayStyle.None;

            // Cancel shape creation if leaving the submenu
            if (ToolManager.Instance != null &&
                ToolManager.Instance.ActiveToolType == ToolType.CreateShape)
            {
                ToolManager.Instance.SwitchTool(ToolType.Select);
            }

            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => Hide();

        // ------------------------------------------------------------------
        private void SetMode(CreateShapeTool.DrawMode mode)
        {
            GetTool()?.SetDrawMode(mode);
            UpdateDrawModeHighlight();
        }

        private void UpdateDrawModeHighlight()
        {
            var tool = GetTool();
            if (tool == null) return;

            bool polygonActive = tool.ActiveDrawMode == CreateShapeTool.DrawMode.Point ||
                                 tool.ActiveDrawMode == CreateShapeTool.DrawMode.OpenPath;
            _polygonDrawBtn?.EnableInClassList("submenu-btn--active", polygonActive);
            _freeDrawBtn?.EnableInClassList("submenu-btn--active",
                tool.ActiveDrawMode == CreateShapeTool.DrawMode.Free);
            _penDrawBtn?.EnableInClassList("submenu-btn--active",
                tool.ActiveDrawMode == CreateShapeTool.DrawMode.PointPen);
        }

        private readonly List<MaterialEntry> _materialEntries = new List<MaterialEntry>();

        /// <summary>
        /// Rebuilds the material dropdown's choices + value-index mapping from
        /// the live library. Preserves the current selection (falls back to
        /// the last valid pick if the previously-selected custom id has been
        /// deleted). Never leaves the field on the sentinel value.
        /// </summary>
        private void RebuildMaterialDropdown()
        {
            if (_materialDropdown == null) return;

            var tool = GetTool();
            var keepType = tool?.ActiveMaterial ?? GroundMaterialType.Grass;
            var keepCustom = tool?.ActiveCustomMaterialId;

            _materialEntries.Clear();
            var labels = new List<string>();

            // Built-ins first — stable order matches GroundMaterialDefs.All.
            foreach (var mat in GroundMaterialDefs.All)
            {
                _materialEntries.Add(new MaterialEntry
                {
                    Kind    = MaterialEntryKind.BuiltIn,
                    BuiltIn = mat,
                    Label   = GroundMaterialDefs.DisplayName(mat)
                });
                labels.Add(GroundMaterialDefs.DisplayName(mat));
            }

            // Custom entries (if any).
            var customs = CustomMaterialLibrary.All;
            if (customs.Count > 0)
            {
                foreach (var entry in customs)
                {
                    var label = $"★ {entry.DisplayName}";
                    _materialEntries.Add(new MaterialEntry
                    {
                        Kind     = MaterialEntryKind.Custom,
                        CustomId = entry.Id,
                        Label    = label
                    });
                    labels.Add(label);
                }
            }

            // Sentinel row at the end.
            _materialEntries.Add(new MaterialEntry
            {
                Kind  = MaterialEntryKind.AddCustomSentinel,
                Label = AddCustomLabel
            });
            labels.Add(AddCustomLabel);

            _materialDropdown.choices = labels;

            // Resolve the target display index via findIndex on the index map.
            // Custom selection wins if it still resolves; otherwise fall back
            // to the previously-selected built-in; otherwise index 0 (first
            // built-in from GroundMaterialDefs.All).
            int selectPos = -1;
            if (keepType == GroundMaterialType.Custom && !string.IsNullOrEmpty(keepCustom))
            {
                selectPos = _materialEntries.FindIndex(e =>
                    e.Kind == MaterialEntryKind.Custom && e.CustomId == keepCustom);
            }
            if (selectPos < 0)
            {
                selectPos = _materialEntries.FindIndex(e =>
                    e.Kind == MaterialEntryKind.BuiltIn && e.BuiltIn == keepType);
            }
            if (selectPos < 0) selectPos = 0;

            _materialDropdown.SetValueWithoutNotify(labels[selectPos]);
        }

        /// <summary>
        /// Dispatches dropdown change events via a label-equals lookup into
        /// the cached entry list. The sentinel branch reverts the dropdown
        /// silently and kicks off the library import flow.
        /// </summary>
        private void OnMaterialDropdownChanged(ChangeEvent<string> evt)
        {
            int pos = _materialEntries.FindIndex(e => e.Label == evt.newValue);
            if (pos < 0) return;

            var entry = _materialEntries[pos];
            switch (entry.Kind)
            {
                case MaterialEntryKind.BuiltIn:
                    var toolBuiltIn = GetTool();
                    if (toolBuiltIn != null)
                    {
                        toolBuiltIn.ActiveMaterial        = entry.BuiltIn;
                        toolBuiltIn.ActiveCustomMaterialId = null;
                    }
                    break;

                case MaterialEntryKind.Custom:
                    var toolCustom = GetTool();
                    if (toolCustom != null)
                    {
                        toolCustom.ActiveMaterial        = GroundMaterialType.Custom;
                        toolCustom.ActiveCustomMaterialId = entry.CustomId;
                    }
                    break;

                case MaterialEntryKind.AddCustomSentinel:
                    // Restore the previously-valid selection, then kick off
                    // the async import. Dropdown value is already updated to
                    // the sentinel by Unity; we overwrite it without emitting
                    // another ChangeEvent.
                    RestoreLastValidSelection();
                    PromptImportTexture();
                    break;
            }
        }

        /// <summary>
        /// Finds the entry best matching the tool's current selection and
        /// writes its label back silently (no ChangeEvent). Used after
        /// clicking the sentinel (which would otherwise leave the dropdown
        /// "stuck" on "+ Add custom texture…").
        /// </summary>
        private void RestoreLastValidSelection()
        {
            var tool = GetTool();
            if (tool == null) return;

            int pos;
            if (tool.ActiveMaterial == GroundMaterialType.Custom &&
                !string.IsNullOrEmpty(tool.ActiveCustomMaterialId))
            {
                pos = _materialEntries.FindIndex(e =>
                    e.Kind == MaterialEntryKind.Custom && e.CustomId == tool.ActiveCustomMaterialId);
            }
            else
            {
                pos = _materialEntries.FindIndex(e =>
                    e.Kind == MaterialEntryKind.BuiltIn && e.BuiltIn == tool.ActiveMaterial);
            }

            // Fall back to "first built-in" entry which always exists at index 0.
            if (pos < 0) pos = 0;

            _materialDropdown.SetValueWithoutNotify(_materialEntries[pos].Label);
        }

        private void PromptImportTexture()
        {
            // The async callback delivers an IList<ItemWithStream>; we take
            // the first selection only (single-pick UX).
            var extensions = new[]
            {
                new TriLibCore.SFB.ExtensionFilter("Image", "png", "jpg", "jpeg"),
            };

            TriLibCore.SFB.StandaloneFileBrowser.OpenFilePanelAsync(
                "Pick a texture", null, extensions, false,
                items =>
                {
                    if (items == null || items.Count == 0) return;
                    var item = items[0];
                    if (item == null || !item.HasData || string.IsNullOrEmpty(item.Name)) return;

                    string displayName = Path.GetFileNameWithoutExtension(item.Name);
                    var entry = CustomMaterialLibrary.Import(item.Name, displayName);
                    if (entry == null) return;

                    // Activate the new custom material on the current tool.
                    var tool = GetTool();
                    if (tool != null)
                    {
                        tool.ActiveMaterial        = GroundMaterialType.Custom;
                        tool.ActiveCustomMaterialId = entry.Id;
                    }

                    RebuildMaterialDropdown();
                });
        }

        /// <summary>
        /// Right-click context menu that appears only when a custom texture
        /// is the currently-active material. Provides a Delete action.
        /// </summary>
        private void ShowCustomMaterialContextMenu()
        {
            var tool = GetTool();
            if (tool == null) return;

            // Only show when the currently-applied material is a custom one.
            if (tool.ActiveMaterial != GroundMaterialType.Custom) return;
            string id = tool.ActiveCustomMaterialId;
            if (string.IsNullOrEmpty(id)) return;

            var menu = new GenericDropdownMenu();
            menu.AddItem("Delete this custom texture", false, () =>
            {
                CustomMaterialLibrary.Delete(id);
                // Fall back to first built-in.
                tool.ActiveMaterial        = GroundMaterialType.Grass;
                tool.ActiveCustomMaterialId = null;
                RebuildMaterialDropdown();
            });
            // Anchor the menu at the dropdown's world-space bounds.
            menu.DropDown(_materialDropdown.worldBound, _materialDropdown, false);
        }

        // ------------------------------------------------------------------
        private UIOverhaul.Tools.CreateShapeTool GetTool() =>
            ToolManager.Instance?.GetTool<UIOverhaul.Tools.CreateShapeTool>();

        private static void SetTextFieldFocus(bool focused)
        {
            if (ToolManager.Instance != null)
                ToolManager.Instance.UITextFieldHasFocus = focused;
        }

        // ------------------------------------------------------------------
        private Label MakeSectionLabel(string text)
        {
            var lbl = new Label(text);
            lbl.AddToClassList("submenu-section-label");
            return lbl;
        }

        private VisualElement MakeOptionRow(string label)
        {
            var row = new VisualElement();
            row.AddToClassList("submenu-option-row");
            row.Add(new Label(label));
            return row;
        }

        private Button MakeDrawModeBtn(string label, string tooltipText, Action onClick)
        {
            var btn = new Button(onClick) { text = label, tooltip = tooltipText };
            btn.AddToClassList("submenu-btn");
            btn.style.fontSize = 12f;
            btn.style.minWidth = 80f;
            return btn;
        }

        private Button MakeShapeBtn(string tooltip, string icon, GroundAreaFactory.ShapeType shape)
        {
            var btn = new Button(() => GetTool()?.CreatePreMade(shape));
            btn.AddToClassList("submenu-shape-btn");
            btn.tooltip = tooltip;

            var iconLabel = new Label(icon);
            iconLabel.AddToClassList("submenu-shape-icon");
            btn.Add(iconLabel);

            var nameLabel = new Label(tooltip);
            nameLabel.AddToClassList("submenu-shape-name");
            btn.Add(nameLabel);

            return btn;
        }

        private VisualElement MakeDivider()
        {
            var div = new VisualElement();
            div.AddToClassList("submenu-divider");
            return div;
        }

        /// <summary>
        /// Force theme colors on dropdown/float fields AND their inner elements.
        /// UIToolkit's dark theme overrides USS with its own defaults; inline
        /// styles on both the field and its children ensure the text stays visible.
        /// </summary>
        private static readonly List<VisualElement> _styledFields = new List<VisualElement>();
        private static bool _themeListenerAdded;

        private static void ForceFieldStyle(VisualElement field)
        {
            _styledFields.Add(field);

            field.RegisterCallback<AttachToPanelEvent>(_ =>
            {
                field.schedule.Execute(() =>
                {
                    ForceDescendantColors(field);
                }).ExecuteLater(50);
            });
            field.RegisterCallback<GeometryChangedEvent>(_ =>
            {
                ForceDescendantColors(field);
            });
            field.schedule.Execute(() =>
            {
                ForceDescendantColors(field);
            }).ExecuteLater(100);

            // Refresh styled fields when the app theme switches
            if (!_themeListenerAdded && AppShell.Instance != null)
            {
                _themeListenerAdded = true;
                AppShell.Instance.OnThemeChanged += _ => RefreshAllFields();
            }
        }

        private static void RefreshAllFields()
        {
            foreach (var f in _styledFields)
                ForceDescendantColors(f);
        }

        private static void ForceDescendantColors(VisualElement root)
        {
            var isLight = AppShell.Instance != null && AppShell.Instance.CurrentTheme == ShellTheme.Light;
            var textColor   = isLight
                ? new Color(0.15f, 0.15f, 0.15f)
                : new Color(0.86f, 0.86f, 0.86f);
            var inputBg     = isLight
                ? new Color(0.92f, 0.92f, 0.92f)
                : new Color(0.20f, 0.20f, 0.20f);
            var inputBorder = isLight
                ? new Color(0.78f, 0.78f, 0.78f)
                : new Color(0.15f, 0.15f, 0.15f);

            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var el = stack.Pop();
                if (el is TextElement)
                {
                    el.style.color    = textColor;
                    el.style.fontSize = 12;
                }
                // Input fields (FloatField text input, DropdownField button)
                // need explicit bg + border so they stay visible against
                // the sidebar panel — no outlines without this.
                foreach (var cls in el.GetClasses())
                {
                    if (cls.Contains("input"))
                    {
                        el.style.backgroundColor = inputBg;
                        el.style.borderTopColor = el.style.borderBottomColor =
                            el.style.borderLeftColor = el.style.borderRightColor = inputBorder;
                        break;
                    }
                }
                foreach (var child in el.Children())
                    stack.Push(child);
            }
        }
        // Cached references used in the units-change handler.
        private Label _areaRowLabel;

        // Material dropdown — rebuilt live from CustomMaterialLibrary so
        // newly imported textures appear instantly and deleted ones disappear.
        private DropdownField _materialDropdown;

        // The "add custom texture" sentinel is at a fixed label so a pick
        // of it can be detected and reverted.
        private const string AddCustomLabel = "+ Add custom texture…";

        private enum MaterialEntryKind { BuiltIn, Custom, AddCustomSentinel }

        private struct MaterialEntry
        {
            public MaterialEntryKind Kind;
            public GroundMaterialType BuiltIn;
            public string CustomId;
            public string Label;
        }
    }
}
