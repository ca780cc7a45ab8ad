/*
 * Removes a placed object reversibly by deactivating the parent of the given GameObject instead of
 * destroying it, and lowers the equipment count when that parent carries ParkEquipment. With a
 * list button, the object and its button are both hidden in any mode; without one, deletion
 * happens only while edit mode is on. Undo reactivates the same parent, raises the count again and
 * shows the button if one was hidden, and Redo repeats Execute.
 */
using UnityEngine;

namespace LandaDex
{
    public class DeleteObjectCommand : NewICommand
    {
        private GameObject objectToDelete;
        private ProductListButton targetButton;

        //Undo Information//

        private GameObject deletedObject;
        /// <summary>
        /// Set only on the button path of Execute; Undo uses it to pick which branch to reverse, so
        /// a command built without a button falls to the edit-mode check.
        /// </summary>
        private ProductListButton deletedTargetButton;

        public DeleteObjectCommand(GameObject target)
        {
            objectToDelete = target;
        }
        public DeleteObjectCommand(GameObject target, ProductListButton targetButton)
        {
            objectToDelete = target;
            this.targetButton = targetButton;
        }

        public void Execute()
        {          
            if (targetButton != null)
            {
                ObjectSelectionCommander.instance.DeselectTargetObject(objectToDelete);
                // The target must have a parent, since the parent is what carries ParkEquipment
                // and what gets deactivated.
                if(objectToDelete.transform.parent.gameObject.TryGetComponent(out ParkEquipment parkEquipment))
                {
                    ConfiguratorManager.instance.DecreaseAmountOfEquipment(parkEquipment);
                }
                deletedObject = objectToDelete;
                deletedTargetButton = targetButton;
                objectToDelete.transform.parent.gameObject.SetActive(false);
               
                deletedTargetButton.gameObject.SetActive(false);
            }
            else if (EditModeToggler.Instance.isInEditMode)
            {
                if (objectToDelete.transform.parent.gameObject.TryGetComponent(out ParkEquipment parkEquipment))
                {
                    ConfiguratorManager.instance.DecreaseAmountOfEquipment(parkEquipment);
                }
                deletedObject = objectToDelete;
                objectToDelete.transform.parent.gameObject.SetActive(false);
                ObjectSelectionCommander.instance.DeselectTargetObject(objectToDelete);
            }
        }
        public void Undo()
        {
            // Without a button, undo also runs only when edit mode is on at the moment of the
            // call.
            if (deletedTargetButton != null)
            {
                deletedObject.transform.parent.gameObject.SetActive(true);
                if (deletedObject.transform.parent.gameObject.TryGetComponent(out ParkEquipment parkEquipment))
                {
                    ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
                }
                deletedTargetButton.gameObject.SetActive(true);
            }
            else if (EditModeToggler.Instance.isInEditMode)
            {
                deletedObject.transform.parent.gameObject.SetActive(true);
                if (deletedObject.transform.parent.gameObject.TryGetComponent(out ParkEquipment parkEquipment))
                {
                    ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
                }
            }
            
        }
        public void Redo()
        {
            Execute();
        }




    }
}
