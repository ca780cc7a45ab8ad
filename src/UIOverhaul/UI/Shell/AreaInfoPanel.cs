/*
 * Shows and edits the ground area currently selected in GroundAreaManager. Build creates the
 * hidden container with a name field, area and length readouts, a material dropdown, and border
 * and delete buttons, then subscribes Refresh to selection, modification and unit changes. Refresh
 * binds _boundArea and loads values into the controls without change notifications, while user
 * edits write back through _boundArea. Static helpers recolour text and input elements of the
 * styled fields for the current theme, again after attach, on geometry changes, after a delay and
 * on theme changes.
 */
using UIOverhaul.GroundArea;
using UIOverhaul.Tools;
using UIOverhaul.Units;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Right-sidebar panel mounted at the top of the Levels column.
    /// Revit's Properties palette shows when something whose properties
    /// are editable is selected; this replicates that pattern for ground
    /// areas — Name field at the top, then read-only Area, then material
    /// dropdown. All three reflect the live selection.
    ///
    /// <para>Rebuilds itself from the selected GroundArea. Edits to the
    /// Name field route through the GroundArea.AreaName setter.</para>
    /// </summary>
    public class AreaInfoPanel
    {
        /// <summary>
        /// Hidden until Refresh finds an active selected area.
        /// </summary>
        private VisualElement _container;
        private TextField _nameField;
        private Label _areaLabel;
        private Label _lengthLabel;
        private DropdownField _materialDropdown;
        private Button _borderToggleBtn;
        /// <summary>
        /// Null while the panel is hidden; every edit handler returns without effect when it is
        /// null.
        /// </summary>
        private GroundArea.GroundArea _boundArea;   // the area this panel is currently editing

        /// <summary>
        /// Call once per panel; the subscriptions at the end are never removed.
        /// </summary>
        public void Build(VisualElement parent)
        {
            _container = new VisualElement { name = "area-info-panel" };
            _container.style.display = DisplayStyle.None;

            // Header
            var header = new VisualElement();
            header.AddToClassList("area-info-header");
            var headerLabel = new Label("Area Details") { name = "area-info-title-label" };
            header.Add(headerLabel);
            _container.Add(header);

            // Name (editable)
            var nameRow = MakeRow("Name");
            _nameField = new TextField();
            _nameField.AddToClassList("area-info-text-field");
            // Every keystroke renames the bound area at once; Refresh loads the name with
            // SetValueWithoutNotify, so displaying a selection never writes back.
            _nameField.RegisterValueChangedCallback(e =>
            {
                if (_boundArea != null)
                    _boundArea.AreaName = e.newValue;
            });
            // While the field has focus, ToolManager.UITextFieldHasFocus is true, and it is
            // cleared on focus loss.
            _nameField.RegisterCallback<FocusInEvent>(_ => SetTextFieldFocus(true));
            _nameField.RegisterCallback<FocusOutEvent>(_ => SetTextFieldFocus(false));
            ForceFieldStyle(_nameField);
            nameRow.Add(_nameField);
            _container.Add(nameRow);

            // Area (read-only)
            var areaRow = MakeRow("Area");
            // Placeholder text, replaced by the first Refresh.
            _areaLabel = new Label("0.0 m²");
            _areaLabel.AddToClassList("area-info-value");
            areaRow.Add(_areaLabel);
            _container.Add(areaRow);

            // Length (read-only, perimeter for closed floors, total length for open walls)
            var lengthRow = MakeRow("Length");
            _lengthLabel = new Label("0.0 m");
            _lengthLabel.AddToClassList("area-info-value");
            lengthRow.Add(_lengthLabel);
            _container.Add(lengthRow);

            // Material
            var matRow = MakeRow("Material");
            // Choices follow GroundMaterialDefs.All order, so choice i maps to All[i];
            // OnMaterialChanged depends on this to turn a name back into a material.
            var matNames = new System.Collections.Generic.List<string>();
            foreach (var m in GroundMaterialDefs.All)
                matNames.Add(GroundMaterialDefs.DisplayName(m));
            _materialDropdown = new DropdownField(matNames, 0);
            _materialDropdown.AddToClassList("area-info-dropdown");
            _materialDropdown.RegisterValueChangedCallback(OnMaterialChanged);
            ForceFieldStyle(_materialDropdown);
            matRow.Add(_materialDropdown);
            _container.Add(matRow);

            // Border toggle
            _borderToggleBtn = new Button(OnToggleBorder) { text = "Add Border" };
            _borderToggleBtn.AddToClassList("area-info-border-btn");
            _container.Add(_borderToggleBtn);

            var deleteBtn = new Button(OnDelete) { text = "Delete" };
            deleteBtn.AddToClassList("area-info-delete-btn");
            _container.Add(deleteBtn);

            parent.Add(_container);

            // Unit changes only reformat the labels by calling Refresh.
            GroundAreaManager.Instance.OnSelectionChanged += Refresh;
            GroundAreaManager.Instance.OnAreaModified += Refresh;
            UnitsManager.Instance.OnUnitsChanged += _ => Refresh();
        }

        /// <summary>
        /// Shows the panel for the current selection, or hides it and unbinds.
        /// </summary>
        public void Refresh()
        {
            var area = GroundAreaManager.Instance.SelectedArea;
            // Hide when nothing is selected OR the selected area's
            // GameObject is no longer active in the hierarchy.
            if (area == null || !area.gameObject.activeInHierarchy)
            {
                // Unbinding here stops edits from reaching an area that is no longer selected or
                // active.
                _container.style.display = DisplayStyle.None;
                _boundArea = null;
                return;
            }
            // Bound before the controls are filled, so the border label below reads the right
            // area.
            _boundArea = area;
            _container.style.display = DisplayStyle.Flex;
            // Without notify, so loading the name does not call the AreaName setter.
            _nameField.SetValueWithoutNotify(area.AreaName);

            // Only show the Area row for closed floor plans; open walls
            // don't have a meaningful area.
            _areaLabel.parent.style.display =
                area.IsOpen ? DisplayStyle.None : DisplayStyle.Flex;
            // The area text is still computed for open walls even though its row is hidden.
            _areaLabel.text = UnitsManager.FormatArea(area.CalculateArea());
            // The material below is shown by display name; a material missing from All is shown by
            // its own name, and SetValueWithoutNotify does not trigger OnMaterialChanged.
            _lengthLabel.text = UnitsManager.FormatLength(area.GetTotalLength());

            // Update dropdown without firing change callback
            int matIdx = System.Array.IndexOf(GroundMaterialDefs.All, area.MaterialType);
            // A custom texture is not one of the choices: show its type ("Custom"), not the last area's.
            _materialDropdown.SetValueWithoutNotify(GroundMaterialDefs.DisplayName(
                matIdx >= 0 ? GroundMaterialDefs.All[matIdx] : area.MaterialType));
            // Runs after binding, so the button text matches this area's HasBorder.
            UpdateBorderToggleVisual();
        }

        private void OnToggleBorder()
        {
            if (_boundArea == null) return;
            // Flips the bound area's flag and then updates the button label to match.
            _boundArea.HasBorder = !_boundArea.HasBorder;
            UpdateBorderToggleVisual();
        }

        private void UpdateBorderToggleVisual()
        {
            if (_boundArea == null) return;
            _borderToggleBtn.text = _boundArea.HasBorder ? "Remove Border" : "Add Border";
        }

        /// <summary>
        /// Rebuilds the choice names in the same order as Build and maps the picked name to an
        /// index; for example, choices [A, B, C] with B picked give idx 1, which sets All[1]. An
        /// unmatched name sets nothing but still refreshes.
        /// </summary>
        private void OnMaterialChanged(ChangeEvent<string> evt)
        {
            if (_boundArea == null) return;
            var matNames = new System.Collections.Generic.List<string>();
            foreach (var m in GroundMaterialDefs.All)
                matNames.Add(GroundMaterialDefs.DisplayName(m));
            int idx = matNames.IndexOf(evt.newValue);
            if (idx >= 0)
                _boundArea.SetMaterial(GroundMaterialDefs.All[idx], null);
            // Reloads the controls from the area after the material change.
            Refresh(); // refresh colors after material change
        }

        private void OnDelete()
        {
            // Acts on the manager's current selection, which Refresh keeps the same as _boundArea.
            GroundAreaManager.Instance.DeleteSelected();
        }

        private static void SetTextFieldFocus(bool focused)
        {
            // ToolManager may not exist yet, so the flag is written only when it does.
            if (UIOverhaul.Tools.ToolManager.Instance != null)
                UIOverhaul.Tools.ToolManager.Instance.UITextFieldHasFocus = focused;
        }

        /// <summary>
        /// Shared by every panel instance; each field passed to ForceFieldStyle stays listed so
        /// theme changes can recolour it.
        /// </summary>
        private static readonly System.Collections.Generic.List<VisualElement> _styledFields = new System.Collections.Generic.List<VisualElement>();
        /// <summary>
        /// Ensures only one theme subscription is made across all instances.
        /// </summary>
        private static bool _themeListenerAdded;

        /// <summary>
        /// Colours are applied at three moments: 50 ms after each attach, on every geometry change,
        /// and 100 ms after this call.
        /// </summary>
        private static void ForceFieldStyle(VisualElement field)
        {
            _styledFields.Add(field);
            field.RegisterCallback<AttachToPanelEvent>(_ =>
            {
                field.schedule.Execute(() => ForceDescendantColors(field)).ExecuteLater(50);
            });
            field.RegisterCallback<GeometryChangedEvent>(_ =>
            {
                ForceDescendantColors(field);
            });
            field.schedule.Execute(() => ForceDescendantColors(field)).ExecuteLater(100);

            // Called from BuildUI while AppShell is still building, Instance already returns that
            // shell, so the subscription is made on the first styled field.
            if (!_themeListenerAdded && UIOverhaul.UI.Shell.AppShell.Instance != null)
            {
                _themeListenerAdded = true;
                UIOverhaul.UI.Shell.AppShell.Instance.OnThemeChanged += _ => RefreshAllFields();
            }
        }

        private static void RefreshAllFields()
        {
            foreach (var field in _styledFields)
                ForceDescendantColors(field);
        }

        /// <summary>
        /// Walks the whole subtree depth-first with an explicit stack; every TextElement gets the
        /// theme text colour and 12 px font, and any element with a class containing "input" gets
        /// the input background and border.
        /// </summary>
        private static void ForceDescendantColors(VisualElement root)
        {
            // Light gives text 0.15 on background 0.92; any other theme gives text 0.86 on
            // background 0.2.
            bool isLight = UIOverhaul.UI.Shell.AppShell.Instance != null && UIOverhaul.UI.Shell.AppShell.Instance.CurrentTheme == UIOverhaul.UI.Shell.ShellTheme.Light;
            var labelColor = isLight ? new UnityEngine.Color(0.15f, 0.15f, 0.15f) : new UnityEngine.Color(0.86f, 0.86f, 0.86f);
            var inputBg = isLight ? new UnityEngine.Color(0.92f, 0.92f, 0.92f) : new UnityEngine.Color(0.2f, 0.2f, 0.2f);
            var inputBorder = isLight ? new UnityEngine.Color(0.78f, 0.78f, 0.78f) : new UnityEngine.Color(0.15f, 0.15f, 0.15f);

            var stack = new System.Collections.Generic.Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var el = stack.Pop();
                if (el is TextElement te)
                {
                    te.style.color = labelColor;
                    te.style.fontSize = 12;
                }
                foreach (var cls in el.GetClasses())
                {
                    // This is a substring match, so a class such as unity-text-field__input
                    // counts.
                    if (cls.Contains("input"))
                    {
                        el.style.backgroundColor = inputBg;
                        el.style.borderTopColor = el.style.borderLeftColor = el.style.borderRightColor = el.style.borderBottomColor = inputBorder;
                        // Stops after the first matching class, so each element is styled once.
                        break;
                    }
                }
                foreach (var child in el.Children())
                    stack.Push(child);
            }
        }

        /// <summary>
        /// Builds a row with a label on the left; the caller appends the value control and adds the
        /// row to the container.
        /// </summary>
        private VisualElement MakeRow(string label)
        {
            var row = new VisualElement();
            row.AddToClassList("area-info-row");
            var lbl = new Label(label);
            lbl.AddToClassList("area-info-label");
            row.Add(lbl);
            return row;
        }
    }
}
