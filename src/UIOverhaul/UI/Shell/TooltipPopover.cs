/*
 * Shows one shared hover tooltip per panel: TooltipHelper wires pointer enter, leave and detach on
 * an element to TooltipPopover, which builds a single absolutely positioned label box at the panel
 * root on first use and moves it beside the current target. All state is static, so one tooltip is
 * shown at a time and each Show replaces the previous text and target.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI.Shell
{
    public static class TooltipHelper
    {
        public static void RegisterTooltip(VisualElement element, string text)
        {
            // Detaching also hides the tooltip, so it does not stay on screen when a hovered
            // element is removed.
            element.RegisterCallback<PointerEnterEvent>(_ => TooltipPopover.Show(element, text));
            element.RegisterCallback<PointerLeaveEvent>(_ => TooltipPopover.Hide());
            element.RegisterCallback<DetachFromPanelEvent>(_ => TooltipPopover.Hide());
        }
    }

    public static class TooltipPopover
    {
        private static VisualElement _popover;
        private static Label _label;
        private static VisualElement _currentTarget;

        public static void Show(VisualElement target, string text)
        {
            // Empty text or a target not yet attached to a panel shows nothing.
            if (target == null || string.IsNullOrEmpty(text) || target.panel == null)
                return;

            EnsureCreated(target);
            _label.text = text;
            _currentTarget = target;
            _popover.style.display = DisplayStyle.Flex;
            _popover.BringToFront();
            // This first placement uses the popover's last laid-out size, which can be stale for
            // new text. The scheduled pass repeats it after layout, but only if the same target is
            // still showing.
            Reposition(target);
            _popover.schedule.Execute(() =>
            {
                if (_currentTarget == target && _popover.style.display == DisplayStyle.Flex)
                    Reposition(target);
            }).StartingIn(0);
        }

        public static void Hide()
        {
            if (_popover == null) return;
            _popover.style.display = DisplayStyle.None;
            _currentTarget = null;
        }
        private static void EnsureCreated(VisualElement attachTarget)
        {
            // Reused only while it belongs to the target's panel; a target in another panel gets a
            // new popover added to that panel's root.
            if (_popover != null && _popover.panel == attachTarget.panel) return;

            _popover = new VisualElement { name = "tooltip-popover" };
            // Ignoring picking keeps the tooltip from taking pointer events meant for the elements
            // under it.
            _popover.pickingMode = PickingMode.Ignore;
            _popover.style.position = Position.Absolute;
            _popover.style.display = DisplayStyle.None;
            _popover.style.backgroundColor = new Color(0.10f, 0.12f, 0.15f, 0.96f);
            _popover.style.paddingLeft = 8;
            _popover.style.paddingRight = 8;
            _popover.style.paddingTop = 4;
            _popover.style.paddingBottom = 4;
            _popover.style.borderTopLeftRadius = 4;
            _popover.style.borderTopRightRadius = 4;
            _popover.style.borderBottomLeftRadius = 4;
            _popover.style.borderBottomRightRadius = 4;
            var border = new Color(1f, 1f, 1f, 0.18f);
            _popover.style.borderTopWidth = 1;
            _popover.style.borderBottomWidth = 1;
            _popover.style.borderLeftWidth = 1;
            _popover.style.borderRightWidth = 1;
            _popover.style.borderTopColor = border;
            _popover.style.borderBottomColor = border;
            _popover.style.borderLeftColor = border;
            _popover.style.borderRightColor = border;

            _label = new Label { pickingMode = PickingMode.Ignore };
            _label.style.color = Color.white;
            _label.style.fontSize = 12;
            _label.style.whiteSpace = WhiteSpace.NoWrap;
            _popover.Add(_label);

            attachTarget.panel.visualTree.Add(_popover);
        }

        private static void Reposition(VisualElement target)
        {
            if (_popover == null || target?.panel == null) return;

            var b = target.worldBound;
            var pw = _popover.worldBound;
            var root = target.panel.visualTree.worldBound;

            // A target whose top lies in the upper 12% of the root (e.g. above y 120 in a
            // 1000-high root) gets the tooltip centred below it; any other target gets it to the
            // right and vertically centred, 6 px away in both cases.
            bool isTopBar = b.yMin < root.height * 0.12f;

            float x, y;
            if (isTopBar)
            {
                x = b.xMin + (b.width - pw.width) * 0.5f;
                y = b.yMax + 6;
            }
            else
            {
                x = b.xMax + 6;
                y = b.yMin + (b.height - pw.height) * 0.5f;
            }

            // Clamps keep a 4 px margin inside the root, and the left and top clamps run last so
            // they win when the popover is larger than the root. Example: xMax 1920, width 200, x
            // 1800 gives 2000 > 1916, so x becomes 1716.
            const float pad = 4;
            if (x + pw.width > root.xMax - pad) x = root.xMax - pw.width - pad;
            if (x < root.xMin + pad) x = root.xMin + pad;
            if (y + pw.height > root.yMax - pad) y = root.yMax - pw.height - pad;
            if (y < root.yMin + pad) y = root.yMin + pad;

            _popover.style.left = x;
            _popover.style.top = y;
        }
    }
}
