/*
 * Each frame, a left mouse press, or exactly one touch that has just begun and is not over a UI element, is forwarded
 * to the assigned UserInput as a select-or-deselect press.
 */
using UnityEngine;


namespace LandaDex
{
    public class CommandManagerTests : MonoBehaviour
    {
        public UserInput _Input;
        
        public KeyCode SelectKey;
        public KeyCode DeSelectKey;

        private void Update()
        {
         
            // The touch branch asks the EventSystem about that finger's id, so taps on UI controls
            // do not select scene objects.
            if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(UnityEngine.Input.GetTouch(0).fingerId)))
            {
                _Input.OnSelectOrDeselectObjectPressed();

            }
            
        }
    }
}
