// A controller of transform gizmos; GizmoControllerManager hides, scales and snaps all of them.
using UnityEngine;

public interface IGizmoController
{
    Vector3 startPosition { get; set; }
    void OnGizmoPressed();
    void OnGizmoHold();
    void OnGizmoReleased();
    void SetActivenessOfGizmos(bool newValue);
    void ChangeScale(float gizmoScale);
    void ChangeMovementSnap(float snapValue, float rotationSnapValue);
}
