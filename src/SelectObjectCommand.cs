/*
 * Undoable selection of one object: Execute highlights its SelectableObject, adds its equipment
 * root to ObjectSelectionCommander's list and refreshes the functional buttons; Undo reverses both
 * steps and Redo repeats Execute.
 */
using UnityEngine;
using LandaDex;

public class SelectObjectCommand : NewICommand
{
    GameObject selectedGameObject;
    public SelectObjectCommand(GameObject target)
    {
        selectedGameObject = target;
    }
    public void Execute()
    {
        // Unlike DeselectObjectCommand, this reads the component from the target itself rather
        // than its children, so the target must carry it.
        selectedGameObject.GetComponent<SelectableObject>().Select();
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.AddSelectedObject(selectedGameObject);

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
    }

    public void Undo()
    {
        selectedGameObject.GetComponent<SelectableObject>().DeSelect();
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.RemoveDeselectedObject(selectedGameObject);

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
    }
    public void Redo()
    {
        Execute();
    }
}
