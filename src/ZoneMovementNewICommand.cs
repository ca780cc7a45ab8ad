/*
 * Records a gizmo drag of one zone. The zone is already at its new place when the command is added; the
 * first argument is where it was before the drag. Undo keeps the place it leaves (a snap may have moved it
 * after the command was added) so Redo returns there.
 */
using UnityEngine;

public class ZoneMovementNewICommand : NewICommand
{
    Vector3 previousPosition;
    Vector3 movedPosition;
    Zone zone;

    public ZoneMovementNewICommand(Vector3 previousPosition, Zone zone)
    {
        this.previousPosition = previousPosition;
        this.zone = zone;
    }

    public void Execute()
    {
        movedPosition = zone.transform.position;
        zone.UpdateCenterPoint();
    }

    public void Undo()
    {
        movedPosition = zone.transform.position;
        SingletonMonoBehaviour<ZoneManager>.instance.MoveZone(zone.zoneId, previousPosition);
    }

    public void Redo()
    {
        SingletonMonoBehaviour<ZoneManager>.instance.MoveZone(zone.zoneId, movedPosition);
    }
}
