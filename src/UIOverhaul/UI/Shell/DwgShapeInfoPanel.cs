using System.Linq;
using UIOverhaul.DwgImport;
using UIOverhaul.GroundArea;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// Right-sidebar panel for an imported DWG polyline: fill a closed
    /// shape with a ground material.
    ///
    /// Reuses the same styling idiom as AreaInfoPanel (header + label row +
    /// inline dropdown) — the visual grammar reads consistently when the
    /// user moves between the two.
    /// </summary>
    public class DwgShapeInfoPanel
    {
        private VisualElement _container;
        private Label _headerLabel;
        private DropdownField _materialDropdown;

        private string _boundId;

        public void Build(VisualElement parent)
        {
            _container = new VisualElement { name = "dwg-shape-info-panel" };
            _container.style.display = DisplayStyle.None;

            var header = new VisualElement();
            header.AddToClassList("area-info-header");
            _headerLabel = new Label("DWG Shape") { name = "dwg-shape-info-title-label" };
            header.Add(_headerLabel);
            _container.Add(header);

            // Fill material dropdown — same defs as the Floor material dropdown
            // so DWG fills match what the user can set on a native ground area.
            var matRow = MakeRow("Fill with");
            var matNames = GroundMaterialDefs.All.Select(GroundMaterialDefs.DisplayName).ToList();
            _materialDropdown = new DropdownField(matNames, -1);
            _materialDropdown.AddToClassList("area-info-dropdown");
            _materialDropdown.RegisterValueChangedCallback(OnMaterialChanged);
            matRow.Add(_materialDropdown);
            _container.Add(matRow);

            parent.Add(_container);

            DwgShapeManager.Instance.OnSelectionChanged += Refresh;
        }

        public void Refresh()
        {
            var m = DwgShapeManager.Instance;
            var id = m.SelectedId;
            var shape = m.SelectedShape;
            if (string.IsNullOrEmpty(id) || shape == null)
            {
                _container.style.display = DisplayStyle.None;
                _boundId = null;
                return;
            }
            _boundId = id;
            _container.style.display = DisplayStyle.Flex;
            var layerText = string.IsNullOrEmpty(shape.LayerName) ? "(no layer)" : shape.LayerName;
            _headerLabel.text = "DWG Shape · Layer " + layerText;

            // Reset the dropdown to blank without firing change.
            _materialDropdown.SetValueWithoutNotify(string.Empty);
            _materialDropdown.index = -1;
        }

        private void OnMaterialChanged(ChangeEvent<string> evt)
        {
            if (string.IsNullOrEmpty(_boundId)) return;
            var matNames = GroundMaterialDefs.All.Select(GroundMaterialDefs.DisplayName).ToList();
            int idx = matNames.IndexOf(evt.newValue);
            if (idx < 0) return;
            DwgShapeManager.Instance.SetFill(_boundId, GroundMaterialDefs.All[idx]);
        }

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
