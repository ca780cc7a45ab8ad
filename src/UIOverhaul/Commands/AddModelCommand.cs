/*
 * Undoable model addition that only toggles the model's active state. The object stays in the
 * scene, so Execute after Undo brings back the same object; a null model makes both calls do
 * nothing.
 */
using UnityEngine;

namespace UIOverhaul.Commands
{
    public class AddModelCommand : ICommand
    {
        private readonly GameObject _model;

        public AddModelCommand(GameObject model)
        {
            _model = model;
        }

        public void Execute()
        {
            if (_model != null)
            {
                _model.SetActive(true);
            }
        }

        public void Undo()
        {
            if (_model != null)
            {
                _model.SetActive(false);
            }
        }
    }
}
