// Stand-in for the Unity Input System's device layer: keyboard and mouse events from the stand-in player
// (Player.KeyChanged / MouseButtonChanged / Scrolled) are queued and processed in order at the start of the next
// frame, as the Input System processes its event queue, together with the pointer position and touches read from
// UnityEngine.Input. Enabled actions then run their phases: Button, Value and PassThrough types, the Hold and Tap
// interactions, and the OneModifier / TwoModifiers / ButtonWithOneModifier / ButtonWithTwoModifiers / 2DVector /
// 1DAxis composites. Binding paths: <Keyboard>/key, <Mouse>/leftButton|rightButton|middleButton|position|delta|scroll,
// <Pointer>/press|position, <Touchscreen>/primaryTouch|touchN/press|position; other devices never actuate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    internal static class InputDriver
    {
        /// <summary>
        /// Fixed at 0.5 for every action and binding; Unity takes the default from
        /// InputSettings.defaultButtonPressPoint and lets interactions set their own press point.
        /// </summary>
        internal const float PressPoint = 0.5f;
        private const float DefaultHoldTime = 0.4f, DefaultTapTime = 0.2f;

        private static readonly List<InputAction> actions = new List<InputAction>();
        private static readonly Queue<Action> pending = new Queue<Action>();
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly bool[] buttons = new bool[7];
        private static readonly Dictionary<string, Func<object>> controls = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase);
        private static Vector2 scroll, lastMouse, mouseDelta;
        private static bool hooked;

        internal static int Frame { get; private set; }

        internal static void Register(InputAction action)
        {
            Hook();
            if (!actions.Contains(action))
            {
                actions.Add(action);
            }
            action.value = null;
            action.magnitude = 0f;
            action.pressed = false;
        }

        internal static void Unregister(InputAction action) => actions.Remove(action);

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            lastMouse = Input.mousePosition;
            Player.KeyChanged += (key, down) => pending.Enqueue(() =>
            {
                if (down)
                {
                    keys.Add(key);
                }
                else
                {
                    keys.Remove(key);
                }
            });
            Player.MouseButtonChanged += (button, down) => pending.Enqueue(() =>
            {
                if (button >= 0 && button < buttons.Length)
                {
                    buttons[button] = down;
                }
            });
            Player.Scrolled += delta => pending.Enqueue(() => scroll.y += delta);
            Player.FrameStart += Update;
        }

        private static void Update()
        {
            Frame++;
            Vector2 mouse = Input.mousePosition;
            mouseDelta = mouse - lastMouse;
            lastMouse = mouse;
            scroll = Vector2.zero;
            // Each queued event is applied and the actions evaluated after it, so a press and release between two
            // frames still fires performed and then canceled.
            while (pending.Count > 0)
            {
                pending.Dequeue()();
                EvaluateAll();
            }
            // With the queue drained the state must match UnityEngine.Input's (Player.Reset clears it silently).
            keys.RemoveWhere(k => !Input.GetKey(k));
            for (var b = 0; b < buttons.Length; b++)
            {
                buttons[b] &= Input.GetMouseButton(b);
            }
            EvaluateAll();
        }

        private static void EvaluateAll()
        {
            foreach (var action in actions.ToArray())
            {
                if (action.enabled)
                {
                    Evaluate(action);
                }
            }
        }

        private static void Evaluate(InputAction action)
        {
            var previous = action.value;
            Compute(action, out var value, out var magnitude);
            action.value = value;
            action.magnitude = magnitude;
            var wasPressed = action.pressed;
            var isPressed = magnitude >= PressPoint;
            action.pressed = isPressed;
            var now = Time.unscaledTime;
            if (isPressed && !wasPressed)
            {
                action.pressedFrame = Frame;
            }
            else if (!isPressed && wasPressed)
            {
                action.releasedFrame = Frame;
            }

            // Only one interaction is read, from the action or else from the first binding that
            // has any, and it governs all bindings; only hold and tap change the phases, so any
            // other name such as Press, SlowTap or MultiTap falls through to the plain type
            // behavior below, while Unity runs each binding's own interactions. Of the parameters
            // only duration is used, so a pressPoint argument has no effect.
            var interaction = FirstInteraction(action, out var duration);
            if (interaction == "hold")
            {
                duration = duration > 0f ? duration : DefaultHoldTime;
                if (isPressed && !wasPressed)
                {
                    action.startTime = now;
                    action.Fire(InputActionPhase.Started);
                }
                if (isPressed && action.phase == InputActionPhase.Started && now - action.startTime >= duration - 1e-4f)
                {
                    action.Fire(InputActionPhase.Performed);
                }
                if (!isPressed && wasPressed)
                {
                    Cancel(action);
                }
                return;
            }
            if (interaction == "tap")
            {
                duration = duration > 0f ? duration : DefaultTapTime;
                if (isPressed && !wasPressed)
                {
                    action.startTime = now;
                    action.Fire(InputActionPhase.Started);
                }
                if (isPressed && action.phase == InputActionPhase.Started && now - action.startTime > duration)
                {
                    Cancel(action);
                }
                if (!isPressed && wasPressed && action.phase == InputActionPhase.Started)
                {
                    action.Fire(InputActionPhase.Performed);
                    action.phase = InputActionPhase.Waiting;
                }
                return;
            }

            switch (action.type)
            {
                case InputActionType.Button:
                    if (isPressed && !wasPressed)
                    {
                        action.startTime = now;
                        action.Fire(InputActionPhase.Started);
                        action.Fire(InputActionPhase.Performed);
                    }
                    else if (!isPressed && wasPressed)
                    {
                        Cancel(action);
                    }
                    break;
                case InputActionType.PassThrough:
                    if (!Equals(previous, value) && (previous != null || magnitude > 0f))
                    {
                        action.Fire(InputActionPhase.Performed);
                    }
                    break;
                default:
                    if (magnitude > 0f)
                    {
                        if (action.phase == InputActionPhase.Waiting)
                        {
                            action.startTime = now;
                            action.Fire(InputActionPhase.Started);
                            action.Fire(InputActionPhase.Performed);
                        }
                        else if (!Equals(previous, value))
                        {
                            action.Fire(InputActionPhase.Performed);
                        }
                    }
                    else if (action.phase == InputActionPhase.Started || action.phase == InputActionPhase.Performed)
                    {
                        Cancel(action);
                    }
                    break;
            }
        }

        private static void Cancel(InputAction action)
        {
            action.Fire(InputActionPhase.Canceled);
            action.phase = InputActionPhase.Waiting;
        }

        // "Hold(duration=0.6)" -> "hold", 0.6. The action's interactions come first, then the bindings'.
        private static string FirstInteraction(InputAction action, out float duration)
        {
            duration = 0f;
            var text = action.interactions;
            if (string.IsNullOrEmpty(text))
            {
                text = action.bindingList.Select(b => b.interactions).FirstOrDefault(i => !string.IsNullOrEmpty(i));
            }
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var first = text.Split(';')[0];
            var name = ParseCall(first, out var args);
            if (args.TryGetValue("duration", out var d))
            {
                duration = d;
            }
            return name.ToLowerInvariant();
        }

        private static string ParseCall(string text, out Dictionary<string, float> args)
        {
            args = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            var open = text.IndexOf('(');
            if (open < 0)
            {
                return text.Trim();
            }
            foreach (var part in text.Substring(open + 1).TrimEnd(')').Split(','))
            {
                var kv = part.Split('=');
                if (kv.Length == 2 && float.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                {
                    args[kv[0].Trim()] = v;
                }
            }
            return text.Substring(0, open).Trim();
        }

        // The action's value now: the most actuated of its bindings (composites count as one binding).
        internal static void Compute(InputAction action, out object value, out float magnitude)
        {
            value = null;
            magnitude = 0f;
            // Processors of the action and of its bindings are never applied, unlike Unity, so
            // values come out raw, with no invert, scale or deadzone.
            var list = action.bindingList;
            for (var i = 0; i < list.Count; i++)
            {
                object v;
                if (list[i].isComposite)
                {
                    var parts = new List<InputBinding>();
                    while (i + 1 < list.Count && list[i + 1].isPartOfComposite)
                    {
                        parts.Add(list[++i]);
                    }
                    v = ReadComposite(list[i - parts.Count].effectivePath, parts);
                }
                else if (list[i].isPartOfComposite)
                {
                    continue;
                }
                else
                {
                    v = ReadPath(list[i].effectivePath);
                }
                var m = Magnitude(v);
                if (v != null && (value == null || m > magnitude))
                {
                    value = v;
                    magnitude = m;
                }
            }
        }

        private static float Magnitude(object v) => v is float f ? Mathf.Abs(f) : v is Vector2 p ? p.magnitude : 0f;

        private static float Part(List<InputBinding> parts, params string[] names)
        {
            var best = 0f;
            foreach (var p in parts)
            {
                if (names.Any(n => string.Equals(n, p.name, StringComparison.OrdinalIgnoreCase)))
                {
                    best = Mathf.Max(best, Magnitude(ReadPath(p.effectivePath)));
                }
            }
            return best;
        }

        private static object ReadComposite(string composite, List<InputBinding> parts)
        {
            // Composite parameters are parsed and discarded, so settings such as a 2DVector's mode
            // have no effect here.
            var kind = ParseCall(composite ?? "", out _).ToLowerInvariant();
            switch (kind)
            {
                case "onemodifier":
                case "buttonwithonemodifier":
                    return Part(parts, "modifier") >= PressPoint ? Part(parts, "binding", "button") : 0f;
                case "twomodifiers":
                case "buttonwithtwomodifiers":
                    return Part(parts, "modifier1") >= PressPoint && Part(parts, "modifier2") >= PressPoint
                        ? Part(parts, "binding", "button") : 0f;
                case "2dvector":
                case "dpad":
                    var v = new Vector2(Part(parts, "right") - Part(parts, "left"), Part(parts, "up") - Part(parts, "down"));
                    return v.sqrMagnitude > 1f ? v.normalized : v;
                case "1daxis":
                case "axis":
                    return Part(parts, "positive") - Part(parts, "negative");
                default:
                    return null;
            }
        }

        private static object ReadPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (!controls.TryGetValue(path, out var read))
            {
                read = Resolve(path);
                controls[path] = read;
            }
            return read?.Invoke();
        }

        private static Func<object> Resolve(string path)
        {
            var close = path.IndexOf('>');
            if (!path.StartsWith("<") || close < 0)
            {
                return null;
            }
            var device = path.Substring(1, close - 1).ToLowerInvariant();
            var control = path.Substring(close + 1).Trim('/').ToLowerInvariant();
            switch (device)
            {
                case "keyboard":
                    if (control == "anykey")
                    {
                        return () => keys.Count > 0 ? 1f : 0f;
                    }
                    var codes = KeyCodes(control);
                    return codes.Length == 0 ? null : () => codes.Any(keys.Contains) ? 1f : 0f;
                case "mouse":
                case "pointer":
                    switch (control)
                    {
                        case "leftbutton":
                            return () => buttons[0] ? 1f : 0f;
                        case "rightbutton":
                            return () => buttons[1] ? 1f : 0f;
                        case "middlebutton":
                            return () => buttons[2] ? 1f : 0f;
                        case "press":
                            return () => buttons[0] || TouchDown(0) ? 1f : 0f;
                        case "position":
                            return () => device == "pointer" && TouchDown(0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
                        case "delta":
                            return () => mouseDelta;
                        case "scroll":
                            return () => scroll;
                        case "scroll/y":
                            return () => scroll.y;
                    }
                    return null;
                case "touchscreen":
                    var slash = control.IndexOf('/');
                    if (slash < 0)
                    {
                        return control == "press" ? () => TouchDown(0) ? 1f : 0f
                            : control == "position" ? () => TouchPosition(0) : null;
                    }
                    var touch = control.Substring(0, slash);
                    var index = touch == "primarytouch" ? 0
                        : touch.StartsWith("touch") && int.TryParse(touch.Substring(5), out var n) ? n : -1;
                    if (index < 0)
                    {
                        return null;
                    }
                    switch (control.Substring(slash + 1))
                    {
                        case "press":
                        case "touchcontact":
                            return () => TouchDown(index) ? 1f : 0f;
                        case "position":
                            return () => TouchPosition(index);
                        case "delta":
                            return () => index < Input.touchCount ? Input.GetTouch(index).deltaPosition : Vector2.zero;
                    }
                    return null;
                default:
                    return null;
            }
        }

        private static bool TouchDown(int index)
        {
            if (index >= Input.touchCount)
            {
                return false;
            }
            var phase = Input.GetTouch(index).phase;
            return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
        }

        private static object TouchPosition(int index) => index < Input.touchCount ? Input.GetTouch(index).position : Vector2.zero;

        // Input System key control names -> KeyCode names.
        private static readonly Dictionary<string, string[]> keyNames = new Dictionary<string, string[]>
        {
            ["enter"] = new[] { "Return" }, ["numpadenter"] = new[] { "KeypadEnter" },
            ["ctrl"] = new[] { "LeftControl", "RightControl" }, ["leftctrl"] = new[] { "LeftControl" }, ["rightctrl"] = new[] { "RightControl" },
            ["shift"] = new[] { "LeftShift", "RightShift" }, ["alt"] = new[] { "LeftAlt", "RightAlt" },
            ["leftmeta"] = new[] { "LeftCommand", "LeftWindows" }, ["rightmeta"] = new[] { "RightCommand", "RightWindows" },
            ["leftapple"] = new[] { "LeftCommand" }, ["rightapple"] = new[] { "RightCommand" },
            ["backquote"] = new[] { "BackQuote" }, ["contextmenu"] = new[] { "Menu" }, ["printscreen"] = new[] { "Print" },
            ["numlock"] = new[] { "Numlock" }, ["numpadplus"] = new[] { "KeypadPlus" }, ["numpadminus"] = new[] { "KeypadMinus" },
            ["numpadmultiply"] = new[] { "KeypadMultiply" }, ["numpaddivide"] = new[] { "KeypadDivide" },
            ["numpadperiod"] = new[] { "KeypadPeriod" }, ["numpadequals"] = new[] { "KeypadEquals" },
        };

        private static KeyCode[] KeyCodes(string control)
        {
            string[] names;
            if (!keyNames.TryGetValue(control, out names))
            {
                if (control.Length == 1 && char.IsDigit(control[0]))
                {
                    names = new[] { "Alpha" + control };
                }
                else if (control.StartsWith("numpad") && control.Length == 7 && char.IsDigit(control[6]))
                {
                    names = new[] { "Keypad" + control[6] };
                }
                else
                {
                    names = new[] { control };
                }
            }
            var result = new List<KeyCode>();
            foreach (var name in names)
            {
                if (Enum.TryParse(name, true, out KeyCode code) && !result.Contains(code))
                {
                    result.Add(code);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Unlike Unity, which throws InvalidOperationException when the requested type differs
        /// from the control's value type, a mismatch here is coerced: a float read as Vector2 gives
        /// (f, 0), a Vector2 read as float gives its magnitude, bool compares magnitude with
        /// PressPoint, int truncates magnitude, and any other pairing returns default.
        /// </summary>
        internal static TValue Convert<TValue>(object value, float magnitude) where TValue : struct
        {
            if (value is TValue direct)
            {
                return direct;
            }
            object result = null;
            if (typeof(TValue) == typeof(float))
            {
                result = value is float f ? f : magnitude;
            }
            else if (typeof(TValue) == typeof(bool))
            {
                result = magnitude >= PressPoint;
            }
            else if (typeof(TValue) == typeof(Vector2))
            {
                result = value is float f ? new Vector2(f, 0f) : Vector2.zero;
            }
            else if (typeof(TValue) == typeof(Vector3))
            {
                result = value is Vector2 v ? (Vector3)v : Vector3.zero;
            }
            else if (typeof(TValue) == typeof(int))
            {
                result = (int)magnitude;
            }
            else if (typeof(TValue) == typeof(double))
            {
                result = (double)(value is float f ? f : magnitude);
            }
            return result is TValue t ? t : default;
        }
    }
}
