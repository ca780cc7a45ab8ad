/*
 * Undoable deselection of one object: Execute clears its SelectableObject highlight, removes it
 * from ObjectSelectionCommander's list and refreshes the functional buttons and gizmos; Undo
 * re-adds and reselects it, and Redo repeats Execute.
 */
using UnityEngine;
using LandaDex;

public class DeselectObjectCommand : NewICommand
{
    GameObject DeselectedGameObject;
    public DeselectObjectCommand(GameObject target)
    {
        DeselectedGameObject = target;
    }
    public void Execute()
    {
        // The component is searched in children, so the target may be a parent of the selectable
        // part; if none is found only the highlight step is skipped.
        SelectableObject selectableObject = DeselectedGameObject.GetComponentInChildren<SelectableObject>();

        if (selectableObject != null)
        {
            selectableObject.DeSelect();
        }

        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.RemoveDeselectedObject(DeselectedGameObject);

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }
    public void Undo()
    {
        // Reverses Execute: the object goes back into the selection list, then its highlight is
        // restored.
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.AddSelectedObject(DeselectedGameObject);

        SelectableObject selectableObject = DeselectedGameObject.GetComponentInChildren<SelectableObject>();
        if (selectableObject != null)
        {
            selectableObject.Select();
        }

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }
    public void Redo()
    {
        Execute();
    }
}
