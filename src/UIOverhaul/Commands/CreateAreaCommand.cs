/*
 * Builds a ground area on the first Execute and keeps that object, so Undo only deactivates it and
 * a later Execute reactivates the same instance instead of creating a new one.
 */
using System.Collections.Generic;
using UIOverhaul.GroundArea;
using UIOverhaul.Layers;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>Command for creating a new ground area.</summary>
    public class CreateAreaCommand : ICommand
    {
        private readonly GroundAreaManager _manager;
        private readonly List<Vector2> _vertices;
        private readonly GroundMaterialType _material;
        private readonly string _customMaterialId;
        private readonly string _name;
        private readonly bool _isOpen;
        private GroundArea.GroundArea _area;

        public CreateAreaCommand(List<Vector2> vertices, GroundMaterialType material, string name = null, bool isOpenPath = false,
            string customTypeId = null)
        {
            _manager = GroundAreaManager.Instance;
            // The vertex list is copied, so later changes to the caller's list do not alter what
            // gets created.
            _vertices = new List<Vector2>(vertices);
            _material = material;
            _customMaterialId = customTypeId;
            _name = name;
            _isOpen = isOpenPath;
        }

        public GroundArea.GroundArea CreatedArea => _area;

        public void Execute()
        {
            // Only the first run reaches here, while _area is still null; every later Execute is a
            // redo.
            if (_area == null)
                _area = _manager.CreateArea(_vertices, _material, _name, _isOpen, customMaterialId: _customMaterialId);
            else
            {
                _area.gameObject.SetActive(true); // Redo.
                // Undo's OnDisable took the area out of the layer tree; put it back.
                if (LayerManager.Instance.FindAreaNode(_area) == null)
                    LayerManager.Instance.AssignAreaToLayer(_area);
            }
        }

        public void Undo()
        {
            // The GameObject stays alive while inactive, which is what lets redo bring back the
            // same area.
            if (_area != null) _area.gameObject.SetActive(false);
        }
    }
}
