// Stand-in for Unity's legacy UnityEngine.Input (KeyCode, Touch): fed by the input script through Player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        RightApple = 309,
        RightMeta = 309,
        LeftCommand = 310,
        LeftApple = 310,
        LeftMeta = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum TouchType { Direct, Indirect, Stylus }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public partial class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        internal static readonly bool[] s_mouseHeld = new bool[7];
        internal static readonly bool[] s_mouseDown = new bool[7];
        internal static readonly bool[] s_mouseUp = new bool[7];
        internal static Vector3 s_mousePosition;
        internal static Vector2 s_mouseDelta;
        internal static float s_scroll;
        internal static bool s_mouseSet;

        // Until the script moves it, the pointer rests at the centre of the screen.
        public static Vector3 mousePosition => s_mouseSet ? s_mousePosition : new Vector3(Screen.width / 2, Screen.height / 2, 0f);

        public static Vector2 mouseScrollDelta => new Vector2(0f, s_scroll);

        /// <summary>
        /// Fixed at true here; Unity reports whether a mouse is actually detected.
        /// </summary>
        public static bool mousePresent => true;

        /// <summary>
        /// Touch is never reported here: no support, zero touches, an empty array, and GetTouch
        /// throws for every index, unlike Unity on a touch device.
        /// </summary>
        public static bool touchSupported => false;

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool simulateMouseWithTouches { get; set; } = true;

        public static int touchCount => 0;

        public static Touch[] touches => Array.Empty<Touch>();

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        /// <summary>
        /// Always empty here, even when keys are fed; Unity returns the characters typed this
        /// frame.
        /// </summary>
        public static string inputString => "";

        public static bool anyKey => s_held.Count > 0 || Array.IndexOf(s_mouseHeld, true) >= 0;

        public static bool anyKeyDown => s_down.Count > 0 || Array.IndexOf(s_mouseDown, true) >= 0;

        static int MouseIndex(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6 ? key - KeyCode.Mouse0 : -1;

        public static bool GetKey(KeyCode key)
        {
            int m = MouseIndex(key);
            return m >= 0 ? s_mouseHeld[m] : s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int m = MouseIndex(key);
            return m >= 0 ? s_mouseDown[m] : s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int m = MouseIndex(key);
            return m >= 0 ? s_mouseUp[m] : s_up.Contains(key);
        }

        public static bool GetMouseButton(int button) => button >= 0 && button < 7 && s_mouseHeld[button];

        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 7 && s_mouseDown[button];

        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 7 && s_mouseUp[button];

        /// <summary>
        /// Horizontal and Vertical jump straight to -1, 0 or 1 with no smoothing, and an unknown
        /// axis gives 0; Unity eases these axes by their sensitivity and gravity, and throws an
        /// ArgumentException for an axis that is not set up. Mouse X and Y use a fixed 0.1 scale
        /// rather than the configured sensitivity.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    return s_mouseDelta.x * 0.1f;
                case "Mouse Y":
                    return s_mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel":
                    return s_scroll;
                case "Horizontal":
                    return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical":
                    return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// The raw value equals the smoothed one here, as no smoothing is applied.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        static float Axis(KeyCode a, KeyCode b) => s_held.Contains(a) || s_held.Contains(b) ? 1f : 0f;

        // ---- fed by the player ----

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_held.Add(key))
                {
                    s_down.Add(key);
                }
            }
            else if (s_held.Remove(key))
            {
                s_up.Add(key);
            }
        }

        internal static void SetMouseButton(int button, bool down)
        {
            if (s_mouseHeld[button] == down)
            {
                return;
            }
            s_mouseHeld[button] = down;
            (down ? s_mouseDown : s_mouseUp)[button] = true;
        }

        internal static void SetMousePosition(Vector3 p)
        {
            Vector3 old = mousePosition;
            s_mouseSet = true;
            s_mousePosition = p;
            s_mouseDelta += new Vector2(p.x - old.x, p.y - old.y);
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            Array.Clear(s_mouseDown, 0, 7);
            Array.Clear(s_mouseUp, 0, 7);
            s_mouseDelta = Vector2.zero;
            s_scroll = 0f;
        }

        internal static void Reset()
        {
            EndFrame();
            s_held.Clear();
            Array.Clear(s_mouseHeld, 0, 7);
            s_mouseSet = false;
            s_mousePosition = Vector3.zero;
        }
    }
}
