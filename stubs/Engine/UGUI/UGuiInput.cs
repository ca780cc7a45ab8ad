// Stand-in for uGUI's input module (StandaloneInputModule: mouse and keys to pointer, select and submit events) and the input script's
// `click`, `type` and `dump` for uGUI canvases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    [StandInModule]
    internal static class UGuiInput
    {
        private const float DoubleClickTime = 0.3f;

        private static readonly PointerEventData[] s_Pressed = new PointerEventData[3];
        private static GameObject s_Hovered;
        private static Vector2 s_LastPosition;
        private static GameObject s_LastClicked;
        private static float s_LastClickTime = -10f;
        private static int s_ClickCount;
        private static bool s_Installed;

        public static void Install()
        {
            if (s_Installed)
            {
                return;
            }
            s_Installed = true;
            Player.ClickHandlers.Add(Click);
            Player.TypeHandlers.Add(Type);
            Player.DumpHandlers.Add(Dump);
            Player.KeyChanged += OnKey;
            Player.MouseMoved += OnMouseMoved;
            Player.MouseButtonChanged += OnMouseButton;
            Player.Scrolled += OnScroll;
        }

        // ---- the mouse, as uGUI's input module sees it (only with an EventSystem in the scene, as in Unity) ----

        private static Vector2 MousePosition
        {
            get
            {
                Vector3 m = Input.mousePosition;
                return new Vector2(m.x, m.y);
            }
        }

        /// <summary>
        /// A fresh PointerEventData is built for every event, while Unity keeps one per pointer id
        /// across frames. Here only the pressed data in s_Pressed carries state from press to
        /// release.
        /// </summary>
        private static PointerEventData NewData(Vector2 position, RaycastResult hit)
        {
            return new PointerEventData(EventSystem.current)
            {
                position = position,
                pointerCurrentRaycast = hit,
                pointerEnter = s_Hovered != null ? s_Hovered : null
            };
        }

        private static GameObject RaycastTop(Vector2 position, out RaycastResult hit)
        {
            List<RaycastResult> hits = UIRaycast.Raycast(position);
            hit = hits.Count > 0 ? hits[0] : default;
            return hit.gameObject;
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        // Pointer exit to what the pointer left, enter to what it entered (each GameObject up the hierarchy).
        private static void SetHovered(GameObject go, PointerEventData data)
        {
            GameObject old = s_Hovered != null ? s_Hovered : null;
            if (old == go)
            {
                return;
            }
            List<GameObject> oldChain = Chain(old);
            List<GameObject> newChain = Chain(go);
            foreach (GameObject g in oldChain)
            {
                if (!newChain.Contains(g))
                {
                    ExecuteEvents.Execute(g, data, ExecuteEvents.pointerExitHandler);
                }
            }
            s_Hovered = go;
            data.pointerEnter = go;
            data.hovered.Clear();
            foreach (GameObject g in newChain)
            {
                data.hovered.Add(g);
                if (!oldChain.Contains(g))
                {
                    ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler);
                }
            }
        }

        /// <summary>
        /// Hover and drag are handled only when the mouse moves. Unity's StandaloneInputModule
        /// handles them every frame, so it also sends enter and exit when UI moves under a still
        /// pointer.
        /// </summary>
        private static void OnMouseMoved()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            Vector2 position = MousePosition;
            Vector2 delta = position - s_LastPosition;
            s_LastPosition = position;
            RaycastResult hit;
            GameObject over = RaycastTop(position, out hit);
            SetHovered(over, NewData(position, hit));
            foreach (PointerEventData p in s_Pressed)
            {
                if (p == null || p.pointerDrag == null)
                {
                    continue;
                }
                p.position = position;
                p.delta = delta;
                p.pointerCurrentRaycast = hit;
                if (!p.dragging)
                {
                    float threshold = EventSystem.current.pixelDragThreshold;
                    if (p.useDragThreshold && (position - p.pressPosition).sqrMagnitude < threshold * threshold)
                    {
                        continue;
                    }
                    ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                    p.dragging = true;
                }
                if (p.pointerPress != p.pointerDrag)
                {
                    ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                    p.eligibleForClick = false;
                    p.pointerPress = null;
                    p.rawPointerPress = null;
                }
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
            }
        }

        private static void OnMouseButton(int button, bool down)
        {
            if (button < 0 || button > 2 || EventSystem.current == null)
            {
                return;
            }
            Vector2 position = MousePosition;
            RaycastResult hit;
            GameObject over = RaycastTop(position, out hit);
            if (down)
            {
                SetHovered(over, NewData(position, hit));
                s_Pressed[button] = Press(over, hit, position, (PointerEventData.InputButton)button);
            }
            else if (s_Pressed[button] != null)
            {
                PointerEventData p = s_Pressed[button];
                s_Pressed[button] = null;
                p.position = position;
                p.pointerCurrentRaycast = hit;
                Release(p, over);
            }
        }

        private static PointerEventData Press(GameObject over, RaycastResult hit, Vector2 position, PointerEventData.InputButton button)
        {
            var p = NewData(position, hit);
            p.button = button;
            p.pointerId = -1 - (int)button;
            p.pressPosition = position;
            p.pointerPressRaycast = hit;
            p.eligibleForClick = true;
            p.useDragThreshold = true;

            // Pressing elsewhere than the selected object deselects it.
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != EventSystem.SelectedObject)
            {
                EventSystem.Select(null, p);
            }
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
            {
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            }
            float now = Time.unscaledTime;
            s_ClickCount = pressed != null && pressed == s_LastClicked && now - s_LastClickTime < DoubleClickTime ? s_ClickCount + 1 : 1;
            s_LastClicked = pressed;
            s_LastClickTime = now;
            p.clickCount = s_ClickCount;
            p.clickTime = now;
            p.pointerPress = pressed;
            p.rawPointerPress = over;
            p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (p.pointerDrag != null)
            {
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
            }
            return p;
        }

        private static void Release(PointerEventData p, GameObject over)
        {
            ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
            {
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
            }
            if (p.pointerDrag != null && p.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.dropHandler);
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
            }
            p.eligibleForClick = false;
            p.pointerPress = null;
            p.rawPointerPress = null;
            p.dragging = false;
            p.pointerDrag = null;
        }

        /// <summary>
        /// Only a vertical wheel delta arrives, so scrollDelta.x is always zero here. Unity passes
        /// the full two-axis mouseScrollDelta.
        /// </summary>
        private static void OnScroll(float delta)
        {
            if (EventSystem.current == null)
            {
                return;
            }
            Vector2 position = MousePosition;
            RaycastResult hit;
            GameObject over = RaycastTop(position, out hit);
            PointerEventData data = NewData(position, hit);
            data.scrollDelta = new Vector2(0f, delta);
            ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.scrollHandler);
        }

        // ---- keys: the focused text field edits; otherwise Return submits and Escape cancels the selected object ----

        private static void OnKey(KeyCode key, bool down)
        {
            if (!down)
            {
                return;
            }
            TextEditing editing = TextEditing.Focused;
            IStandInTextField field = editing?.Field;
            if (field != null && (Object)field != null && editing.IsFocused)
            {
                // A focused field gets only these four keys as edits, plus typed characters.
                // Arrows, Delete, Home and End do nothing, and with Control held no key reaches
                // the field. Unity's input fields handle caret movement and Control shortcuts such
                // as copy and paste.
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter || key == KeyCode.Escape || key == KeyCode.Backspace)
                {
                    field.EditKey(key);
                }
                else if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
                {
                    char c = CharOf(key, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
                    if (c != '\0')
                    {
                        field.TypeCharacter(c);
                    }
                }
                return;
            }
            // Unity's input module also sends move events to the selected object for arrow keys or
            // axes, and an updateSelected event every frame. Here only Return or keypad Enter
            // (submit) and Escape (cancel) reach it.
            GameObject selected = EventSystem.SelectedObject;
            if (EventSystem.current == null || selected == null)
            {
                return;
            }
            var data = new BaseEventData(EventSystem.current);
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
            {
                ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            }
            else if (key == KeyCode.Escape)
            {
                ExecuteEvents.Execute(selected, data, ExecuteEvents.cancelHandler);
            }
        }

        /// <summary>
        /// Characters come from key codes, not from the keyboard layout or OS text input as in
        /// Unity. Shift changes only letters and Minus, so Shift with a digit still gives the
        /// digit, and any key not listed gives no character.
        /// </summary>
        private static char CharOf(KeyCode key, bool shift)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z)
            {
                char c = (char)('a' + (key - KeyCode.A));
                return shift ? char.ToUpperInvariant(c) : c;
            }
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
            {
                return (char)('0' + (key - KeyCode.Alpha0));
            }
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
            {
                return (char)('0' + (key - KeyCode.Keypad0));
            }
            switch (key)
            {
                case KeyCode.Space:
                    return ' ';
                case KeyCode.Minus:
                    return shift ? '_' : '-';
                case KeyCode.KeypadMinus:
                    return '-';
                case KeyCode.Period:
                case KeyCode.KeypadPeriod:
                    return '.';
                case KeyCode.Comma:
                    return ',';
                case KeyCode.Slash:
                case KeyCode.KeypadDivide:
                    return '/';
                default:
                    return '\0';
            }
        }

        // ---- the input script ----

        // Every displayed node of every enabled canvas, the topmost (drawn last, highest sorting order) first.
        private static List<UIRaycast.Node> NodesTopFirst()
        {
            var nodes = new List<KeyValuePair<int, UIRaycast.Node>>();
            foreach (Canvas root in UIRaycast.RootCanvases())
            {
                UIRaycast.Walk(root, n =>
                {
                    if (n.alpha > 0f)
                    {
                        nodes.Add(new KeyValuePair<int, UIRaycast.Node>(nodes.Count, n));
                    }
                });
            }
            nodes.Sort((a, b) =>
            {
                int order = (b.Value.canvas.EventCamera == null).CompareTo(a.Value.canvas.EventCamera == null);
                if (order == 0)
                {
                    order = b.Value.canvas.EffectiveSortingOrder.CompareTo(a.Value.canvas.EffectiveSortingOrder);
                }
                return order != 0 ? order : b.Key.CompareTo(a.Key);
            });
            return nodes.ConvertAll(kv => kv.Value);
        }

        private static string LabelOf(GameObject go)
        {
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text == null || !text.isActiveAndEnabled)
            {
                text = go.GetComponentInChildren<TMP_Text>();
            }
            return text != null ? text.DisplayedText.Trim() : null;
        }

        private static Vector2 ScreenCentre(GameObject go, Canvas canvas, out Camera cam)
        {
            cam = canvas.EventCamera;
            RectTransform rt = go.transform as RectTransform;
            Vector3 world = rt != null ? rt.TransformPoint(rt.rect.center) : go.transform.position;
            if (cam != null)
            {
                Vector3 s = cam.WorldToScreenPoint(world);
                return new Vector2(s.x, s.y);
            }
            return new Vector2(world.x, world.y);
        }

        // `click X`: the topmost displayed uGUI element named X, or labelled X, that takes pointer clicks or presses,
        // gets what a mouse click on its centre gives: enter, down, up and click.
        private static bool Click(string x)
        {
            GameObject disabled = null;
            foreach (UIRaycast.Node node in NodesTopFirst())
            {
                GameObject go = node.gameObject;
                if (!ExecuteEvents.CanHandleEvent<IPointerClickHandler>(go) && !ExecuteEvents.CanHandleEvent<IPointerDownHandler>(go))
                {
                    continue;
                }
                if (go.name != x && LabelOf(go) != x)
                {
                    continue;
                }
                Selectable selectable = go.GetComponent<Selectable>();
                if (node.blocksNoRaycasts || (selectable != null && selectable.isActiveAndEnabled && !selectable.IsInteractable()))
                {
                    disabled ??= go;
                    continue;
                }
                ClickOn(go, node.canvas);
                return true;
            }
            if (disabled != null)
            {
                Debug.LogWarning("[uGUI] click: '" + x + "' is disabled");
                return true;
            }
            return false;
        }

        private static void ClickOn(GameObject go, Canvas canvas)
        {
            Camera cam;
            Vector2 position = ScreenCentre(go, canvas, out cam);
            var hit = new RaycastResult { gameObject = go, screenPosition = position, eventCamera = cam, sortingOrder = canvas.EffectiveSortingOrder };
            SetHovered(go, NewData(position, hit));
            PointerEventData p = Press(go, hit, position, PointerEventData.InputButton.Left);
            Release(p, go);
        }

        // `type X TEXT`: the uGUI input field named X (or showing placeholder X) is focused, its text selected and
        // TEXT typed character by character; a dropdown named X picks the option TEXT (its text or index).
        private static bool Type(string x, string text)
        {
            foreach (UIRaycast.Node node in NodesTopFirst())
            {
                GameObject go = node.gameObject;
                IStandInTextField field = go.GetComponent<IStandInTextField>();
                if (field != null && (go.name == x || field.PlaceholderText == x))
                {
                    if (!field.IsActive() || !field.IsInteractable() || node.blocksNoRaycasts)
                    {
                        Debug.LogWarning("[uGUI] type: '" + x + "' is disabled");
                        return true;
                    }
                    field.ActivateInputField();
                    field.SelectAll();
                    if (string.IsNullOrEmpty(text))
                    {
                        field.EditKey(KeyCode.Backspace);
                    }
                    foreach (char c in text ?? string.Empty)
                    {
                        field.TypeCharacter(c);
                    }
                    if (field.text != (text ?? string.Empty))
                    {
                        Debug.LogWarning("[uGUI] type: '" + x + "' took \"" + field.text + "\"");
                    }
                    return true;
                }
                TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
                if (dropdown != null && go.name == x)
                {
                    if (!dropdown.IsActive() || !dropdown.IsInteractable() || node.blocksNoRaycasts)
                    {
                        Debug.LogWarning("[uGUI] type: '" + x + "' is disabled");
                        return true;
                    }
                    int index = dropdown.options.FindIndex(o => o.text == text);
                    if (index < 0)
                    {
                        index = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
                    }
                    if (index < 0 && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n >= 0 && n < dropdown.options.Count)
                    {
                        index = n;
                    }
                    if (index < 0)
                    {
                        Debug.LogWarning("[uGUI] type: dropdown '" + x + "' has no option '" + text + "'");
                        return true;
                    }
                    dropdown.value = index;
                    return true;
                }
            }
            return false;
        }

        // `dump`: each enabled canvas (topmost first) and its displayed GameObjects, indented by hierarchy.
        private static void Dump(TextWriter w)
        {
            List<Canvas> roots = UIRaycast.RootCanvases();
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                Canvas c = roots[i];
                w.WriteLine("Canvas \"" + c.name + "\" (" + c.renderMode + ", sortingOrder " + c.sortingOrder.ToString(CultureInfo.InvariantCulture) + ")");
                Transform t = c.transform;
                if (c.GetComponent<Graphic>() != null || c.GetComponent<Selectable>() != null || c.GetComponent<ScrollRect>() != null)
                {
                    w.WriteLine("  " + Describe(c.gameObject, out _, out _));
                }
                for (int k = 0; k < t.childCount; k++)
                {
                    DumpNode(w, t.GetChild(k), 1, null);
                }
            }
        }

        private static void DumpNode(TextWriter w, Transform t, int depth, TMP_Text consumed)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf)
            {
                return;
            }
            Canvas canvas = go.GetComponent<Canvas>();
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if ((canvas != null && !canvas.enabled) || (group != null && group.enabled && group.alpha <= 0f))
            {
                return;
            }
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (consumed != null && text == consumed && t.childCount == 0)
            {
                return;
            }
            w.WriteLine(new string(' ', depth * 2) + Describe(go, out bool whole, out TMP_Text label));
            if (whole)
            {
                return;
            }
            for (int k = 0; k < t.childCount; k++)
            {
                DumpNode(w, t.GetChild(k), depth + 1, label ?? consumed);
            }
        }

        private static string Quote(string s) => "\"" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        private static string F(float f) => f.ToString(CultureInfo.InvariantCulture);

        // One line for a GameObject: its main uGUI component, name, and text or value. `whole` when the line
        // stands for the whole subtree (input fields, dropdowns); `label` is the text child the line already shows.
        private static string Describe(GameObject go, out bool whole, out TMP_Text label)
        {
            whole = false;
            label = null;
            var sb = new StringBuilder();
            Selectable selectable = go.GetComponent<Selectable>();
            switch (selectable)
            {
                case TMP_InputField input:
                    whole = true;
                    sb.Append("TMP_InputField #").Append(go.name).Append(" = ").Append(Quote(input.inputType == TMP_InputField.InputType.Password ? new string('*', input.text.Length) : input.text));
                    if (input.text.Length == 0 && input.placeholder != null)
                    {
                        sb.Append(" placeholder=").Append(Quote(StandInText.Of(input.placeholder)));
                    }
                    if (input.isFocused)
                    {
                        sb.Append(" (focused)");
                    }
                    break;
                case InputField legacy:
                    whole = true;
                    sb.Append("InputField #").Append(go.name).Append(" = ").Append(Quote(legacy.contentType == InputField.ContentType.Password ? new string('*', legacy.text.Length) : legacy.text));
                    if (legacy.text.Length == 0 && legacy.placeholder != null)
                    {
                        sb.Append(" placeholder=").Append(Quote(StandInText.Of(legacy.placeholder)));
                    }
                    if (legacy.isFocused)
                    {
                        sb.Append(" (focused)");
                    }
                    break;
                case TMP_Dropdown dropdown:
                    whole = true;
                    string shown = dropdown.options.Count > 0 ? dropdown.options[Mathf.Clamp(dropdown.value, 0, dropdown.options.Count - 1)].text : string.Empty;
                    sb.Append("TMP_Dropdown #").Append(go.name).Append(" = ").Append(Quote(shown))
                        .Append(" [").Append(dropdown.value).Append('/').Append(dropdown.options.Count).Append(']');
                    break;
                case Slider slider:
                    sb.Append("Slider #").Append(go.name).Append(" = ").Append(F(slider.value))
                        .Append(" [").Append(F(slider.minValue)).Append("..").Append(F(slider.maxValue)).Append(']');
                    break;
                case Scrollbar scrollbar:
                    sb.Append("Scrollbar #").Append(go.name).Append(" = ").Append(F(scrollbar.value));
                    break;
                case Toggle toggle:
                    label = go.GetComponentInChildren<TMP_Text>();
                    sb.Append("Toggle #").Append(go.name);
                    if (label != null)
                    {
                        sb.Append(' ').Append(Quote(label.DisplayedText));
                    }
                    sb.Append(" = ").Append(toggle.isOn ? "on" : "off");
                    break;
                case Button _:
                    label = go.GetComponentInChildren<TMP_Text>();
                    sb.Append("Button #").Append(go.name);
                    if (label != null)
                    {
                        sb.Append(' ').Append(Quote(label.DisplayedText));
                    }
                    break;
                default:
                    Graphic graphic = go.GetComponent<Graphic>();
                    ScrollRect scroll = go.GetComponent<ScrollRect>();
                    if (scroll != null)
                    {
                        sb.Append("ScrollRect #").Append(go.name).Append(" = (").Append(F(scroll.horizontalNormalizedPosition)).Append(", ").Append(F(scroll.verticalNormalizedPosition)).Append(')');
                    }
                    else if (graphic != null && graphic.enabled)
                    {
                        sb.Append(graphic.GetType().Name).Append(" #").Append(go.name);
                        if (graphic is TMP_Text t && t.DisplayedText.Length > 0)
                        {
                            sb.Append(' ').Append(Quote(t.DisplayedText));
                        }
                        else if (graphic is Image image && image.sprite != null)
                        {
                            sb.Append(" sprite=").Append(Quote(image.sprite.name));
                        }
                    }
                    else
                    {
                        sb.Append("GameObject #").Append(go.name);
                    }
                    break;
            }
            if (selectable != null && !selectable.IsInteractable())
            {
                sb.Append(" (disabled)");
            }
            if (selectable != null && EventSystem.SelectedObject == go && !(selectable is TMP_InputField) && !(selectable is InputField))
            {
                sb.Append(" (selected)");
            }
            return sb.ToString();
        }
    }
}

namespace UnityEngine.UI
{
    internal static class StandInText
    {
        // The text a graphic shows (TextMeshPro text; other graphics show none).
        internal static string Of(Graphic g)
        {
            return g is TMP_Text t && t != null ? t.DisplayedText : null;
        }
    }
}
