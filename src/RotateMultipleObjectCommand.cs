/*
 * Groups the rotation undo records of several objects, built from parallel lists of objects,
 * earlier rotations, earlier positions and product transforms. Execute turns each index into a
 * RotateSingleObjectCommand without running it, and Undo and Redo forward to those commands in
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using LandaDex;

public class RotateMultipleObjectCommand : NewICommand
{
    List<GameObject> _objectsToRotate;

    List<Quaternion> _preRotations;

    List<Vector3> _prePositions;

    List<Transform> productTransforms;

    List<RotateSingleObjectCommand> _commands = new List<RotateSingleObjectCommand>();
    public RotateMultipleObjectCommand(List<GameObject> target, 
        List<Quaternion> preRotation, 
        List<Vector3> prePosition, 
        List<Transform> productTransform)
    {
        this._objectsToRotate = target;

        this._preRotations = preRotation;

        this._prePositions = prePosition;

        this.productTransforms = productTransform;
    }
    /// <summary>
    /// The four lists are read at the same index, so each must hold at least as many entries as
    /// _objectsToRotate; Undo and Redo do nothing until Execute has run, because _commands starts
    /// empty.
    /// </summary>
    public void Execute()
    {
        int index = 0;

        foreach (GameObject gameObject in this._objectsToRotate)
        {
            RotateSingleObjectCommand command = new RotateSingleObjectCommand(this._objectsToRotate[index], this._preRotations[index], this._prePositions[index], this.productTransforms[index]);

            this._commands.Add(command);

            index++;
        }
    }

    public void Undo()
    {
        foreach (RotateSingleObjectCommand command in this._commands)
        {
            command.Undo();
        }
    }

    public void Redo()
    {
        foreach (RotateSingleObjectCommand command in this._commands)
        {
            command.Redo();
        }
    }


}
