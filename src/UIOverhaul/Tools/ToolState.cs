/*
 * Base class for the tools that ToolManager drives. It provides empty OnEnter, OnExit and OnUpdate
 * hooks, a default cursor, and CanSwitchAway, which the keyboard shortcuts consult before
 * switching. Its static helpers for UI hover and the mouse ray are shared by all subclasses.
 */
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIOverhaul.Tools
{
    public abstract class ToolState
    {
        public ToolManager Manager { get; internal set; }
        public abstract string DisplayName { get; }
        public virtual CursorType Cursor => CursorType.Default;
        public virtual bool CanSwitchAway => true;

        public virtual void OnEnter()
        {
        }
        public virtual void OnExit()
        {
        }
        public virtual void OnUpdate()
        {
        }

        /// <summary>
        /// A value of 0 means not yet looked up. If the layer does not exist, GetMask keeps
        /// returning 0, so the lookup repeats on every access.
        /// </summary>
        static LayerMask _configuratorObjectMask;

        protected static LayerMask ConfiguratorObjectMask
        {
            get
            {
                if (_configuratorObjectMask == 0)
                {
                    _configuratorObjectMask = LayerMask.GetMask("ConfiguratorObject");
                }
                return _configuratorObjectMask;
            }
        }

        /// <summary>
        /// The pointer counts as over UI if the EventSystem, an AppShell panel or the selection
        /// action bar reports it.
        /// </summary>
        protected static bool IsPointerOverUI()
        {
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return true;
            }
            if (AppShell.Instance != null && AppShell.Instance.IsPointerOverPanel)
            {
                return true;
            }
            if (SelectionActionBar.Instance != null && SelectionActionBar.Instance.IsPointerOverBar)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a default ray with zero direction when there is no main camera; callers check
        /// for that direction.
        /// </summary>
        protected static Ray MouseRay()
        {
            Camera cam = Camera.main;
            return cam == null ? default : cam.ScreenPointToRay(Input.mousePosition);
        }
    }
}
