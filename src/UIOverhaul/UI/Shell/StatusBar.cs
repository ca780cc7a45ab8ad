/*
 * Builds a status strip inside a given container and exposes methods that change its parts
 * afterward. Build adds, in order, a tooltip label, a hidden progress bar, a hidden offline badge,
 * Snap and Grid chips, and a mouse-position label. It then hooks them to NetworkStatusManager,
 * SnapSettings and a repeating poll. Every public update method checks its target element for
 * null, so calls made before Build change nothing, except SetDefaultTooltip, which only stores
 * text. The chips do not flip their own look: a click asks SnapSettings for the opposite state,
 * and the chip changes only when SnapSettings reports the change back.
 */
using UIOverhaul.Snapping;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public class StatusBar
    {
        private Label _tooltipLabel;
        private VisualElement _progressContainer;
        private VisualElement _progressFill;
        private Label _progressText;
        private Label _mousePosLabel;
        private Label _offlineBadge;
        private Button _snapChip;
        private Button _gridChip;
        /// <summary>
        /// Initial label text at Build and the text ClearTooltip restores; changing it with
        /// SetDefaultTooltip does not touch text already on screen.
        /// </summary>
        private string _defaultTooltip = "";

        public void ShowTooltip(string text)
        {
            if (_tooltipLabel != null)
            {
                _tooltipLabel.text = text;
            }
        }

        public void ClearTooltip()
        {
            if (_tooltipLabel != null)
            {
                _tooltipLabel.text = _defaultTooltip;
            }
        }

        public void SetDefaultTooltip(string text)
        {
            _defaultTooltip = text;
        }

        /// <summary>
        /// Makes the bar visible and resets the fill to 0%, so each new task starts from empty.
        /// </summary>
        public void ShowProgress(string message = "Loading...")
        {
            if (_progressContainer != null)
            {
                _progressContainer.style.display = DisplayStyle.Flex;
            }

            if (_progressText != null)
            {
                _progressText.text = message;
            }

            if (_progressFill != null)
            {
                _progressFill.style.width = Length.Percent(0);
            }
        }

        /// <summary>
        /// Clamps to 0–1 and maps the value to a width percentage: 0.45 gives 45%, 1.3 gives 100%
        /// and -0.2 gives 0%. A null message keeps the current text. This does not show the bar, so
        /// ShowProgress must come first for the change to be seen.
        /// </summary>
        public void SetProgress(float progress, string message = null)
        {
            if (_progressFill != null)
            {
                _progressFill.style.width = Length.Percent(Mathf.Clamp01(progress) * 100f);
            }

            if (message != null && _progressText != null)
            {
                _progressText.text = message;
            }
        }

        public void HideProgress()
        {
            if (_progressContainer != null)
            {
                _progressContainer.style.display = DisplayStyle.None;
            }
        }

        public void UpdateMousePosition(float x, float y, int decimals = 2)
        {
            if (_mousePosLabel == null)
            {
                return;
            }

            // Builds a fixed-point format string: with decimals 2, 12.5 becomes "12.50", and with
            // decimals 0, 3.7 becomes "4". ToString uses the current culture, so the decimal
            // separator can differ.
            var format = "F" + decimals;
            _mousePosLabel.text = $"X: {x.ToString(format)}, Y: {y.ToString(format)}";
        }

        public void Build(VisualElement container)
        {
            // Tooltip label (left side)
            _tooltipLabel = new Label
            {
                name = "status-tooltip",
                text = _defaultTooltip
            };
            container.Add(_tooltipLabel);

            // Progress bar (hidden by default)
            _progressContainer = new VisualElement
            {
                name = "status-progress-container"
            };
            _progressContainer.style.display = DisplayStyle.None;
            _progressContainer.style.position = Position.Relative;

            _progressFill = new VisualElement
            {
                name = "status-progress-fill"
            };
            _progressContainer.Add(_progressFill);

            _progressText = new Label
            {
                name = "status-progress-text"
            };
            _progressContainer.Add(_progressText);

            container.Add(_progressContainer);

            // Offline badge (hidden by default)
            _offlineBadge = new Label("Offline")
            {
                name = "status-offline-badge"
            };
            _offlineBadge.style.display = DisplayStyle.None;
            _offlineBadge.style.color = Color.white;
            _offlineBadge.style.backgroundColor = new Color(0.9f, 0.3f, 0.25f, 1f);
            _offlineBadge.style.borderTopLeftRadius = 3;
            _offlineBadge.style.borderTopRightRadius = 3;
            _offlineBadge.style.borderBottomLeftRadius = 3;
            _offlineBadge.style.borderBottomRightRadius = 3;
            _offlineBadge.style.paddingLeft = 6;
            _offlineBadge.style.paddingRight = 6;
            _offlineBadge.style.paddingTop = 1;
            _offlineBadge.style.paddingBottom = 1;
            _offlineBadge.style.fontSize = 11;
            _offlineBadge.style.unityTextAlign = TextAnchor.MiddleCenter;
            container.Add(_offlineBadge);

            NetworkStatusManager.Instance.OnNetworkStatusChanged += OnNetworkStatusChanged;
            // Applies the current status right away, so the badge is correct before any change
            // event arrives.
            OnNetworkStatusChanged(NetworkStatusManager.Instance.IsOnline);

            // The chip's initial state comes from SnapSettings, and clicks route back to its
            // setters.
            _snapChip = BuildToggleChip("status-snap-chip", "Snap", SnapSettings.SnapEnabled,
                v => SnapSettings.SetSnapEnabled(v));
            container.Add(_snapChip);

            _gridChip = BuildToggleChip("status-grid-chip", "Grid", SnapSettings.GridVisible,
                v => SnapSettings.SetGridVisible(v));
            container.Add(_gridChip);

            // These handlers are the only code that updates the chips' on class after creation.
            SnapSettings.OnSnapEnabledChanged += SyncSnapChip;
            SnapSettings.OnGridVisibleChanged += SyncGridChip;
            SnapSettings.ApplyGridVisibility();

            // Mouse position (right side)
            _mousePosLabel = new Label
            {
                name = "status-mouse-pos",
                text = "X: 0.00, Y: 0.00"
            };
            container.Add(_mousePosLabel);

            // Poll mouse position via schedule
            container.schedule.Execute(PollMousePosition).Every(16);
        }

        private void PollMousePosition()
        {
            // Input.mousePosition is in screen pixels measured from the bottom-left, so the label
            // shows screen coordinates, not scene positions.
            var mousePos = Input.mousePosition;
            UpdateMousePosition(mousePos.x, mousePos.y, 2);
        }

        private static Button BuildToggleChip(string name, string label, bool initialOn,
            System.Action<bool> onToggled)
        {
            var btn = new Button { name = name, text = label };
            btn.AddToClassList("status-chip");
            btn.EnableInClassList("status-chip--on", initialOn);
            btn.clicked += () =>
            {
                // The desired state is read from the chip's current class rather than a stored
                // flag, so it follows whatever SnapSettings last pushed through the sync handlers.
                var on = !btn.ClassListContains("status-chip--on");
                onToggled?.Invoke(on);
            };
            return btn;
        }

        private void SyncSnapChip(bool on)
        {
            _snapChip?.EnableInClassList("status-chip--on", on);
        }

        private void SyncGridChip(bool on)
        {
            _gridChip?.EnableInClassList("status-chip--on", on);
        }

        private void OnNetworkStatusChanged(bool online)
        {
            if (_offlineBadge != null)
            {
                // The badge shows only while offline.
                _offlineBadge.style.display = online ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }
    }
}
