/*
 * Handles left clicks on desktop by casting a ray from the press position and turning the hit into
 * selection changes. The hit point and hit object are kept in public fields that UserInput reads
 * for spawning and selection toggling. A hit on a SelectableObject gets an Outline if it lacks one
 * and is toggled through UserInput. A hit on anything else that is not tagged GizmoTransformer
 * clears the whole selection.
 */
using UnityEngine;

namespace LandaDex
{
    public class MouseRaycast : SingletonMonoBehaviour<MouseRaycast>
    {

        public Camera camera;

        public Vector3 RaycastHit;
        public GameObject TargetObject;

        public UserInput userInput;
        int layerMask;
        public ProductDetailUIController productDetailUIController;

        GameObject safezoneParent;

        void Start()
        {
            // Lets touches produce mouse events, so mouse-button queries also react to touch.
            Input.simulateMouseWithTouches = true;
        }

        void Update()
        {
            if(!PlatformDetector.instance.isCurrentPlatformMobile && Input.GetMouseButtonDown(0) && !NewInputManager.instance.IsPointerOverUIElement())
            {
                Ray ray = camera.ScreenPointToRay(NewInputManager.instance.GetPressPosition());
                if (Physics.Raycast(ray, out RaycastHit raycastHit))
                {
                    
                    RaycastHit = raycastHit.point;
                    // Switching to a different object strips the previous object's outline only
                    // when that outline is still white; selection outlines use another color and
                    // are kept.
                    if(TargetObject != null && TargetObject != raycastHit.transform.gameObject)
                    {
                        RemoveWhiteOutline(TargetObject);     
                    }
                    TargetObject = raycastHit.transform.gameObject;
                    Debug.Log("TargetObject: " + TargetObject.name);
                    if (TargetObject.TryGetComponent<SelectableObject>(out SelectableObject selectableObject) )
                    {
                        AddOutline(selectableObject);
                        userInput.OnSelectOrDeselectObjectPressed();
                    }
                    else if(!NewInputManager.instance.IsPointerOverUIElement() && !TargetObject.transform.CompareTag("GizmoTransformer"))
                    {
                        ObjectSelectionCommander.instance.DeselectAllObjects();
                    }
                    
                }
            }
            
        }
        /// <summary>
        /// Walks parent links recursively until it reaches a transform without a parent, and
        /// returns that transform's GameObject.
        /// </summary>
        public GameObject FindTopParent(Transform child)
        {
            if (child.parent == null)
            {
                return child.gameObject;
            }
            else
            {
                return FindTopParent(child.parent);
            }
        }

        private void AddOutline(SelectableObject target)
        {
            if(!target.TryGetComponent<Outline>(out Outline outline))
            {
                target.gameObject.AddComponent<Outline>();
            }

         
         
        }

        private void RemoveWhiteOutline(GameObject target)
        {
            Outline outline;
            if (!target.TryGetComponent<Outline>(out outline))
                return;
            if(outline.OutlineColor == Color.white)
            {
                Destroy(outline);
            }
        }

    }
}
