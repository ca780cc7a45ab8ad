/*
 * Forwards a tangent reset to the gizmo controller's selected tangent knot, doing nothing when
 * none is selected.
 */
using UnityEngine;

public class ZoneKnotTangentManager : SingletonMonoBehaviour<ZoneKnotTangentManager>
{
    public ZoneTangentKnot selectedZoneTangentKnot;
    
    public void ResetSelectedTangent()
    {
        if(ZoneKnotTangentGizmoController.instance.selectedZoneTangentKnot != null)
            ZoneKnotTangentGizmoController.instance.selectedZoneTangentKnot.ResetTangents();
    }
}
