using System.Collections.Generic;
using UIOverhaul.Selection;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Removal of a set of placed models. Execute/Undo only deactivate the
    /// GameObjects (so Ctrl+Z can bring the models back); objects still
    /// deactivated are destroyed later by <see cref="PurgeDeleted"/>.
    /// </summary>
    public class DeleteModelCommand : ICommand
    {
        private readonly List<GameObject> _models;
        private readonly HashSet<SceneObject> _previousSelection;

        public DeleteModelCommand(IEnumerable<SceneObject> objects)
        {
            _models = new List<GameObject>();
            foreach (var obj in objects)
                if (obj != null) _models.Add(obj.gameObject);

            // Snapshot before deselecting so undo can restore the previous selection.
            _previousSelection = SelectionManager.Instance.GetSelectionSnapshot();
        }

        public void Execute()
        {
            SelectionManager.Instance.SetSelection(new HashSet<SceneObject>());
            foreach (var model in _models)
                if (model != null) model.SetActive(false);
        }

        public void Undo()
        {
            foreach (var model in _models)
                if (model != null) model.SetActive(true);
            SelectionManager.Instance.SetSelection(_previousSelection);
        }

        /// <summary>
        /// Destroys every scene object that is not active in the hierarchy
        /// as of now.
        /// </summary>
        public static void PurgeDeleted()
        {
            var objects = Object.FindObjectsByType<SceneObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var obj in objects)
            {
                if (obj == null || obj.gameObject.activeInHierarchy) continue;
                Object.Destroy(obj.gameObject);
            }
        }
    }
}
