// Stand-in for Unity's UI Toolkit runtime input and panel update: the input script's `click`, `type` and `dump`, the mouse and
// keyboard routed to panels (picking, hover enter/leave, pointer capture, focus), the scheduler and GeometryChangedEvent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Routes the player's mouse, keyboard and scroll callbacks, and the input script's click,
    /// mouse, type and dump commands, into UI Toolkit panels once Install has registered them; a
    /// repeated Install does nothing. Each frame starts by ticking scheduled items. It ends by
    /// updating the layout of every live panel, then picks the hover again if the hovered element
    /// is hidden or its panel is no longer live. Mouse input picks an element on the topmost live
    /// panel and moves the hover with Out/Leave and Over/Enter events. Pointer events go to the
    /// capturing element when there is one, else to the picked element. A press and release on
    /// elements where one contains the other sends a ClickEvent for the left button or a
    /// ContextClickEvent for the right button, with shared static state holding hover, captures,
    /// pressed buttons and the element pressed for each button.
    /// </summary>
    [StandInModule]
    internal static class UIToolkitInput
    {
        private const int MouseId = 0;

        private static readonly Dictionary<int, VisualElement> s_Captures = new Dictionary<int, VisualElement>();
        private static readonly VisualElement[] s_DownTargets = new VisualElement[3];
        private static VisualElement s_Hovered;
        private static VisualElement s_PointedAt;   // the element `mouse X` put the pointer on, at s_PointedAtScreen
        private static Vector2 s_PointedAtScreen;
        private static int s_PressedButtons;
        private static VisualElement s_LastClickTarget;
        private static float s_LastClickTime = -10f;
        private static int s_ClickCount;
        private static bool s_Installed;

        public static void Install()
        {
            if (s_Installed) return;
            s_Installed = true;
            Player.ClickHandlers.Add(Click);
            Player.HoverHandlers.Add(Hover);
            Player.TypeHandlers.Add(Type);
            Player.DumpHandlers.Add(Dump);
            Player.KeyChanged += OnKey;
            Player.MouseMoved += OnMouseMoved;
            Player.MouseButtonChanged += OnMouseButton;
            Player.Scrolled += OnScroll;
            Player.FrameStart += OnFrameStart;
            Player.FrameEnd += OnFrameEnd;
        }

        private static void OnFrameStart()
        {
            ScheduledItem.TickAll();
        }

        private static void OnFrameEnd()
        {
            foreach (var p in Panel.LivePanelsTopFirst())
            {
                try
                {
                    p.UpdateLayout();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // A hovered element that is no longer displayed is no longer under the pointer (PointerLeave).
            if (s_Hovered != null && (s_Hovered.elementPanel == null || !s_Hovered.elementPanel.isLive || !s_Hovered.IsDisplayed()))
            {
                var hit = PickAtScreen(MouseScreen, out _);
                SetHovered(hit, PanelPosition(hit));
            }
        }

        // ---- pointer capture ----

        internal static VisualElement GetCapturingElement(int pointerId)
        {
            if (!s_Captures.TryGetValue(pointerId, out var e)) return null;
            if (e.elementPanel == null || !e.elementPanel.isLive)
            {
                s_Captures.Remove(pointerId);
                return null;
            }
            return e;
        }

        internal static void Capture(VisualElement ve, int pointerId)
        {
            var old = GetCapturingElement(pointerId);
            if (old == ve) return;
            s_Captures[pointerId] = ve;
            if (old != null)
            {
                var o = PointerCaptureOutEvent.GetPooled();
                o.pointerId = pointerId;
                o.relatedTarget = ve;
                EventDispatch.Dispatch(o, old);
            }
            var c = PointerCaptureEvent.GetPooled();
            c.pointerId = pointerId;
            c.relatedTarget = old;
            EventDispatch.Dispatch(c, ve);
        }

        internal static void Release(VisualElement ve, int pointerId)
        {
            if (!s_Captures.TryGetValue(pointerId, out var cur) || cur != ve) return;
            s_Captures.Remove(pointerId);
            var o = PointerCaptureOutEvent.GetPooled();
            o.pointerId = pointerId;
            EventDispatch.Dispatch(o, ve);
        }

        internal static void OnElementLeaving(Panel panel, VisualElement e)
        {
            if (s_Hovered == e) s_Hovered = null;
            for (int i = 0; i < s_DownTargets.Length; i++)
                if (s_DownTargets[i] == e) s_DownTargets[i] = null;
            if (s_LastClickTarget == e) s_LastClickTarget = null;
            foreach (var kv in new List<KeyValuePair<int, VisualElement>>(s_Captures))
                if (kv.Value == e) Release(e, kv.Key);
        }

        // True when the pointer is over target: the hovered element is target or inside it, or position lies in its bounds.
        internal static bool IsPointerOver(VisualElement target, Vector3 position)
        {
            if (target == null) return false;
            if (s_Hovered != null && target.Contains(s_Hovered)) return true;
            return target.panel != null && target.worldBound.Contains(new Vector2(position.x, position.y));
        }

        // For the uGUI stand-in's EventSystem.IsPointerOverGameObject: is a pickable UI Toolkit element under this screen point?
        internal static bool IsScreenPointOverPanel(Vector2 screenPosition) => PickAtScreen(screenPosition, out _) != null;

        // ---- mouse ----

        private static Vector2 MouseScreen => new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        private static VisualElement PickAtScreen(Vector2 screen, out Panel panel)
        {
            panel = null;
            foreach (var p in Panel.LivePanelsTopFirst())
            {
                var hit = p.Pick(p.ScreenToPanel(screen));
                if (hit != null)
                {
                    panel = p;
                    return hit;
                }
            }
            return null;
        }

        private static Vector2 PanelPosition(VisualElement target)
        {
            var p = target?.elementPanel;
            return p != null ? p.ScreenToPanel(MouseScreen) : MouseScreen;
        }

        private static void Modifiers(out bool shift, out bool ctrl, out bool alt, out bool command)
        {
            shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            command = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        }

        private static T Pointer<T>(Vector2 position, int button) where T : PointerEventBase<T>, new()
        {
            var e = PointerEventBase<T>.GetPooled();
            e.pointerId = MouseId;
            e.button = button;
            e.pressedButtons = s_PressedButtons;
            e.position = new Vector3(position.x, position.y, 0f);
            Modifiers(out var shift, out var ctrl, out var alt, out var command);
            e.shiftKey = shift;
            e.ctrlKey = ctrl;
            e.altKey = alt;
            e.commandKey = command;
            return e;
        }

        // Moves the hover to next: PointerLeave/Out for what the pointer left, PointerOver/Enter for what it entered.
        private static void SetHovered(VisualElement next, Vector2 position)
        {
            var prev = s_Hovered;
            if (prev == next) return;
            s_Hovered = next;
            var prevChain = new List<VisualElement>();
            for (var e = prev; e != null; e = e.hierarchy.parent) prevChain.Add(e);
            var nextChain = new List<VisualElement>();
            for (var e = next; e != null; e = e.hierarchy.parent) nextChain.Add(e);
            if (prev != null && prev.panel != null)
            {
                EventDispatch.Dispatch(Pointer<PointerOutEvent>(position, -1), prev);
                foreach (var e in prevChain)
                    if (!nextChain.Contains(e) && e.panel != null) EventDispatch.Dispatch(Pointer<PointerLeaveEvent>(position, -1), e);
            }
            if (next != null)
            {
                EventDispatch.Dispatch(Pointer<PointerOverEvent>(position, -1), next);
                for (int i = nextChain.Count - 1; i >= 0; i--)
                    if (!prevChain.Contains(nextChain[i])) EventDispatch.Dispatch(Pointer<PointerEnterEvent>(position, -1), nextChain[i]);
            }
        }

        private static void OnMouseMoved()
        {
            var hit = PickAtScreen(MouseScreen, out _);
            SetHovered(hit, PanelPosition(hit));
            var target = GetCapturingElement(MouseId) ?? hit;
            if (target != null) EventDispatch.Dispatch(Pointer<PointerMoveEvent>(PanelPosition(target), -1), target);
        }

        private static void OnMouseButton(int button, bool down)
        {
            if (button < 0 || button > 2) return;
            // After `mouse X` the pointer is on X until it moves, even where X has no size to pick (no layout engine).
            bool onPointed = s_PointedAt != null && s_PointedAt.elementPanel != null && s_PointedAt.elementPanel.isLive && s_PointedAt.IsDisplayed() && MouseScreen == s_PointedAtScreen;
            var hit = onPointed ? s_PointedAt : PickAtScreen(MouseScreen, out _);
            SetHovered(hit, PanelPosition(hit));
            if (down) PointerDown(hit, button, PanelPosition(hit));
            else PointerUp(hit, button, PanelPosition(GetCapturingElement(MouseId) ?? hit));
        }

        private static void PointerDown(VisualElement hit, int button, Vector2 position)
        {
            s_PressedButtons |= 1 << button;
            var target = GetCapturingElement(MouseId) ?? hit;
            s_DownTargets[button] = hit;
            if (target == null)
            {
                BlurAllPanels(null);
                return;
            }
            if (button == 0)
            {
                float now = Time.unscaledTime;
                s_ClickCount = hit == s_LastClickTarget && now - s_LastClickTime < 0.5f ? s_ClickCount + 1 : 1;
                s_LastClickTarget = hit;
                s_LastClickTime = now;
            }
            var evt = Pointer<PointerDownEvent>(position, button);
            evt.clickCount = button == 0 ? s_ClickCount : 1;
            EventDispatch.Dispatch(evt, target);
            if (!evt.isDefaultPrevented) FocusOnPress(hit ?? target);
        }

        private static void PointerUp(VisualElement hit, int button, Vector2 position)
        {
            s_PressedButtons &= ~(1 << button);
            var target = GetCapturingElement(MouseId) ?? hit;
            if (target != null)
            {
                var up = Pointer<PointerUpEvent>(position, button);
                up.clickCount = button == 0 ? s_ClickCount : 1;
                EventDispatch.Dispatch(up, target);
            }
            var down = s_DownTargets[button];
            s_DownTargets[button] = null;
            if (down == null || hit == null || down.panel == null) return;
            VisualElement clickTarget = down.Contains(hit) ? down : hit.Contains(down) ? hit : null;
            if (clickTarget == null) return;
            if (button == 0)
            {
                var click = Pointer<ClickEvent>(clickTarget.elementPanel.ScreenToPanel(MouseScreen), button);
                click.clickCount = s_ClickCount;
                EventDispatch.Dispatch(click, clickTarget);
            }
            else if (button == 1)
            {
                var cc = ContextClickEvent.GetPooled();
                cc.button = 1;
                cc.mousePosition = position;
                Modifiers(out var shift, out var ctrl, out var alt, out var command);
                cc.shiftKey = shift;
                cc.ctrlKey = ctrl;
                cc.altKey = alt;
                cc.commandKey = command;
                EventDispatch.Dispatch(cc, clickTarget);
            }
        }

        private static void OnScroll(float delta)
        {
            var hit = PickAtScreen(MouseScreen, out _);
            if (hit == null) return;
            var w = WheelEvent.GetPooled();
            // Only a vertical delta is set, and x is always 0, with the sign of the player's
            // scroll amount flipped. Unity's WheelEvent also carries horizontal scrolling in
            // delta.x.
            w.delta = new Vector3(0f, -delta, 0f);
            w.mousePosition = PanelPosition(hit);
            EventDispatch.Dispatch(w, hit);
        }

        // A press moves focus to the first focusable element at or above the pressed one, or clears it; other panels lose focus.
        private static void FocusOnPress(VisualElement pressed)
        {
            var panel = pressed?.elementPanel;
            BlurAllPanels(panel);
            if (panel == null) return;
            for (var e = pressed; e != null; e = e.hierarchy.parent)
            {
                if (e.canGrabFocus)
                {
                    e.Focus();
                    return;
                }
            }
            (panel.focusController.focusedElement as VisualElement)?.Blur();
        }

        private static void BlurAllPanels(Panel except)
        {
            foreach (var p in Panel.s_All)
                if (p != except) (p.focusController.focusedElement as VisualElement)?.Blur();
        }

        // ---- keyboard ----

        private static VisualElement FocusedElement()
        {
            var p = Panel.focusedPanel;
            if (p == null || !p.isLive) return null;
            var f = p.focusController.focusedElement as VisualElement;
            return f != null && f.elementPanel == p ? f : null;
        }

        private static void OnKey(KeyCode key, bool down)
        {
            var target = FocusedElement();
            if (target == null) return;
            Modifiers(out var shift, out var ctrl, out var alt, out var command);
            if (down) EventDispatch.Dispatch(KeyDownEvent.Create(CharOf(key, shift), key, shift, ctrl, alt, command), target);
            else EventDispatch.Dispatch(KeyUpEvent.Create('\0', key, shift, ctrl, alt, command), target);
        }

        /// <summary>
        /// Maps a key to a character from a fixed table, with no keyboard layout or text input
        /// behind it. Shifted digits stay digits (Shift+Alpha1 gives '1'), most shifted punctuation
        /// is unchanged, and keys outside the table give '\0'. Unity instead takes
        /// KeyDownEvent.character from the system's text input.
        /// </summary>
        private static char CharOf(KeyCode key, bool shift)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z)
            {
                char c = (char)('a' + (key - KeyCode.A));
                return shift ? char.ToUpperInvariant(c) : c;
            }
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + (key - KeyCode.Keypad0));
            switch (key)
            {
                case KeyCode.Space: return ' ';
                case KeyCode.Return:
                case KeyCode.KeypadEnter: return '\n';
                case KeyCode.Tab: return '\t';
                case KeyCode.Minus:
                case KeyCode.KeypadMinus: return shift && key == KeyCode.Minus ? '_' : '-';
                case KeyCode.Period:
                case KeyCode.KeypadPeriod: return '.';
                case KeyCode.Comma: return ',';
                case KeyCode.Slash:
                case KeyCode.KeypadDivide: return '/';
                case KeyCode.KeypadMultiply: return '*';
                case KeyCode.KeypadPlus: return '+';
                case KeyCode.Equals: return shift ? '+' : '=';
                case KeyCode.Semicolon: return shift ? ':' : ';';
                case KeyCode.Quote: return shift ? '"' : '\'';
                default: return '\0';
            }
        }

        // ---- finding elements ----

        // Every element of the live panels, topmost panel first; in a panel the last child of its root (topmost) first, then depth first.
        private static IEnumerable<VisualElement> AllDisplayedElements()
        {
            foreach (var p in Panel.LivePanelsTopFirst())
            {
                var tops = p.visualTree.physicalChildren.ToArray();
                for (int i = tops.Length - 1; i >= 0; i--)
                    foreach (var e in Walk(tops[i]))
                        yield return e;
            }
        }

        private static IEnumerable<VisualElement> Walk(VisualElement e)
        {
            if (e.DisplayOf() == DisplayStyle.None) yield break;
            if (e.VisibilityOf() == Visibility.Visible) yield return e;
            foreach (var c in e.physicalChildren.ToArray())
                foreach (var d in Walk(c))
                    yield return d;
        }

        private static string TextOf(VisualElement e)
        {
            switch (e)
            {
                case TextElement t: return t.text;
                case Foldout f: return f.text;
                default: return null;
            }
        }

        private static string LabelOf(VisualElement e) => (e as IStandInField)?.label;

        // X is a name, text or label, or `.class`; a suffix `[N]` takes the N-th displayed match (from 1) instead of the first.
        private static VisualElement Find(string x, Func<VisualElement, bool> accept = null)
        {
            int nth = 1, open = x.LastIndexOf('[');
            if (open > 0 && x.EndsWith("]") && int.TryParse(x.Substring(open + 1, x.Length - open - 2), out int n) && n > 0)
            {
                x = x.Substring(0, open);
                nth = n;
            }
            string cls = x.Length > 1 && x[0] == '.' ? x.Substring(1) : null;
            foreach (var e in AllDisplayedElements())
                if ((e.name == x || TextOf(e) == x || LabelOf(e) == x || cls != null && e.ClassListContains(cls)) && (accept == null || accept(e)) && --nth == 0) return e;
            return null;
        }

        // A match the pointer can reach (it or an ancestor below the panel root picks), before one it cannot (a tooltip's text).
        private static VisualElement FindPointable(string x) => Find(x, Pointable) ?? Find(x);

        private static bool Pointable(VisualElement e)
        {
            var root = e.elementPanel?.visualTree;
            for (var p = e; p != null && p != root; p = p.hierarchy.parent)
                if (p.pickingMode == PickingMode.Position) return true;
            return false;
        }

        // `click X`: pointer over the element, then down, up and click through its callbacks, as a mouse would.
        private static bool Click(string x)
        {
            var found = FindPointable(x);
            if (found == null) return false;
            if (!found.enabledInHierarchy)
            {
                Debug.LogWarning($"[UI Toolkit] click: '{x}' is disabled");
                return true;
            }
            var target = found is Foldout foldout ? foldout.toggle : found;
            while (target != null && target.pickingMode == PickingMode.Ignore) target = target.hierarchy.parent;
            if (target == null || target.elementPanel == null || target == target.elementPanel.visualTree) target = found;
            var pos = target.worldBound.center;
            SetHovered(target, pos);
            s_LastClickTime = -10f;
            PointerDown(target, 0, pos);
            var captured = GetCapturingElement(MouseId);
            s_PressedButtons &= ~1;
            if (captured != null || target.panel != null)
            {
                var upTarget = captured ?? target;
                var up = Pointer<PointerUpEvent>(pos, 0);
                up.clickCount = 1;
                EventDispatch.Dispatch(up, upTarget);
            }
            s_DownTargets[0] = null;
            if (target.panel != null)
            {
                var click = Pointer<ClickEvent>(pos, 0);
                click.clickCount = 1;
                EventDispatch.Dispatch(click, target);
            }
            return true;
        }

        // `mouse X`: the pointer moves onto element X (the centre of its bounds) and hovers it, as a mouse would.
        private static bool Hover(string x)
        {
            var target = FindPointable(x);
            if (target == null) return false;
            while (target.hierarchy.parent != null && target.pickingMode == PickingMode.Ignore) target = target.hierarchy.parent;
            var pos = target.worldBound.center;
            float s = target.elementPanel.scale;
            Input.SetMousePosition(new Vector3(pos.x * s, Screen.height - pos.y * s, 0f));
            s_PointedAt = target;
            s_PointedAtScreen = MouseScreen;
            SetHovered(target, pos);
            EventDispatch.Dispatch(Pointer<PointerMoveEvent>(pos, -1), GetCapturingElement(MouseId) ?? target);
            return true;
        }

        // `type X TEXT`: focus field X (name or label, else as `click` finds it) and enter TEXT with its key and change events.
        private static bool Type(string x, string text)
        {
            VisualElement field = null;
            foreach (var e in AllDisplayedElements())
            {
                if (!(e is IStandInField)) continue;
                if (e.name == x || LabelOf(e) == x)
                {
                    field = e;
                    break;
                }
            }
            if (field == null) field = FieldAfterCaption(x);
            if (field == null && Find(x) is IStandInField found) field = (VisualElement)found;   // `.class`, `X[N]`
            if (field == null) return false;
            if (!field.enabledInHierarchy)
            {
                Debug.LogWarning($"[UI Toolkit] type: '{x}' is disabled");
                return true;
            }
            BlurAllPanels(field.elementPanel);
            field.Focus();
            if (!((IStandInField)field).TypeText(text ?? string.Empty))
                Debug.LogWarning($"[UI Toolkit] type: '{x}' does not take '{text}'");
            return true;
        }

        // A field without a name or label of its own: the first field after a caption Label with that text, in the caption's parent.
        private static VisualElement FieldAfterCaption(string x)
        {
            foreach (var e in AllDisplayedElements())
            {
                if (!(e is Label caption) || caption.isInternalPart || caption.text != x || caption.hierarchy.parent == null) continue;
                bool after = false;
                foreach (var d in Walk(caption.hierarchy.parent))
                {
                    if (d == caption) after = true;
                    else if (after && d is IStandInField && d.enabledInHierarchy) return d;
                }
            }
            return null;
        }

        // ---- dump ----

        private static void Dump(TextWriter w)
        {
            foreach (var p in Panel.LivePanelsTopFirst())
            {
                var tops = p.visualTree.physicalChildren.ToArray();
                for (int i = tops.Length - 1; i >= 0; i--)
                {
                    var top = tops[i];
                    if (top.isDocumentRoot)
                    {
                        if (top.DisplayOf() == DisplayStyle.None || top.VisibilityOf() != Visibility.Visible) continue;
                        var doc = top.document;
                        string docName = doc != null && doc.gameObject != null ? doc.gameObject.name : top.name;
                        w.WriteLine($"UIDocument \"{docName}\" (sortingOrder {F(p.sortingOrder)}{(doc != null && doc.sortingOrder != 0 ? "/" + F(doc.sortingOrder) : "")}{(p.settings.scale != 1f ? ", scale " + F(p.settings.scale) : "")}){Classes(top)}");
                        foreach (var c in top.physicalChildren.ToArray()) DumpElement(w, c, 1);
                    }
                    else
                    {
                        if (top.DisplayOf() == DisplayStyle.None || top.VisibilityOf() != Visibility.Visible) continue;
                        w.WriteLine($"panel overlay (sortingOrder {F(p.sortingOrder)})");
                        DumpElement(w, top, 1);
                    }
                }
            }
        }

        private static string F(float f) => f.ToString(CultureInfo.InvariantCulture);

        // The root's own classes (e.g. the theme), as ` .a .b`.
        private static string Classes(VisualElement e)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in e.classList)
                if (!c.StartsWith("unity-", StringComparison.Ordinal)) sb.Append(" .").Append(c);
            return sb.ToString();
        }

        private static void DumpElement(TextWriter w, VisualElement e, int depth)
        {
            if (e.DisplayOf() == DisplayStyle.None || e.VisibilityOf() != Visibility.Visible) return;
            int childDepth = depth;
            if (!e.isInternalPart)
            {
                w.WriteLine(new string(' ', depth * 2) + Describe(e));
                childDepth = depth + 1;
            }
            foreach (var c in e.physicalChildren.ToArray()) DumpElement(w, c, childDepth);
        }

        private static string Quote(string s) => "\"" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        // What the element shows as a picture: an Image's image or sprite, else its inline background image.
        private static Texture ShownImage(VisualElement e)
        {
            if (e is Image img && img.image != null) return img.image;
            if (e is Image spr && spr.sprite != null) return spr.sprite.texture;
            var bg = e.inlineStyleIfAny?.backgroundImage.value ?? default;
            return bg.texture != null ? bg.texture : bg.sprite != null ? bg.sprite.texture : null;
        }

        private static string Describe(VisualElement e)
        {
            var sb = new System.Text.StringBuilder(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
            foreach (var c in e.classList)
                if (!c.StartsWith("unity-", StringComparison.Ordinal)) sb.Append(" .").Append(c);
            switch (e)
            {
                case TextElement t:
                    if (!string.IsNullOrEmpty(t.text)) sb.Append(' ').Append(Quote(t.text));
                    break;
                case Foldout f:
                    if (!string.IsNullOrEmpty(f.text)) sb.Append(' ').Append(Quote(f.text));
                    sb.Append(f.value ? " (open)" : " (closed)");
                    break;
                case Toggle tg:
                    if (!string.IsNullOrEmpty(tg.label)) sb.Append(" label=").Append(Quote(tg.label));
                    if (!string.IsNullOrEmpty(tg.text)) sb.Append(' ').Append(Quote(tg.text));
                    sb.Append(" = ").Append(tg.value ? "on" : "off");
                    break;
                case IStandInField field:
                    if (!string.IsNullOrEmpty(field.label)) sb.Append(" label=").Append(Quote(field.label));
                    bool quoted = e is TextField || e is DropdownField;
                    sb.Append(" = ").Append(quoted ? Quote(field.displayValue) : field.displayValue);
                    break;
            }
            Texture shown = ShownImage(e);
            if (shown != null) sb.Append(" [image ").Append(shown.width).Append('x').Append(shown.height).Append(']');
            if (!e.enabledSelf) sb.Append(" (disabled)");
            if (e.elementPanel != null && ReferenceEquals(e.elementPanel.focusController.focusedElement, e)) sb.Append(" (focused)");
            if (e.ClassListContains(TreeView.itemUssClassName) && TreeView.RowDepth(e) > 0) sb.Append(" (depth ").Append(TreeView.RowDepth(e)).Append(')');
            if (e.ClassListContains(TreeView.itemSelectedVariantUssClassName)) sb.Append(" [selected]");
            if (e.ClassListContains("unity-base-dropdown__item--checked")) sb.Append(" [checked]");
            return sb.ToString();
        }
    }
}
