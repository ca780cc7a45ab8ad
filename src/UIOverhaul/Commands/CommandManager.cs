/*
 * Keeps two stacks of ICommand objects, one for undo and one for redo, behind a single shared
 * instance that is either placed in the scene or created on first use. Execute runs a command and
 * pushes it; PushWithoutExecute only pushes it; both empty the redo stack. Undo pops, reverts and
 * moves the command to the redo stack, while Redo pops it back and calls Execute again, so each
 * command's Execute must also work as a re-run after its Undo. Every history change refreshes the
 * optional buttons and then raises OnHistoryChanged.
 */
using System.Collections.Generic;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Central host for editor commands, owning the undo/redo stacks.
    /// Every change to the plan should go through <see cref="Execute"/>;
    /// callers that have already performed a change live (e.g. drag
    /// gestures) can register it with <see cref="PushWithoutExecute"/>.
    /// </summary>
    public class CommandManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake for a scene-placed component, or by the Instance getter when none exists
        /// yet.
        /// </summary>
        private static CommandManager _instance;

        public static CommandManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // A component created here has no buttons assigned, so only the keyboard
                    // shortcuts and callers drive it.
                    var go = new GameObject("[CommandManager]");
                    _instance = go.AddComponent<CommandManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The top of the undo stack is the last applied command; the top of the redo stack is the
        /// last undone one.
        /// </summary>
        private readonly Stack<ICommand> _undoStack = new Stack<ICommand>();
        private readonly Stack<ICommand> _redoStack = new Stack<ICommand>();

        /// <summary>Raised whenever the history changes.</summary>
        public event System.Action OnHistoryChanged;

        public int UndoCount => _undoStack.Count;
        public int RedoCount => _redoStack.Count;

        [Header("Optional UI Buttons")]
        [SerializeField] private Button undoButton;
        [SerializeField] private Button redoButton;

        private void Awake()
        {
            // A second manager destroys its whole GameObject, so the first manager's history is
            // the one that survives.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            if (undoButton != null) undoButton.onClick.AddListener(Undo);
            if (redoButton != null) redoButton.onClick.AddListener(Redo);
            // Both stacks start empty, so both buttons begin non-interactable.
            RefreshButtons();
        }

        private void Update()
        {
            // Ctrl/Cmd+Z = undo, Ctrl/Cmd+Y = redo.
            if (!InputUtil.IsPrimaryModifierHeld()) return;

            if (Input.GetKeyDown(KeyCode.Z)) Undo();
            if (Input.GetKeyDown(KeyCode.Y)) Redo();
        }

        /// <summary>Executes the command and records it on the history.</summary>
        public void Execute(ICommand command)
        {
            command.Execute();
            _undoStack.Push(command);
            // A new change drops the redo branch: do A, do B, undo B (redo holds B), then execute
            // C, and B can no longer be redone.
            _redoStack.Clear();
            NotifyChanged();
        }

        /// <summary>Records a command whose change already happened live.</summary>
        public void PushWithoutExecute(ICommand command)
        {
            // The change must already be applied, because nothing runs it here; a later Redo will
            // still call Execute on it.
            _undoStack.Push(command);
            _redoStack.Clear();
            NotifyChanged();
        }

        public void Undo()
        {
            // On an empty stack nothing happens and no notification is raised.
            if (_undoStack.Count == 0) return;
            var command = _undoStack.Pop();
            command.Undo();
            _redoStack.Push(command);
            NotifyChanged();
        }

        public void Redo()
        {
            if (_redoStack.Count == 0) return;
            var command = _redoStack.Pop();
            command.Execute();
            _undoStack.Push(command);
            NotifyChanged();
        }

        public void Clear()
        {
            // Forgets the history without undoing anything, so the scene keeps its current state.
            _undoStack.Clear();
            _redoStack.Clear();
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            RefreshButtons();
            // Buttons are updated before listeners run.
            OnHistoryChanged?.Invoke();
        }

        private void RefreshButtons()
        {
            if (undoButton != null) undoButton.interactable = _undoStack.Count > 0;
            if (redoButton != null) redoButton.interactable = _redoStack.Count > 0;
        }
    }
}
