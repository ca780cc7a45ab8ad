/*
 * Records a gizmo drag of several zones at once: one previous position per zone, in the same order. The
 * zones are already moved when the command is added.
 */
using UnityEngine;

public class ZoneMultipleMovementNewICommand : NewICommand
{
    Vector3[] previousPositions;
    Vector3[] movedPositions;
    Zone[] zones;

    public ZoneMultipleMovementNewICommand(Vector3[] previousPositions, Zone[] zones)
    {
        this.previousPositions = previousPositions;
        this.zones = zones;
        movedPositions = new Vector3[zones.Length];
    }

    public void Execute()
    {
        for (int i = 0; i < zones.Length; i++)
        {
            movedPositions[i] = zones[i].transform.position;
            zones[i].UpdateCenterPoint();
        }
    }

    public void Undo()
    {
        for (int i = 0; i < zones.Length; i++)
        {
            movedPositions[i] = zones[i].transform.position;
            SingletonMonoBehaviour<ZoneManager>.instance.MoveZone(zones[i].zoneId, previousPositions[i]);
        }
    }

    public void Redo()
    {
        for (int i = 0; i < zones.Length; i++)
        {
            SingletonMonoBehaviour<ZoneManager>.instance.MoveZone(zones[i].zoneId, movedPositions[i]);
        }
    }
}
