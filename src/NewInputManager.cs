/*
 * Turns presses from the generated input actions into selection in the scene. Awake builds the
 * input wrapper, OnEnable then enables it, and Start subscribes to press start and cancel to track
 * whether a press is held and where it began. Each frame, a performed press that is not over UI
 * casts a ray from the pointer into the scene. The ray either toggles the selection of the hit
 * selectable or, when the insert-knot toggle is on, inserts a knot on the hit edge. After that,
 * the angle label for a single selected knot is shown or hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class NewInputManager : SingletonMonoBehaviour<NewInputManager>
{
    #region Variables
    public ZoneCreationInput zoneCreationInput;
    
    public bool isPressing = false;
    public Vector2 pressPos;
    #endregion

    private void Awake()
    {
        // This must run in Awake, because OnEnable, which Unity calls next, enables this object.
        zoneCreationInput = new ZoneCreationInput();
        
        InitializeSingleton();
    }

    private void Update()
    {
        // The UI check stops a click on a panel from also selecting whatever lies behind it.
        if(zoneCreationInput.UserInput.Press.WasPerformedThisFrame() && !IsPointerOverUIElement())
        {
            SelectSelectablesWithRay();
        }
    }
    
    #region Enables and Disables
    private void OnEnable()
    {
        zoneCreationInput.Enable();
    }

    private void OnDisable()
    {
        zoneCreationInput.Disable();
    }
    #endregion

    #region Unity Methods
    
    private void Start()
    {
        // The press position is stored at press start and reset to zero on release; selection
        // reads the live pointer position instead.
        zoneCreationInput.UserInput.Press.started += _ => InputPress();
        zoneCreationInput.UserInput.Press.canceled += _ => InputPressRelease();
    }
    
    #endregion

    #region Input Systems Methods
    
    private void InputPress()
    {
        isPressing = true;
        pressPos = zoneCreationInput.UserInput.Position.ReadValue<Vector2>();
    }
    
    private void InputPressRelease()
    {
        isPressing = false;
        pressPos = Vector2.zero;
    }
    
    public void SelectSelectablesWithRay()
    {
        // Only the first collider hit is considered, and objects without an ISelectable are
        // ignored.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(GetPressPosition()), out var hit))
        {

            if (hit.collider.TryGetComponent<ISelectable>(out var selectable))
            {
                // While the toggle is on, clicking an edge inserts a knot at the hit point on its
                // zone instead of changing the selection.
                if (selectable is ZoneEdge edge && SingletonMonoBehaviour<NewUIController>.instance.insertKnotToggle.isOn)
                {
                    SingletonMonoBehaviour<ZoneKnotManager>.instance.InsertKnotOnGivenZone(hit.point, edge.assignedZone);
                }
                else if (selectable.isSelected)
                {
                    selectable.DeSelect();
                }
                else
                {
                    selectable.Select();
                }

                // This runs after every selectable hit so the angle label follows the knot
                // selection: it is shown only when exactly one knot is selected and angle text is
                // enabled.
                if(SingletonMonoBehaviour<ZoneKnotManager>.instance.selectedKnots.Count == 1 &&
                   SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.showAngleText)
                {
                    SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
                }
                else
                {
                    SingletonMonoBehaviour<ShowDistanceBetweenPoints>.instance.angleAnnotationPrefab.DeactivateTextActiveness();
                }
            }
        }
    }
    
    public Vector2 GetPressPosition()
    {
        return zoneCreationInput.UserInput.Position.ReadValue<Vector2>();
    }
    
    public bool IsPointerOverUIElement()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current)
        {
            position = GetPressPosition()
        };
        List<RaycastResult> results = new List<RaycastResult>();
        // The pointer counts as over UI if the event system's raycasters report any result at that
        // position.
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }
    

    #endregion
}
