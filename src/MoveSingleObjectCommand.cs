/*
 * Undo record for one object's move, holding the position it had before the move; the move itself
 * happens elsewhere, so Execute does nothing.
 */
using UnityEngine;

public class MoveSingleObjectCommand : NewICommand
{
    Vector3 startPosition;
    Vector3 redoPosition;
    GameObject product;
    public MoveSingleObjectCommand(Vector3 startPosition, GameObject product)
    {
        this.product = product;
        this.startPosition = startPosition;
    }
    public void Execute()
    {

    }

    public void Undo()
    {
        // Gizmos are turned off before the object jumps and are repositioned after it.
        SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();

        // The current position is saved as the redo target before the start is restored, so Redo
        // can return to it.
        redoPosition = product.transform.position;
        product.transform.position = startPosition;

        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }

    /// <summary>
    /// Mirror of Undo: the current position becomes the new start, so Undo and Redo keep swapping
    /// the two stored positions.
    /// </summary>
    public void Redo()
    {
        SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();

        startPosition = product.transform.position;
        product.transform.position = redoPosition;

        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }


}
