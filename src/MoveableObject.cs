/*
 * Marker component for objects that can be moved in edit mode: it keeps an isMoving flag and fires
 * inspector-set events when movement starts and stops, and it requires a SelectableObject on the
 * same object.
 */
using UnityEngine;

/// <summary>
/// This script makes object eligible as a movable object
/// </summary>
[RequireComponent(typeof(LandaDex.SelectableObject))]
public class MoveableObject : MonoBehaviour
{
    [Header("This Script Marks This Object As A Moveable Object")]
    public bool isMoving;

    [Header("Event that's invoked after the object started moving in EditMode")]
    public UnityEngine.Events.UnityEvent onMovementStart;

    [Header("Event that's invoked after the object stopped moving in EditMode")]
    public UnityEngine.Events.UnityEvent onMovementDone;

    /// <summary>
    /// The flag is set before the listeners run, so they already see the new state.
    /// </summary>
    public void StartMovement()
    {
        isMoving = true;
        onMovementStart.Invoke();
    }

    public void StopMovement()
    {
        isMoving = false;
        onMovementDone.Invoke();
    }
}
