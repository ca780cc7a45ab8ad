/*
 * Exposes button handlers that forward to the undo stack, prefab spawning, selection toggling, the
 * move tool outline and deletion.
 */
using UnityEngine;

namespace LandaDex
{
    public class UserInput : SingletonMonoBehaviour<UserInput>
    {
        public GameObject Commanders;

        /// <summary>
        /// base.Awake has to stay, since it registers Instance. Commanders then points at the
        /// parent GameObject, which must carry PrefabSpawnCommander for spawning to work.
        /// </summary>
        void Awake()
        {
            base.Awake();
            Commanders = transform.parent.gameObject;
        }

        public void OnUndoPressed()
        {
            NewCommandManager.instance.Undo();
        }

        public void OnSpawnButtonPressed()
        {
            // Spawns at the last point hit by MouseRaycast, which keeps its value until the next
            // click that hits something.
            Commanders.GetComponent<PrefabSpawnCommander>().SpawnAtCommand(MouseRaycast.Instance.RaycastHit);
        }

        public void OnSelectOrDeselectObjectPressed()
        { 
            SelectableObject selectableObject;
            // Selected objects are deselected and other objects are selected, then the functional
            // buttons are refreshed; a target without SelectableObject changes nothing.
            if (MouseRaycast.Instance.TargetObject.TryGetComponent(out selectableObject))
            {
                
                if(selectableObject.isSelected)
                {
                    ObjectSelectionCommander.instance.DeselectTargetObject(selectableObject.gameObject);
                }
                else
                {
                    ObjectSelectionCommander.instance.SelectTargetObject(selectableObject.gameObject);
                }
                NewUIController.instance.SetActivnessOfFunctionalButtons();
            }            
        }

        public void MoveAndRotationObjectPressed()
        {
            OnMoveObjectPressed();
        }
        public void OnMoveObjectPressed()
        {
            Debug.Log("Move object start");
            
                // The move button outline mirrors whether the runtime position handle is active
                // and enabled.
                NewUIController.instance.moveAndRotationbuttonOutline.SetActive
                    (ProductGizmoController.instance.runtimePositionHandle.isActiveAndEnabled);
            Debug.Log("Move object finished");
        }

        

        public void OnDeleteObjectPressed()
        {           
            ObjectDeleteCommander.Instance.InitilizeDeleteCommander();
        }

    }   
}
