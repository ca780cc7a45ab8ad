using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UIOverhaul.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>Sidebar panel that shows per-material net areas + a total row. Hides
    ///  itself when no areas are defined so the sidebar stays uncluttered on a fresh drawing.</summary>
    public class MaterialSummaryPanel
    {
        VisualElement _container;
        VisualElement _rowContainer;
        Label _totalValueLabel;
        IVisualElementScheduledItem _pendingRefresh;

        public void Build(VisualElement parent)
        {
            _container = new VisualElement { name = "material-summary-panel" };
            // Start hidden — Refresh() will toggle visibility once the first area lands.
            _container.style.display = DisplayStyle.None;

            var header = new VisualElement();
            header.AddToClassList("material-summary-header");
            header.Add(new Label("Material Summary") { name = "material-summary-title-label" });
            _container.Add(header);

            _rowContainer = new VisualElement();
            _container.Add(_rowContainer);

            var totalRow = new VisualElement();
            totalRow.AddToClassList("material-summary-total-row");
            var totalLabel = new Label("Total");
            totalLabel.AddToClassList("material-summary-total-label");
            totalRow.Add(totalLabel);
            _totalValueLabel = new Label("0.0 m²");
            _totalValueLabel.AddToClassList("area-info-value");
            totalRow.Add(_totalValueLabel);
            _container.Add(totalRow);

            parent.Add(_container);

            // Debounced recompute: every change event only schedules a refresh, and any
            // prior pending item is paused before a new one is scheduled, so bursts of
            // events collapse into a single Refresh 100 ms after the last one.
            GroundAreaManager.Instance.OnAreasChanged += ScheduleRefresh;
            GroundAreaManager.Instance.OnSelectionChanged += ScheduleRefresh;
            GroundAreaManager.Instance.OnAreaModified += ScheduleRefresh;
            LayerManager.Instance.OnTreeChanged += ScheduleRefresh;
            LayerManager.Instance.OnLayerVisibilityChanged += _ => ScheduleRefresh();
            UnitsManager.Instance.OnUnitsChanged += _ => ScheduleRefresh();
            Refresh();
        }

        void ScheduleRefresh()
        {
            _pendingRefresh?.Pause();
            _pendingRefresh = _container.schedule.Execute(Refresh);
            _pendingRefresh.ExecuteLater(100);
        }

        public void Refresh()
        {
            var summary = MaterialAreaCalculator.Calculate(GroundAreaManager.Instance.Areas);

            _rowContainer.Clear();
            if (summary.Materials == null || summary.Materials.Length == 0)
            {
                _container.style.display = DisplayStyle.None;
                return;
            }
            _container.style.display = DisplayStyle.Flex;

            foreach (var r in summary.Materials)
                _rowContainer.Add(MakeMaterialRow(r));

            _totalValueLabel.text = UnitsManager.FormatArea(summary.TotalNetArea);
        }

        static VisualElement MakeMaterialRow(MaterialAreaResult result)
        {
            var row = new VisualElement();
            row.AddToClassList("material-summary-row");

            // Color swatch uses the material's fill/border colors. Alpha forced to full so a
            // translucent fill doesn't render a translucent swatch.
            var swatch = new VisualElement();
            swatch.AddToClassList("material-summary-swatch");
            var fill = GroundMaterialDefs.FillColor(result.Material);
            var border = GroundMaterialDefs.BorderColor(result.Material);
            swatch.style.backgroundColor = new StyleColor(new Color(fill.r, fill.g, fill.b, 1f));
            swatch.style.borderTopColor = border;
            swatch.style.borderBottomColor = border;
            swatch.style.borderLeftColor = border;
            swatch.style.borderRightColor = border;
            row.Add(swatch);

            var name = new Label(GroundMaterialDefs.DisplayName(result.Material));
            name.AddToClassList("material-summary-name");
            row.Add(name);

            var value = new Label(UnitsManager.FormatArea(result.NetArea));
            value.AddToClassList("area-info-value");
            row.Add(value);

            return row;
        }
    }
}
