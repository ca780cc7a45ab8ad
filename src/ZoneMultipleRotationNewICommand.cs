/*
 * Records a gizmo rotation of several zones: each zone's world position and rotation before the drag, in
 * the order of the transforms. The lists are copied, as the gizmo reuses its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneMultipleRotationNewICommand : NewICommand
{
    List<Vector3> initialPositions;
    List<Quaternion> initialRotations;
    List<Transform> zoneTransforms;
    List<Vector3> rotatedPositions = new List<Vector3>();
    List<Quaternion> rotatedRotations = new List<Quaternion>();

    public ZoneMultipleRotationNewICommand(List<Vector3> initialPositions, List<Quaternion> initialRotations, List<Transform> zoneTransforms)
    {
        this.initialPositions = new List<Vector3>(initialPositions);
        this.initialRotations = new List<Quaternion>(initialRotations);
        this.zoneTransforms = new List<Transform>(zoneTransforms);
    }

    public void Execute()
    {
        rotatedPositions.Clear();
        rotatedRotations.Clear();
        foreach (Transform zoneTransform in zoneTransforms)
        {
            rotatedPositions.Add(zoneTransform.position);
            rotatedRotations.Add(zoneTransform.rotation);
        }
    }

    public void Undo()
    {
        for (int i = 0; i < zoneTransforms.Count; i++)
        {
            ZoneRotationNewICommand.Place(zoneTransforms[i], initialPositions[i], initialRotations[i]);
        }
    }

    public void Redo()
    {
        for (int i = 0; i < zoneTransforms.Count; i++)
        {
            ZoneRotationNewICommand.Place(zoneTransforms[i], rotatedPositions[i], rotatedRotations[i]);
        }
    }
}
