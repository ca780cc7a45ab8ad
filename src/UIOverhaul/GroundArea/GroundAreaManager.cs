/*
 * Keeps one scene-wide record of ground areas and tracks which one is selected and which is
 * hovered. It also draws a screen overlay for the selection. Areas enter and leave the tracked
 * list through the Notify and Untrack methods, which raise the change events; CreateArea only
 * builds the object and hands it to the layer system. Select and SetHovered switch flags on the
 * areas. Each frame, LateUpdate rebuilds the side-length and size labels and moves the delete bar
 * to follow the selected area on screen.
 */
using System;
using System.Collections.Generic;
using UIOverhaul.Commands;
using UIOverhaul.Layers;
using UIOverhaul.UI.Shell;
using UIOverhaul.Units;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.GroundArea
{
    public class GroundAreaManager : MonoBehaviour
    {
        private static GroundAreaManager _instance;
        public static bool Exists => _instance != null;
        /// <summary>
        /// Reading Instance creates a new GameObject with this component when none exists, so
        /// reading it has a side effect; Exists checks without creating one.
        /// </summary>
        public static GroundAreaManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // AddComponent runs Awake at once on this active object, which sets _instance
                    // and builds the overlay before the assignment below.
                    var go = new GameObject("[GroundAreaManager]");
                    _instance = go.AddComponent<GroundAreaManager>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Raised only by Select, after the labels are cleared.
        /// </summary>
        public event Action OnSelectionChanged;
        /// <summary>
        /// Raised whenever the tracked list changes. UntrackArea also raises it when the area was
        /// never in the list.
        /// </summary>
        public event Action OnAreasChanged;
        /// <summary>
        /// This event and the next are only relayed by NotifyAreaModified and
        /// NotifyAreaMetadataChanged.
        /// </summary>
        public event Action OnAreaModified;
        public event Action OnAreaMetadataChanged;

        /// <summary>
        /// Filled only by NotifyAreaEnabled and shrunk by UntrackArea and NotifyAreaDisabled. It
        /// keeps insertion order, which decides the winner in HitTest when areas overlap.
        /// </summary>
        private readonly List<GroundArea> _areas = new();
        public IReadOnlyList<GroundArea> Areas => _areas;
        public GroundArea SelectedArea => _selectedArea;

        private GroundArea _selectedArea;
        private GroundArea _hoveredArea;
        /// <summary>
        /// One counter serves both areas and paths, so default names interleave: Area 1, Path 2,
        /// Area 3.
        /// </summary>
        private int _areaCounter;

        private UIDocument _overlayDoc;
        private VisualElement _overlayRoot;
        private VisualElement _cursorBadge;
        private VisualElement _contextBar;
        /// <summary>
        /// Holds every overlay label drawn for the selection, including the area-size label, so one
        /// clear removes them all.
        /// </summary>
        private readonly List<VisualElement> _segmentLabels = new();

        private void Awake()
        {
            // A second manager destroys its whole GameObject, along with any other components on
            // it, and skips setup.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            // Material definitions are reloaded each time a manager wakes, so the cache matches
            // what Resources holds at that point.
            GroundMaterialDefs.ReloadAssets();
            SetupOverlay();
        }

        /// <summary>
        /// Running after all Update calls lets the labels and the bar use this frame's vertex edits
        /// and camera position.
        /// </summary>
        private void LateUpdate()
        {
            UpdateSegmentLabels();
            UpdateContextBar();
        }

        private void OnDestroy()
        {
            // Only the live instance clears the static field, so a destroyed duplicate leaves the
            // real manager reachable.
            if (_instance == this)
            {
                _instance = null;
            }

            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= HandleThemeChanged;
        }

        /// <summary>
        /// Builds the GameObject and initialises the area but does not add it to Areas; it appears
        /// there only once NotifyAreaEnabled is called for it. skipLayerAssign keeps the area out
        /// of the layer system.
        /// </summary>
        public GroundArea CreateArea(List<Vector2> vertices, GroundMaterialType material, string name, bool isOpen = false, bool skipLayerAssign = false, string customMaterialId = null)
        {
            if (string.IsNullOrEmpty(name))
                name = !isOpen ? $"Area {++_areaCounter}" : $"Path {++_areaCounter}";

            var go = new GameObject("GroundArea_" + name);
            var area = go.AddComponent<GroundArea>();
            area.Init(vertices, material, name, isOpen, customMaterialId);
            if (!skipLayerAssign)
                LayerManager.Instance.AssignAreaToLayer(area);

            return area;
        }

        /// <summary>
        /// Unlike NotifyAreaDisabled, this runs even during layer recalculation and for areas that
        /// were never tracked.
        /// </summary>
        public void UntrackArea(GroundArea area)
        {
            _areas.Remove(area);
            // Dropping selection and hover first calls SetSelected(false) and SetHovered(false) on
            // the area, so it leaves the list with no highlight.
            if (_selectedArea == area) Select(null);
            if (_hoveredArea == area) SetHovered(null);
            LayerManager.Instance.UnassignArea(area);
            OnAreasChanged?.Invoke();
        }

        public void NotifyAreaDisabled(GroundArea area)
        {
            // Untracked areas are ignored, so repeated disable calls raise no extra events.
            if (!_areas.Contains(area)) return;

            // While layers are recalculating, disable and enable reports are both ignored. An area
            // toggled by that pass keeps its place in the list, its selection and its layer.
            if (LayerManager.Exists && LayerManager.Instance.IsRecalculating) return;

            if (_selectedArea == area) Select(null);
            if (_hoveredArea == area) SetHovered(null);

            _areas.Remove(area);
            LayerManager.Instance.UnassignArea(area);
            OnAreasChanged?.Invoke();
        }

        public void NotifyAreaEnabled(GroundArea area)
        {
            if (LayerManager.Exists && LayerManager.Instance.IsRecalculating) return;

            // The Contains check keeps an area that is enabled again from being listed twice.
            if (!_areas.Contains(area))
            {
                _areas.Add(area);
                OnAreasChanged?.Invoke();
            }
        }

        public void NotifyAreaModified()
        {
            OnAreaModified?.Invoke();
        }

        public void NotifyAreaMetadataChanged()
        {
            OnAreaMetadataChanged?.Invoke();
        }

        public void Select(GroundArea area)
        {
            // Selecting the current area again does nothing and raises no event.
            if (_selectedArea == area) return;

            if (_selectedArea != null)
            {
                _selectedArea.SetSelected(false);
                // -1 means no vertex, so the old area loses its hover and drag handles together
                // with its highlight.
                _selectedArea.SetHoveredVertex(-1);
                _selectedArea.SetDraggingVertex(-1);
            }

            _selectedArea = area;

            if (_selectedArea != null)
                _selectedArea.SetSelected(true);

            // Labels are cleared at once so the old area's measurements do not linger until
            // LateUpdate rebuilds them.
            ClearSegmentLabels();
            OnSelectionChanged?.Invoke();
        }

        /// <summary>
        /// Unlike Select, this raises no event.
        /// </summary>
        public void SetHovered(GroundArea area)
        {
            if (_hoveredArea == area) return;

            if (_hoveredArea != null)
                _hoveredArea.SetHovered(false);

            _hoveredArea = area;

            if (_hoveredArea != null)
                _hoveredArea.SetHovered(true);
        }

        /// <summary>
        /// The selected area is tested first so it wins where areas overlap. The others are tried
        /// in list order, and the first fill or border hit is returned; null means nothing was hit.
        /// </summary>
        public GroundArea HitTest(Vector2 screenPos)
        {
            if (_selectedArea != null && _selectedArea.gameObject.activeInHierarchy)
            {
                if (_selectedArea.HitTestFill(screenPos) || _selectedArea.HitTestBorder(screenPos))
                    return _selectedArea;
            }

            foreach (var area in _areas)
            {
                // Destroyed entries compare equal to null in Unity and are skipped. Inactive areas
                // and the already-tested selected area are skipped too.
                if (area == null || !area.gameObject.activeInHierarchy || area == _selectedArea) continue;

                if (area.HitTestFill(screenPos) || area.HitTestBorder(screenPos))
                    return area;
            }

            return null;
        }

        public void DeleteSelected()
        {
            if (_selectedArea == null) return;
            var area = _selectedArea;
            // The area is deselected before the command runs, so its flags and handles are reset
            // while it still exists.
            Select(null);
            var command = new DeleteAreaCommand(area);
            // The actual removal is left to DeleteAreaCommand, run through CommandManager, and is
            // not done here.
            CommandManager.Instance.Execute(command);
        }

        /// <summary>
        /// Gives the overlay its own UIDocument on this GameObject, with panel settings from
        /// PanelSettingsFactory.
        /// </summary>
        private void SetupOverlay()
        {
            _overlayDoc = gameObject.AddComponent<UIDocument>();
            _overlayDoc.panelSettings = PanelSettingsFactory.CreateOwned(50);
            _overlayRoot = _overlayDoc.rootVisualElement;
            // The root, the badge and the labels ignore picking so clicks reach the scene. The
            // context bar keeps its default picking so its buttons can be clicked.
            _overlayRoot.pickingMode = PickingMode.Ignore;

            // Stretching the root over the whole panel gives the absolute positions of the labels
            // a full-screen frame.
            _overlayRoot.style.position = Position.Absolute;
            _overlayRoot.style.left = 0; _overlayRoot.style.top = 0;
            _overlayRoot.style.right = 0; _overlayRoot.style.bottom = 0;
            
            // If the AppShell sheet is missing, the overlay still builds, only without its class
            // styles.
            var styleSheet = Resources.Load<StyleSheet>("AppShell");
            if (styleSheet != null)
                _overlayRoot.styleSheets.Add(styleSheet);

            // The light theme is the default. When AppShell exists, the shell's current theme
            // replaces it and OnThemeChanged keeps it in step.
            _overlayRoot.AddToClassList("theme-light");
            if (AppShell.Instance != null)
            {
                HandleThemeChanged(AppShell.Instance.CurrentTheme);
                AppShell.Instance.OnThemeChanged += HandleThemeChanged;
            }

            // The badge starts hidden and is shown only by ShowCursorBadge.
            _cursorBadge = new VisualElement();
            _cursorBadge.name = "area-cursor-badge";
            _cursorBadge.pickingMode = PickingMode.Ignore;
            _cursorBadge.style.position = Position.Absolute;
            _cursorBadge.style.display = DisplayStyle.None;
            var badgeLabel = new Label();
            badgeLabel.name = "badge-text";
            badgeLabel.pickingMode = PickingMode.Ignore;
            _cursorBadge.Add(badgeLabel);
            _overlayRoot.Add(_cursorBadge);

            // The bar starts hidden; UpdateContextBar shows it over the selected area.
            _contextBar = new VisualElement();
            _contextBar.name = "area-context-bar";
            _contextBar.style.position = Position.Absolute;
            _contextBar.style.display = DisplayStyle.None;
            _contextBar.style.flexDirection = FlexDirection.Row;
            AddContextButton("Delete area", "Delete", OnContextDelete);
            _overlayRoot.Add(_contextBar);
        }

        private void HandleThemeChanged(ShellTheme theme)
        {
            _overlayRoot.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _overlayRoot.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private void AddContextButton(string tooltip, string label, Action onClick)
        {
            var btn = new Button(() => onClick());
            btn.text = label;
            btn.tooltip = tooltip;
            btn.AddToClassList("area-context-btn");
            btn.style.color = Color.white;
            btn.style.fontSize = 11;
            btn.style.width = StyleKeyword.Auto;
            btn.style.minWidth = 50;
            btn.style.paddingLeft = 8;
            btn.style.paddingRight = 8;
            btn.style.unityTextAlign = TextAnchor.MiddleCenter;
            _contextBar.Add(btn);
        }

        /// <summary>
        /// Converts the cursor from screen space to panel space and places the badge 20 units right
        /// of it and 10 above. Does nothing until the overlay exists.
        /// </summary>
        public void ShowCursorBadge(Vector2 screenPos, string text)
        {
            if (_cursorBadge == null) return;
            _cursorBadge.style.display = DisplayStyle.Flex;
            Vector2 p = UICoords.ScreenToPanel(_cursorBadge, screenPos);
            _cursorBadge.style.left = p.x + 20;
            _cursorBadge.style.top = p.y - 10;
            var label = _cursorBadge.Q<Label>("badge-text");
            if (label != null) label.text = text;
        }

        public void HideCursorBadge()
        {
            if (_cursorBadge != null) _cursorBadge.style.display = DisplayStyle.None;
        }

        private void ClearSegmentLabels()
        {
            // The null-conditional lets this run before the overlay root exists.
            foreach (var label in _segmentLabels) _overlayRoot?.Remove(label);
            _segmentLabels.Clear();
        }

        /// <summary>
        /// Rebuilds every label from scratch each frame. There is one label per segment index from
        /// 0 to VertexCount - 1, placed at the segment midpoint, plus one area-size label at the
        /// centroid.
        /// </summary>
        private void UpdateSegmentLabels()
        {
            ClearSegmentLabels();

            if (_selectedArea == null || !_selectedArea.IsSelected) return;
            if (!_selectedArea.IsVisible) return;

            Camera cam = Camera.main;
            if (cam == null) return;

            for (int i = 0; i < _selectedArea.VertexCount; i++)
            {
                float segLen = _selectedArea.GetSegmentLength(i);
                Vector3 mid = _selectedArea.GetSegmentMidpoint(i);
                Vector3 screenPos = cam.WorldToScreenPoint(mid);
                // A negative depth means the midpoint is behind the camera, so that segment gets
                // no label.
                if (screenPos.z < 0) continue;

                var label = new Label(UnitsManager.FormatSegment(segLen));
                label.pickingMode = PickingMode.Ignore;
                label.AddToClassList("area-segment-label");
                label.style.position = Position.Absolute;
                Vector2 labelPos = UICoords.ScreenToPanel(_overlayRoot, screenPos);
                // The label's top-left corner sits 25 units left of and 20 units above the
                // projected midpoint.
                label.style.left = labelPos.x - 25;
                label.style.top = labelPos.y - 20;
                _overlayRoot.Add(label);
                _segmentLabels.Add(label);
            }

            Vector3 centroid = _selectedArea.GetCentroid();
            Vector3 centroidScreen = cam.WorldToScreenPoint(centroid);
            // Unlike the segment labels, this tests z > 0, so a centroid exactly on the camera
            // plane gets no label either.
            if (centroidScreen.z > 0)
            {
                var areaLabel = new Label(UnitsManager.FormatArea(_selectedArea.CalculateArea()));
                areaLabel.pickingMode = PickingMode.Ignore;
                areaLabel.AddToClassList("area-size-label");
                areaLabel.style.position = Position.Absolute;
                Vector2 sizePos = UICoords.ScreenToPanel(_overlayRoot, centroidScreen);
                areaLabel.style.left = sizePos.x - 30;
                areaLabel.style.top = sizePos.y;
                _overlayRoot.Add(areaLabel);
                _segmentLabels.Add(areaLabel);
            }
        }

        private void UpdateContextBar()
        {
            if (_contextBar == null) return;
            if (_selectedArea == null || !_selectedArea.IsSelected || !_selectedArea.IsVisible)
            {
                _contextBar.style.display = DisplayStyle.None;
                return;
            }

            Camera cam = Camera.main;
            if (cam == null) return;

            Vector3 centroid = _selectedArea.GetCentroid();
            // The bar is anchored half a world unit above the centroid. It is then placed 50 panel
            // units left of that screen point and 40 above it.
            centroid.y += 0.5f;
            Vector3 screenPos = cam.WorldToScreenPoint(centroid);

            // The bar is hidden when its anchor is behind the camera.
            if (screenPos.z < 0)
            {
                _contextBar.style.display = DisplayStyle.None;
                return;
            }

            _contextBar.style.display = DisplayStyle.Flex;
            Vector2 barPos = UICoords.ScreenToPanel(_contextBar, screenPos);
            _contextBar.style.left = barPos.x - 50;
            _contextBar.style.top = barPos.y - 40;
        }

        #region Context Button Handlers

        private void OnContextDelete()
        {
            DeleteSelected();
        }

        #endregion
    }
}
