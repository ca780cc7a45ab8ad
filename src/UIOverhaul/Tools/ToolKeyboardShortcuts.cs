/*
 * Polls the keyboard every frame from a persistent object created after the first scene load. It
 * maps single keys to tool switches, the AI render overlay and deletion. No key is handled while a
 * UI text field has focus or the left mouse button is held. Shift+Slash toggles the shortcut
 * overlay; after that check, any held primary modifier, Shift or Alt suppresses the plain keys.
 * While the overlay is open, only Escape is handled.
 */
using UIOverhaul.AIRender;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.Tools
{
    public class ToolKeyboardShortcuts : MonoBehaviour
    {
        static ToolKeyboardShortcuts _instance;

        /// <summary>
        /// Runs after the first scene loads; the _instance check stops a second object from being
        /// created, and DontDestroyOnLoad keeps the object alive across scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AutoCreate()
        {
            if (_instance != null)
            {
                return;
            }
            GameObject go = new GameObject("[ToolKeyboardShortcuts]");
            _instance = go.AddComponent<ToolKeyboardShortcuts>();
            DontDestroyOnLoad(go);
        }

        void Update()
        {
            ToolManager mgr = ToolManager.Instance;
            if (mgr == null)
            {
                return;
            }

            if (mgr.UITextFieldHasFocus)
            {
                return;
            }

            if (Input.GetMouseButton(0))
            {
                return;
            }

            AppShell shell = AppShell.Instance;
            bool shellVisible = shell != null && shell.IsShellVisible;
            bool isShiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // Checked before the modifier guards below, because it needs Shift held.
            if (shellVisible && isShiftHeld && Input.GetKeyDown(KeyCode.Slash))
            {
                if (shell.ShortcutOverlay != null)
                {
                    shell.ShortcutOverlay.Toggle();
                }
                return;
            }

            if (InputUtil.IsPrimaryModifierHeld())
            {
                return;
            }
            if (isShiftHeld)
            {
                return;
            }
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                return;
            }

            // The open overlay takes all remaining keys, so tool keys do nothing until it is
            // closed.
            if (shellVisible && shell.ShortcutOverlay != null && shell.ShortcutOverlay.IsOpen)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    shell.ShortcutOverlay.Toggle();
                }
                return;
            }

            if (TryReadToolKey(out ToolType type))
            {
                ToolState current = mgr.ActiveTool;
                // A tool that reports CanSwitchAway as false blocks keyboard switching.
                if (current != null && !current.CanSwitchAway)
                {
                    return;
                }
                mgr.SwitchTool(type);
                return;
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                AIRenderOverlay.Instance.Show();
                return;
            }

            // Delete and Backspace go through the action bar's delete request, and only when
            // something is selected.
            if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
            {
                if (SelectionManager.Instance.Selected.Count > 0)
                {
                    SelectionActionBar.Instance.RequestDelete();
                }
            }
        }

        /// <summary>
        /// Q, W and E map to Select, Measure and CreateShape, checked in that order, so Q wins if
        /// several are pressed in one frame. On false, type holds Select only because an out value
        /// must be assigned.
        /// </summary>
        static bool TryReadToolKey(out ToolType type)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                type = ToolType.Select;
                return true;
            }
            if (Input.GetKeyDown(KeyCode.W))
            {
                type = ToolType.Measure;
                return true;
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                type = ToolType.CreateShape;
                return true;
            }
            type = ToolType.Select;
            return false;
        }
    }
}
