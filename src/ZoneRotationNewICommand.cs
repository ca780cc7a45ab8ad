/*
 * Records a gizmo rotation of one zone: its world rotation and position before the drag (rotating about the
 * gizmo moves it too). The zone is already turned when the command is added.
 */
using UnityEngine;

public class ZoneRotationNewICommand : NewICommand
{
    Quaternion initialRotation;
    Vector3 initialPosition;
    Quaternion rotatedRotation;
    Vector3 rotatedPosition;
    Transform zoneTransform;

    public ZoneRotationNewICommand(Quaternion initialRotation, Vector3 initialPosition, Transform zoneTransform)
    {
        this.initialRotation = initialRotation;
        this.initialPosition = initialPosition;
        this.zoneTransform = zoneTransform;
    }

    public void Execute()
    {
        rotatedRotation = zoneTransform.rotation;
        rotatedPosition = zoneTransform.position;
    }

    public void Undo()
    {
        Place(zoneTransform, initialPosition, initialRotation);
    }

    public void Redo()
    {
        Place(zoneTransform, rotatedPosition, rotatedRotation);
    }

    public static void Place(Transform zoneTransform, Vector3 position, Quaternion rotation)
    {
        zoneTransform.position = position;
        zoneTransform.rotation = rotation;
        Zone zone = zoneTransform.GetComponent<Zone>();
        zone.UpdateCenterPoint();
        if (zone.isSelected)
        {
            SingletonMonoBehaviour<ZoneGizmoController>.instance.UpdateGizmosPosAndAcitveness();
        }
    }
}
