/*
 * Tracks the user's selection as a set and a single hovered object, and pushes state changes to
 * each SceneObject. SetSelection diffs the old and new sets so that only objects whose state
 * changes get SetSelected calls. It then copies the new set, so the caller's set can be reused
 * afterwards. GetSelectionSnapshot returns a copy that can later be passed back to SetSelection to
 * restore a selection. Hover changes raise no event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Selection
{
    /// <summary>
    /// Holds the current user selection — a set of <see cref="SceneObject"/>s (not raw GameObjects) —
    /// and the hovered object, and raises an event whenever the selection changes.
    /// </summary>
    public class SelectionManager : MonoBehaviour
    {
        private static SelectionManager _instance;

        private readonly HashSet<SceneObject> _selected = new();
        private SceneObject _hovered;

        /// <summary>
        /// Creates a GameObject with this component on first access. Unlike SettingsOverlay, it is
        /// not marked DontDestroyOnLoad.
        /// </summary>
        public static SelectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SelectionManager]");
                    _instance = go.AddComponent<SelectionManager>();
                }
                return _instance;
            }
        }

        public IReadOnlyCollection<SceneObject> Selected => _selected;
        public int    Count         => _selected.Count;
        public SceneObject HoveredObject => _hovered;

        public event Action OnSelectionChanged;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        // ------------------------------------------------------------------
        // Selection mutation
        // ------------------------------------------------------------------

        public void SetSelection(HashSet<SceneObject> newSelection)
        {
            // Deselect previously selected objects that aren't in the new set.
            foreach (var obj in _selected)
            {
                // This runs before _selected is rebuilt, so it still sees the previous membership.
                if (obj != null && !newSelection.Contains(obj))
                    obj.SetSelected(false);
            }

            // Select newly selected objects that weren't previously selected.
            foreach (var obj in newSelection)
            {
                if (obj != null && !_selected.Contains(obj))
                    obj.SetSelected(true);
            }

            // The set is cleared and refilled rather than replaced, so the collection returned by
            // Selected stays the same object.
            _selected.Clear();
            foreach (var obj in newSelection)
            {
                // Null entries are skipped, so Count reflects only non-null objects.
                if (obj != null) _selected.Add(obj);
            }

            // Raised on every call, even when the selection did not change.
            OnSelectionChanged?.Invoke();
        }

        public void SetHovered(SceneObject obj)
        {
            // Setting the same object again, including null twice, does nothing.
            if (_hovered == obj) return;

            // The old hover is cleared before the new one is set, so at most one object is marked
            // hovered at a time.
            if (_hovered != null) _hovered.SetHovered(false);
            _hovered = obj;
            if (_hovered != null) _hovered.SetHovered(true);
        }

        public bool IsSelected(SceneObject obj) => _selected.Contains(obj);

        // ------------------------------------------------------------------
        // Snapshot for undo/redo
        // ------------------------------------------------------------------

        public HashSet<SceneObject> GetSelectionSnapshot() => new(_selected);
    }
}
