/*
 * Undoable swap of one product for another, in which the new object and its list button are shown
 * and the old pair hidden. Execute only toggles visibility and leaves selection and counts
 * untouched. Undo and Redo also move the selection between the two products' selectables without
 * adding history, and shift one unit of count in ConfiguratorManager from one model to the other.
 */
using UnityEngine;
using LandaDex;

public class ReplaceObjectCommand : NewICommand
{
    GameObject oldObject, newObject;

    ProductListButton oldButton, newButton;

    ParkEquipment oldParkEquipment, newParkEquipment;

    SelectableObject newSelectableObject, oldSelectableObject;
    public ReplaceObjectCommand(GameObject oldObject, GameObject newObject, ProductListButton oldButton, ProductListButton newButton)
    {
        this.oldObject = oldObject;
        this.newObject = newObject;
        this.oldButton = oldButton;
        this.newButton = newButton;

        // ParkEquipment is read from the objects themselves, so both objects must carry it for the
        // count changes in Undo and Redo.
        this.oldParkEquipment = oldObject.GetComponent<ParkEquipment>();
        this.newParkEquipment = newObject.GetComponent<ParkEquipment>();
    }

    public void Execute()
    {
        newObject.SetActive(true);
        newButton.gameObject.SetActive(true);


        oldObject.SetActive(false);
        oldButton.gameObject.SetActive(false);
    }

    public void Undo()
    {
        oldObject.SetActive(true);
        oldButton.gameObject.SetActive(true);

        newObject.SetActive(false);
        newButton.gameObject.SetActive(false);

        // Selects the old product before deselecting the new one, then raises the old model's
        // count and lowers the new model's; a count already at 0 stays at 0.
        ObjectSelectionCommander.instance.SelectTargetObjectWithoutCommand(this.oldButton.productSelectable.gameObject);
        ObjectSelectionCommander.instance.DeselectTargetObjectWithoutCommand(this.newButton.productSelectable.gameObject);

        ConfiguratorManager.instance.IncreaseAmountOfEquipment(this.oldParkEquipment);
        ConfiguratorManager.instance.DecreaseAmountOfEquipment(this.newParkEquipment);

    }

    public void Redo()
    {
        newObject.SetActive(true);
        newButton.gameObject.SetActive(true);


        oldObject.SetActive(false);
        oldButton.gameObject.SetActive(false);

        // Mirror of Undo: the new product is selected and counted up, and the old one is
        // deselected and counted down.
        ObjectSelectionCommander.instance.SelectTargetObjectWithoutCommand(this.newButton.productSelectable.gameObject);
        ObjectSelectionCommander.instance.DeselectTargetObjectWithoutCommand(this.oldButton.productSelectable.gameObject);

        ConfiguratorManager.instance.IncreaseAmountOfEquipment(this.newParkEquipment);
        ConfiguratorManager.instance.DecreaseAmountOfEquipment(this.oldParkEquipment);
    }
}
