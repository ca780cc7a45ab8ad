/*
 * Flags an object as rotatable and reports the start and end of rotation. StartRotating and
 * StopRotating set isRotating before invoking their event, so listeners already see the new value.
 * A SelectableObject is required on the same GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
namespace LandaDex
{
    [RequireComponent(typeof(SelectableObject))]
    public class RotatableObject : MonoBehaviour
    {
        [Header("This Script Marks This Object As A Rotatable Object")]
        public bool isRotating;
        [Header("Event that's invoked after the object started rotating in EditMode")]
        public UnityEvent onRotatingStart;
        [Header("Event that's invoked after the object stopped rotating in EditMode")]
        public UnityEvent onRotatingDone;
        public void StartRotating()
        {
            isRotating = true;
            onRotatingStart.Invoke();
        }
        public void StopRotating()
        {
            isRotating = false;
            onRotatingDone.Invoke();
        }

    }

}
