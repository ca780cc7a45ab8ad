/*
 * Appends a new outline point to a zone six units along +Z from its last point, then rebuilds the
 * zone mesh and all edge lengths. Undo deletes that point and refreshes the edges and lengths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AddKnotNewCommand : NewICommand
{
    Zone zone;
    ZoneKnot addedKnot;

    public AddKnotNewCommand(Zone zone)
    {
        this.zone = zone;
    }
    public void Execute()
    {
        List<ZoneKnot> zoneKnots = zone.zoneKnots.Values.ToList();
        // The anchor is the last entry of zoneKnots.Values; for example, a knot at (2, 0, 3) gives
        // a new knot at (2, 0, 9).
        ZoneKnot prevKnot = zoneKnots[zoneKnots.Count - 1];

        SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectAllKnots();
        addedKnot = SingletonMonoBehaviour<ZoneKnotManager>.instance.AddKnotToZoneForPredefinedCreation(
            prevKnot.transform.position + Vector3.forward * 6, zone, true);
        zone.zoneMesh.UpdateMesh();
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.CalculateAllEdgeLengths(SingletonMonoBehaviour<ZoneEdgeManager>.instance.shouldShowLength);
    }

    public void Undo()
    {
        addedKnot.DeleteWithoutCommand();
        zone.UpdateZoneEdges();
        SingletonMonoBehaviour<ZoneEdgeManager>.instance.CalculateAllEdgeLengths(SingletonMonoBehaviour<ZoneEdgeManager>.instance.shouldShowLength);
    }

    public void Redo()
    {
        // Redo creates a fresh knot through the manager instead of reviving the one Undo removed.
        Execute();
    }
}
