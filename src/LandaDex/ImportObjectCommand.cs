/*
 * Shows or hides an imported object and its product list button as an undoable step, keeping the
 * equipment count in ConfiguratorManager in step. The constructor looks up the child named
 * "Layer:0" so Undo can deselect it without recording another command.
 */
using UnityEngine;
namespace LandaDex
{
    public class ImportObjectCommand : NewICommand
    {
        private GameObject loadedObject;
        private ProductListButton loadedObjectButton;
        private GameObject safezone;
        public ImportObjectCommand(GameObject target , ProductListButton listButton)
        {
            loadedObject = target;
            loadedObjectButton = listButton;
            safezone = CatalogModelImport.instance.FindObjectInHierarchy(loadedObject.transform, "Layer:0");
        }
       
        public void Execute()
        {
            loadedObject.SetActive(true);
            loadedObjectButton.gameObject.SetActive(true);
            if (loadedObject.TryGetComponent(out ParkEquipment parkEquipment))
            {
                // When Check returns true, the equipment is first registered with AddNewEquipment;
                // in both branches the count is then raised by one.
                if(ConfiguratorManager.instance.Check(parkEquipment))
                {
                    ConfiguratorManager.instance.AddNewEquipment(parkEquipment);
                    ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
                }
                else
                {
                    ConfiguratorManager.instance.IncreaseAmountOfEquipment(parkEquipment);
                }
               
            }
        }
        public void Undo()
        {
            // Deselection goes through the no-command variant, so undoing does not push a new
            // entry onto the history.
            ObjectSelectionCommander.instance.DeselectTargetObjectWithoutCommand(safezone);
            if(loadedObject.gameObject.TryGetComponent<ParkEquipment>(out ParkEquipment loadedEquipment))
            {
                ConfiguratorManager.instance.DecreaseAmountOfEquipment(loadedEquipment);
            }
            loadedObject.SetActive(false);
            loadedObjectButton.gameObject.SetActive(false);
        }
        public void Redo()
        {
            Execute();
        }

    }
}
