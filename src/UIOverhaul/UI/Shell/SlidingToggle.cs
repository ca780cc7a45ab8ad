/*
 * Draws a two-label switch whose on state is carried only by the "sliding-toggle--on" class on the
 * root element, leaving the handle's movement to the stylesheet. A click anywhere on the control
 * flips the value through SetValue, which also serves the IsOn setter and SetValueWithoutNotify.
 * Only the IsOn setter and clicks raise OnValueChanged.
 */
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    /// <summary>
    /// A sliding toggle switch styled via USS.
    /// Handle slides between left (Off) and right (On) positions.
    /// Usable from UXML as &lt;SlidingToggle /&gt;.
    /// </summary>
    public class SlidingToggle : VisualElement
    {
        /// <summary>
        /// UXML instantiation goes through this factory, which uses the parameterless constructor
        /// and so always gets the "2D"/"3D" labels.
        /// </summary>
        public new class UxmlFactory : UxmlFactory<SlidingToggle, VisualElement.UxmlTraits> { }

        private readonly VisualElement _track;
        private readonly VisualElement _handle;
        private readonly Label _labelLeft;
        private readonly Label _labelRight;
        private bool _isOn;

        public event System.Action<bool> OnValueChanged;

        public bool IsOn
        {
            get => _isOn;
            set => SetValue(value, notify: true);
        }

        public void SetValueWithoutNotify(bool value) => SetValue(value, notify: false);

        public SlidingToggle() : this("2D", "3D") { }

        public SlidingToggle(string leftLabel, string rightLabel)
        {
            AddToClassList("sliding-toggle");

            _track = new VisualElement();
            _track.AddToClassList("sliding-toggle__track");

            _handle = new VisualElement();
            _handle.AddToClassList("sliding-toggle__handle");

            _labelLeft = new Label(leftLabel);
            _labelLeft.AddToClassList("sliding-toggle__label-left");
            // The labels ignore picking so they never become the click target; the click still
            // bubbles to the root's handler.
            _labelLeft.pickingMode = PickingMode.Ignore;

            _labelRight = new Label(rightLabel);
            _labelRight.AddToClassList("sliding-toggle__label-right");
            _labelRight.pickingMode = PickingMode.Ignore;

            _track.Add(_handle);
            _track.Add(_labelLeft);
            _track.Add(_labelRight);
            Add(_track);

            RegisterCallback<ClickEvent>(OnClick);
        }

        private void OnClick(ClickEvent evt)
        {
            SetValue(!_isOn, notify: true);
            // Stops the click from reaching ancestor handlers once the toggle has acted on it.
            evt.StopPropagation();
        }

        private void SetValue(bool value, bool notify)
        {
            // Setting the current value does nothing: no class change and no OnValueChanged, even
            // with notify true.
            if (_isOn == value)
            {
                return;
            }

            _isOn = value;
            EnableInClassList("sliding-toggle--on", _isOn);

            if (notify)
            {
                OnValueChanged?.Invoke(_isOn);
            }
        }
    }
}
