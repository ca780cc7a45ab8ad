using UIOverhaul.DwgImport;
using UIOverhaul.Export;
using UIOverhaul.SaveLoad;
using UIOverhaul.Settings;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class TopBar
    {
        private Label _projectNameLabel; //project name shown in the top bar
        private SlidingToggle _viewToggle; //for switching between 2 and 3D

        public SlidingToggle ViewToggle => _viewToggle;
        public string ProjectName
        {
            get => _projectNameLabel?.text ?? "";
            set { if (_projectNameLabel != null) _projectNameLabel.text = value; }
        }

        public void Build(VisualElement container)
        {
            var logo = new VisualElement();
            logo.name = "top-logo";
            logo.AddToClassList("top-logo");
            //Passthrough so the block layout doesn't eat clicks
            logo.pickingMode = PickingMode.Ignore;

            Texture2D tex = Resources.Load<Texture2D>("Icons/alvobex-logo-beltalor-2111");
            if (tex != null)
                logo.style.backgroundImage = new StyleBackground(tex);

            container.Add(logo);

            AddMenuButton(container, "lucide--file-plus",  "New Project", () => SaveLoadManager.Instance.NewProject());
            AddSplitButton(container, "lucide--save",      "Save / Save As...",   ShowSaveMenu);
            AddMenuButton(container, "lucide--folder-open", "Open",   () => SaveLoadManager.Instance.Open());
            AddSplitButton(container, "lucide--triangle", "DWG (Import / Clear)",        ShowDwgMenu);
            AddMenuButton(container, "ph--file-pdf",        "Export PDF", () => ExportManager.Instance.ExportPdf());

            _projectNameLabel = new Label(SaveLoadManager.Instance.ProjectName);
            _projectNameLabel.name = "top-project-name";
            container.Add(_projectNameLabel);

            var toggleWrapper = new VisualElement();
            toggleWrapper.name         = "top-toggle-wrapper";
            toggleWrapper.pickingMode  = PickingMode.Ignore;

            _viewToggle = new SlidingToggle("2D", "3D");
            _viewToggle.name = "top-view-toggle";

            toggleWrapper.Add(_viewToggle);
            container.Add(toggleWrapper);

            var spacer = new VisualElement();
            spacer.style.flexGrow = 1;
            spacer.pickingMode    = PickingMode.Ignore; //Let it Passthrough clicks
            container.Add(spacer);
            
            AddMenuButton(container, "lucide--settings",   "Settings",     () => SettingsOverlay.Instance.Show());

            WireCameraToggle();
        }

        //Creates a clickable button. If the icon resource is found, it'll draw that as
        //bg image, but if its not found it just writes text anyway
        private static void AddMenuButton(VisualElement parent, string iconResource, string tooltip, System.Action onClick)
        {
            var btn = new Button(() => onClick?.Invoke());
            btn.AddToClassList("top-menu-btn");

            if (TryLoadIconBackground(iconResource, out var bg))
            {
                btn.AddToClassList("top-menu-btn--icon");
                var icon = new VisualElement();
                icon.AddToClassList("top-menu-btn-icon");
                icon.style.backgroundImage = bg;
                btn.Add(icon);
            }
            else
            {
                btn.text = tooltip;
            }

            parent.Add(btn);
            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        //Tries to load the icon resource as a Texture2D first,
        // with a fallback that loads it as a sprite.
        // If neither is found the caller falls back to text mode
        private static bool TryLoadIconBackground(string iconResource, out StyleBackground background)
        {
            var tex = Resources.Load<Texture2D>("Icons/" + iconResource);
            if (tex != null)
            {
                background = new StyleBackground(tex);
                return true;
            }
            
            //fallback to these attemtps
            var sprite = Resources.Load<Sprite>("Icons/" + iconResource);
            if (sprite != null)
            {
                background = new StyleBackground(sprite);
                return true;
            }

            background = default;
            return false;
        }

        //Creates a button with a small chevron to denote a dropdown menu
        private static void AddSplitButton(VisualElement parent, string iconResource, string tooltip, System.Action<VisualElement> onClick)
        {
            var btn = new Button();
            btn.AddToClassList("top-menu-btn");
            btn.AddToClassList("top-menu-btn--split");

            var tex = Resources.Load<Texture2D>("Icons/" + iconResource);
            if (tex != null)
            {
                btn.AddToClassList("top-menu-btn--icon");
                var icon = new VisualElement();
                icon.AddToClassList("top-menu-btn-icon");
                icon.style.backgroundImage = new StyleBackground(tex);
                btn.Add(icon);
            }
            else
            {
                string label = tooltip.Split(' ', '/')[0];
                btn.text = label;
            }

            var chevron = new Label("▾");
            chevron.AddToClassList("top-menu-btn-chevron");
            btn.Add(chevron);

            //arrow stuff
            btn.clicked += () => onClick?.Invoke(btn);

            parent.Add(btn);
            TooltipHelper.RegisterTooltip(btn, tooltip);
        }

        //Save menu 
        private static void ShowSaveMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Save", false, () => SaveLoadManager.Instance.Save());
            menu.AddItem("Save As...", false, () => SaveLoadManager.Instance.SaveAs());
            menu.DropDown(anchor.worldBound, anchor);
        }

        //Dwg menu stuffs shows under the dwg tool buttonage, also has an option to click and clear a dwg instance
        private static void ShowDwgMenu(VisualElement anchor)
        {
            var menu = new GenericDropdownMenu();
            menu.AddItem("Import DWG Drawing...", false, () => DwgImportManager.Instance.ImportFromDialog());
            menu.AddItem("Clear DWG Drawing",     false, () => DwgImportManager.Instance.ClearDrawing());
            menu.DropDown(anchor.worldBound, anchor);
        }

        // toggle for 2D and 3D switching
        // if cadcameraotnroller is not found, it is left as unconnected
        private void WireCameraToggle()
        {
            var cam = UnityEngine.Object.FindFirstObjectByType<CADCameraController>();
            if (cam == null)
            {
                Debug.LogWarning("[TopBar] CADCameraController not found; 2D/3D toggle unconnected.");
                return;
            }

            _viewToggle.OnValueChanged += isOn =>
            {
                cam.SwitchMode(isOn ? CADViewMode.View3D : CADViewMode.View2D);
                // SwitchMode ignores a click made mid-transition; the toggle shows the camera's mode.
                _viewToggle.SetValueWithoutNotify(cam.CurrentMode == CADViewMode.View3D);
            };

            cam.OnModeChanged += mode =>
                _viewToggle.SetValueWithoutNotify(mode == CADViewMode.View3D);

            _viewToggle.SetValueWithoutNotify(cam.CurrentMode == CADViewMode.View3D);
        }
    }
}
