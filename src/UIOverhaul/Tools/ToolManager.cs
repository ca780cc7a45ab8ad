/*
 * Singleton that owns one instance of each tool, forwards the per-frame update to the active tool,
 * and performs switches. The Instance getter creates a host object if none exists. Awake destroys
 * duplicates, registers the three tools, and activates initialTool. A switch calls OnExit on the
 * old tool, applies the new tool's cursor, calls OnEnter on it, and then raises OnToolChanged.
 */
using System;
using System.Collections.Generic;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIOverhaul.Tools
{
    public class ToolManager : MonoBehaviour
    {
        static ToolManager _instance;
        public static ToolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("[ToolManager]");
                    _instance = go.AddComponent<ToolManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Tool instances are created once in Awake and reused, so a tool keeps its field values
        /// between activations.
        /// </summary>
        readonly Dictionary<ToolType, ToolState> _tools = new Dictionary<ToolType, ToolState>();

        [Header("Settings")]
        [SerializeField]
        ToolType initialTool;

        [Header("Cursors (Optional)")]
        [Tooltip("Custom cursor textures. Leave null to use the system cursor.")]
        [SerializeField]
        Texture2D cursorDefault;
        [SerializeField]
        Texture2D cursorCrosshair;
        [SerializeField]
        Texture2D cursorMove;
        [SerializeField]
        Texture2D cursorRotate;
        [SerializeField]
        Texture2D cursorHand;

        ToolState _activeTool;
        public ToolState ActiveTool => _activeTool;
        public ToolType ActiveToolType { get; private set; }
        /// <summary>
        /// Reset to false at the start of every Update, so it reports only whether the active tool
        /// handled input this frame.
        /// </summary>
        public bool InputConsumed { get; set; }
        /// <summary>
        /// Read by the keyboard shortcuts, which ignore every key while this is true.
        /// </summary>
        public bool UITextFieldHasFocus { get; set; }

        public event Action<ToolType> OnToolChanged;

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                // A second manager removes its own GameObject, leaving the first as the only
                // instance.
                Destroy(gameObject);
                return;
            }
            _instance = this;

            Register(ToolType.Select, new SelectTool());
            Register(ToolType.CreateShape, new CreateShapeTool());
            Register(ToolType.Measure, new MeasureTool());

            // No tool is active yet at this point, so this switch always passes the same-tool
            // guard.
            SwitchTool(initialTool);
        }

        void Update()
        {
            InputConsumed = false;

            _activeTool?.OnUpdate();
        }

        public void SwitchTool(ToolType type)
        {
            // Choosing the active tool again does nothing: it causes no exit, enter or event.
            if (_activeTool != null && ActiveToolType == type)
            {
                return;
            }

            // An unregistered type logs a warning and leaves the current tool active.
            if (!_tools.TryGetValue(type, out ToolState newTool))
            {
                Debug.LogWarning($"[ToolManager] No tool registered for {type}.");
                return;
            }

            _activeTool?.OnExit();
            _activeTool = newTool;
            ActiveToolType = type;

            ApplyCursor(newTool.Cursor);

            _activeTool.OnEnter();
            OnToolChanged?.Invoke(type);
        }

        /// <summary>
        /// A linear search that returns the first registered tool assignable to T, or null if none
        /// matches.
        /// </summary>
        public T GetTool<T>() where T : ToolState
        {
            foreach (ToolState t in _tools.Values)
            {
                if (t is T typed)
                {
                    return typed;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the tool its back-reference to this manager; registering the same type again
        /// replaces the earlier tool.
        /// </summary>
        void Register(ToolType type, ToolState tool)
        {
            tool.Manager = this;
            _tools[type] = tool;
        }

        /// <summary>
        /// Types without a dedicated texture use cursorDefault. A null texture resets to the system
        /// cursor. The hotspot is the texture's top-left corner.
        /// </summary>
        void ApplyCursor(CursorType type)
        {
            Texture2D tex = type switch
            {
                CursorType.Crosshair => cursorCrosshair,
                CursorType.Move => cursorMove,
                CursorType.Rotate => cursorRotate,
                CursorType.Hand => cursorHand,
                _ => cursorDefault
            };

            if (tex != null)
            {
                Cursor.SetCursor(tex, Vector2.zero, CursorMode.Auto);
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }
    }
}
