/*
 * Reports whether either Control key is held, on every platform, so it can be paired with another
 * key in shortcut bindings, and gives the matching display label.
 */
using UnityEngine;

namespace UIOverhaul.Utilities
{
    /// <summary>
    /// Keyboard primitives for the UIOverhaul shell.
    ///
    /// IsPrimaryModifierHeld() returns true while either Ctrl key
    /// (LeftControl / RightControl) is held, on every platform.
    /// Combine with S, Z, V etc. as your binding.
    /// </summary>
    public static class InputUtil
    {
        private const KeyCode PrimaryLeft  = KeyCode.LeftControl;
        private const KeyCode PrimaryRight = KeyCode.RightControl;

        /// <summary>Is either Ctrl key currently held?</summary>
        public static bool IsPrimaryModifierHeld()
        {
            // GetKey reads the held state, not the press edge, so this stays true every frame the
            // key is down; pair it with GetKeyDown on the other key to fire once.
            return Input.GetKey(PrimaryLeft) || Input.GetKey(PrimaryRight);
        }

        /// <summary>"Ctrl" — the same label on every platform.</summary>
        public static string PrimaryModifierLabel => "Ctrl";
    }
}
