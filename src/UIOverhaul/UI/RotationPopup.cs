/*
 * Rotates every selected scene object to one absolute Y angle picked with an integer slider,
 * applying each change immediately and rechecking safezone collisions. Show copies the non-null
 * selection, snapshots each transform, and seeds the slider from the first target's Y angle. Each
 * slider change rebuilds every rotation from its snapshot with only Y replaced. Confirm compares
 * new snapshots with the saved ones and records one command without executing it again. Cancel
 * writes the saved transforms back. Both paths end in Hide, which clears the state and restores
 * the selection action bar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.Commands;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Singleton popup for rotating the selection on its Y axis. Closes
    /// through its close button, the OK button or the overlay dismiss
    /// dispatcher. Changes are previewed live; undo is captured once on
    /// confirm so N small slider drags don't spawn N undo entries.
    /// </summary>
    public class RotationPopup : MonoBehaviour, IDismissable
    {
        private static RotationPopup _instance;

        private UIDocument _uiDocument;
        private VisualElement _container;
        private Label _angleLabel;
        private SliderInt _slider;

        private bool _isVisible;
        /// <summary>
        /// Holds the objects being rotated. They are copied from the selection at Show, so later
        /// selection changes don't alter which objects the popup moves.
        /// </summary>
        private readonly List<SceneObject> _targets = new List<SceneObject>();
        /// <summary>
        /// Holds the transforms captured at Show. They are the base for every preview, the undo
        /// "before" state, and what cancel restores. The field is null while the popup is hidden.
        /// </summary>
        private TransformCommand.Snapshot[] _beforeSnapshots;
        private float _initialAngle;

        public static RotationPopup Instance
        {
            get
            {
                if (_instance == null) Create();
                return _instance;
            }
        }

        public bool IsVisible => _isVisible;

        // ============================================================
        // LIFECYCLE
        // ============================================================

        private void Awake()
        {
            // A duplicate instance destroys itself before building any UI.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            SetupUIDocument();
            BuildUI();
            Hide();
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= HandleThemeChanged;
        }

        private void LateUpdate()
        {
        }

        // ============================================================
        // SHOW / HIDE
        // ============================================================

        /// <summary>Open the popup for the current selection.</summary>
        public void Show()
        {
            IReadOnlyCollection<SceneObject> sel = SelectionManager.Instance.Selected;
            // Nothing opens when the selection is empty or contains only null entries, and in that
            // case the popup is not registered.
            if (sel.Count == 0) return;

            _targets.Clear();
            foreach (SceneObject obj in sel)
            {
                if (obj != null) _targets.Add(obj);
            }
            if (_targets.Count == 0) return;

            OverlayManager.Instance.Register(this);

            // Taken before any preview, so the snapshots hold the untouched transforms.
            _beforeSnapshots = CaptureSnapshots();
            _initialAngle = _targets[0].transform.eulerAngles.y;
            // Rounds to the nearest degree and wraps 360 to 0, keeping the value inside the
            // slider's 0 to 359 range. For example, 359.6 rounds to 360 and becomes 0. Unity's
            // eulerAngles.y is never negative, so the remainder is never negative either.
            int initialInt = Mathf.RoundToInt(_initialAngle) % 360;
            // SetValueWithoutNotify avoids firing OnSliderChanged, which would otherwise apply the
            // rounded angle to every target before the user has changed anything.
            _slider.SetValueWithoutNotify(initialInt);
            _angleLabel.text = $"Angle: {initialInt}°";

            _isVisible = true;
            _container.style.display = DisplayStyle.Flex;
            // Places the container's left edge at half the panel width reported by UICoords, and
            // 60 units from the top.
            _container.style.left = UICoords.PanelWidth(_container) / 2f;
            _container.style.top = 60f;

            // The action bar stays hidden while the popup is open. Hide shows it again if anything
            // is still selected.
            SelectionActionBar.Instance.SetVisible(false);
        }

        /// <summary>Close the popup without committing (cancel path).</summary>
        public void Hide()
        {
            // Hide leaves the transforms as they are. Restoring them is OnCancel's job, which it
            // does before calling Hide.
            _isVisible = false;
            _container.style.display = DisplayStyle.None;
            _targets.Clear();
            _beforeSnapshots = null;

            if (SelectionManager.Instance.Count > 0)
                SelectionActionBar.Instance.SetVisible(true);

            OverlayManager.Instance.Unregister(this);
        }

        void IDismissable.Dismiss() => OnCancel();

        // ============================================================
        // SLIDER / BUTTON HANDLERS
        // ============================================================

        private void OnSliderChanged(ChangeEvent<int> evt)
        {
            ApplyRotation(evt.newValue);
        }

        private void StepAngle(int delta)
        {
            // Adds delta and wraps into 0 to 359, using a double modulo so that negative values
            // work. For example, 0 + (-1) = -1, then -1 % 360 = -1, then adding 360 gives 359, and
            // 359 % 360 = 359. Assigning value raises the change event, so each step goes through
            // ApplyRotation.
            int v = _slider.value + delta;
            v = ((v % 360) + 360) % 360;
            _slider.value = v;
        }

        private void ApplyRotation(int angleDeg)
        {
            // Sets an absolute angle instead of adding to the current one, so repeated drags don't
            // accumulate. Each target takes the Euler angles of its snapshot rotation with only Y
            // replaced, which puts several targets at the same Y whatever their starting angles.
            _angleLabel.text = $"Angle: {angleDeg}°";

            // Apply absolute Y rotation from each target's captured base.
            foreach (SceneObject t in _targets)
            {
                if (t == null) continue;
                // A target with no snapshot uses its current rotation as the base.
                Quaternion baseRot = FindBefore(t.transform);
                Vector3 e = baseRot.eulerAngles;
                e.y = angleDeg;
                t.transform.eulerAngles = e;
            }

            // Collisions are rechecked after every change, so the safezone state follows the live
            // preview.
            SafezoneManager.Instance.RecheckCollisions();
        }

        private Quaternion FindBefore(Transform t)
        {
            if (_beforeSnapshots == null) return t.rotation;
            foreach (TransformCommand.Snapshot s in _beforeSnapshots)
            {
                if (s.Target == t) return s.Rotation;
            }
            return t.rotation;
        }

        // ============================================================
        // CONFIRM / CANCEL
        // ============================================================

        private void OnConfirm()
        {
            // With no snapshots or no targets there is nothing to record, so the popup just
            // closes.
            if (_beforeSnapshots == null || _targets.Count == 0)
            {
                Hide();
                return;
            }

            // The after state comes from the transforms already rotated by the preview. Pushing
            // without execute adds the undo entry without applying the rotation a second time, and
            // an unchanged result adds nothing.
            TransformCommand.Snapshot[] after = CaptureSnapshots();
            TransformCommand cmd = new TransformCommand(_beforeSnapshots, after);
            if (!cmd.IsNoOp()) CommandManager.Instance.PushWithoutExecute(cmd);
            Hide();
        }

        private void OnCancel()
        {
            if (_beforeSnapshots != null)
            {
                // Restores position and scale as well as rotation, putting the whole captured
                // transform back. Targets destroyed in the meantime are skipped.
                foreach (TransformCommand.Snapshot s in _beforeSnapshots)
                {
                    if (s.Target == null) continue;
                    s.Target.position = s.Position;
                    s.Target.rotation = s.Rotation;
                    s.Target.localScale = s.Scale;
                }
                SafezoneManager.Instance.RecheckCollisions();
            }
            Hide();
        }

        private TransformCommand.Snapshot[] CaptureSnapshots()
        {
            // Builds one snapshot per target, in the same order as _targets, holding world
            // position, world rotation and local scale.
            TransformCommand.Snapshot[] arr = new TransformCommand.Snapshot[_targets.Count];
            for (int i = 0; i < _targets.Count; i++)
            {
                Transform t = _targets[i].transform;
                arr[i] = new TransformCommand.Snapshot
                {
                    Target = t,
                    Position = t.position,
                    Rotation = t.rotation,
                    Scale = t.localScale
                };
            }
            return arr;
        }

        // ============================================================
        // SETUP
        // ============================================================

        private void SetupUIDocument()
        {
            PanelSettings ps = PanelSettingsFactory.CreateOwned(150);

            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = ps;
        }

        private void BuildUI()
        {
            VisualElement root = _uiDocument.rootVisualElement;
            StyleSheet ss = Resources.Load<StyleSheet>("RotationPopup");
            if (ss != null) root.styleSheets.Add(ss);

            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            ApplyThemeClass(root, AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += HandleThemeChanged;

            _container = new VisualElement { name = "rp-container" };
            // The container receives pointer events while the root ignores them, so only the
            // popup's own area blocks input.
            _container.pickingMode = PickingMode.Position;
            _container.RegisterCallback<PointerEnterEvent>(_ => ToolManager.Instance.InputConsumed = true);
            root.Add(_container);

            VisualElement header = new VisualElement { name = "rp-header" };
            _container.Add(header);

            _angleLabel = new Label("Angle: 0°") { name = "rp-angle-label" };
            header.Add(_angleLabel);

            // The X button cancels and restores the saved transforms before hiding.
            Button closeBtn = new Button(OnCancel) { name = "rp-close-btn", text = "X" };
            header.Add(closeBtn);

            // The range of 0 to 359 matches the wrapping in Show and StepAngle, so the slider
            // never reaches 360.
            _slider = new SliderInt(0, 359, SliderDirection.Horizontal) { name = "rp-slider" };
            _slider.RegisterValueChangedCallback(OnSliderChanged);
            _container.Add(_slider);

            VisualElement controls = new VisualElement { name = "rp-controls" };
            _container.Add(controls);

            // The step buttons move the angle by one degree and wrap at both ends of the range.
            Button minus = new Button(() => StepAngle(-1)) { text = "<" };
            minus.AddToClassList("rp-step-btn");
            controls.Add(minus);

            Button ok = new Button(OnConfirm) { name = "rp-confirm-btn", text = "OK" };
            controls.Add(ok);

            Button plus = new Button(() => StepAngle(+1)) { text = ">" };
            plus.AddToClassList("rp-step-btn");
            controls.Add(plus);
        }

        private void HandleThemeChanged(ShellTheme theme) => ApplyThemeClass(_uiDocument.rootVisualElement, theme);

        private static void ApplyThemeClass(VisualElement root, ShellTheme theme)
        {
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private static void Create()
        {
            // AddComponent triggers Awake, which builds the popup, hides it and assigns the
            // singleton.
            GameObject go = new GameObject("[RotationPopup]");
            go.AddComponent<RotationPopup>();
        }
    }
}
