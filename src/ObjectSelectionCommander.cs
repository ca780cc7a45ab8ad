/*
 * Central selection state for edit mode. It keeps the list of selected equipment roots, turns
 * mouse drags into a screen-space selection box, and routes single and multiple (de)selections
 * either through undoable commands on NewCommandManager or directly. Update tracks the drag start,
 * end and length each frame and hands off to BoxSelection once multiple selection is active and
 * the drag is long enough; on release BoxSelection applies SelectInBox. The commands call back
 * into AddSelectedObject and RemoveDeselectedObject, which map any clicked child to its
 * ParkEquipment ancestor. A start position of Vector2.zero means no drag is in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using LandaDex;

public class ObjectSelectionCommander : SingletonMonoBehaviour<ObjectSelectionCommander>
{
    /// <summary>
    /// Holds ParkEquipment roots, not the clicked children; AddSelectedObject keeps each root in
    /// the list only once.
    /// </summary>
    public List<GameObject> selectedObjects;
    /// <summary>
    /// Created in Start; GetTopAncestorBelowSelectionParent stops climbing at this object, and
    /// deselected objects are moved out from under it.
    /// </summary>
    public GameObject ParentOfSelected;
    public bool isMultipleSelectionActive;
    public List<Outline> outlines;
    public RectTransform boxGraphic;
    private Rect selectionBox;
    /// <summary>
    /// Screen positions of the drag; Vector2.zero stands for no drag started.
    /// </summary>
    public Vector2 startPosition, endPosition;

    /// <summary>
    /// The drag length in pixels must reach wantedDistance before the drag counts as a box
    /// selection.
    /// </summary>
    public float wantedDistance, currentDistance;

    /// <summary>
    /// True only while BoxSelection updates the box during a held button.
    /// </summary>
    public bool isBoxSelecting;
    protected override void Awake()
    {
        base.Awake();
        selectedObjects = new List<GameObject>();
        selectionBox = new Rect();
    }

    void Start()
    {
        ParentOfSelected = new GameObject("ParentOfSelected");
        startPosition = Vector2.zero;
        endPosition = Vector2.zero;
        DrawVisualBox();
    }

    void Update()
    {
        // Drags are tracked only while no gizmo is held, the pointer is off UI, at most one touch
        // is down and edit mode is on; otherwise the else branch clears the drag.
        if (!SingletonMonoBehaviour<ProductGizmoController>.instance.holding && !SingletonMonoBehaviour<NewInputManager>.instance.IsPointerOverUIElement() && Input.touchCount <= 1 && EditModeToggler.Instance.isInEditMode)
        {
            if (Input.GetMouseButtonDown(0))
            {
                startPosition = (Vector2)Input.mousePosition;
                
                Debug.Log(startPosition);

            }
            else if (Input.GetMouseButton(0))
            {

                // A hold that began while tracking was blocked has no start yet, so the first held
                // frame becomes the start.
                if (startPosition == Vector2.zero)
                {
                    startPosition = (Vector2)Input.mousePosition;

                }
                endPosition = (Vector2)Input.mousePosition;

                currentDistance = Vector3.Distance(startPosition, endPosition);

            }

            // Box selection runs only when isMultipleSelectionActive is set and the drag is long
            // enough, e.g. from (100,100) to (124,132) is 40 px, which passes a threshold of 30.
            if (isMultipleSelectionActive && currentDistance >= wantedDistance)
            {
                if(SingletonMonoBehaviour<ProductGizmoController>.instance.holding)
                {
                    return;
                }

                BoxSelection();
            }

        }
        else
        {
            // Both branches reset the drag and redraw the box at zero size; only the case with a
            // start but no end also clears currentDistance.
            if (startPosition == Vector2.zero || (startPosition != Vector2.zero && endPosition != Vector2.zero))
            {
                startPosition = Vector2.zero;
                endPosition = Vector2.zero;
                DrawVisualBox();
            }
            else if (startPosition != Vector2.zero)
            {
                startPosition = Vector2.zero;
                endPosition = Vector2.zero;
                currentDistance = 0f;
                DrawVisualBox();
            }
            
        }
    }

    /// <summary>
    /// Records a SelectObjectCommand and adds the target's equipment root to the list, skipping
    /// targets that are already selected. A PaletteObject instead becomes the prefab
    /// PrefabSpawnCommander will spawn.
    /// </summary>
    public void SelectTargetObject(GameObject target)
    {
        if (target.TryGetComponent<SelectableObject>(out SelectableObject selectableObject) && !selectableObject.isSelected)
        {
            SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new SelectObjectCommand(target));
            Debug.LogWarning("AddCommand work");

            AddSelectedObject(target);

            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

            Debug.LogWarning("AddSelectedOBject work");
        }
        else if (target.TryGetComponent<PaletteObject>(out PaletteObject paletteObject))
        {
            PrefabSpawnCommander.Instance.prefabToSpawn = paletteObject.Targetprefab;
            Debug.Log("Prefab to spawn changed to " + paletteObject.Targetprefab);
        }
    }

    /// <summary>
    /// Records one command for the whole list, even an empty one, which SelectInBox can pass.
    /// </summary>
    public void SelectMultipleTargetObject(List<GameObject> targets)
    {
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new MultipleSelectObjectCommand(targets));

    }

    /// <summary>
    /// Same as SelectTargetObject but selects directly with no history entry;
    /// ReplaceObjectCommand's Undo and Redo use it.
    /// </summary>
    public void SelectTargetObjectWithoutCommand(GameObject target)
    {
        if (target.TryGetComponent<SelectableObject>(out SelectableObject selectableObject) && !selectableObject.isSelected)
        {
            target.GetComponent<SelectableObject>().Select();
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
            AddSelectedObject(target);
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

        }
        else if (target.TryGetComponent<PaletteObject>(out PaletteObject paletteObject))
        {
            PrefabSpawnCommander.Instance.prefabToSpawn = paletteObject.Targetprefab;
        }
    }

    /// <summary>
    /// While the button is held this redraws and recomputes the box; on release it selects what
    /// lies inside. Two or more touches abort the call, leaving isBoxSelecting false.
    /// </summary>
    public void BoxSelection()
    {
        isBoxSelecting = false;
        if (Input.touchCount >= 2)
        {
            return;
        }
        else if (Input.GetMouseButtonDown(0))
        {
            startPosition = (Vector2)Input.mousePosition;
            SingletonMonoBehaviour<ObjectSelectionCommander>.instance.isMultipleSelectionActive = true;

        }
        else if (Input.GetMouseButton(0) && startPosition != Vector2.zero)
        {
            endPosition = (Vector2)Input.mousePosition;
            isBoxSelecting = true;
            DrawVisualBox();
            CalculateMinAndMaxValuesForRect();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (currentDistance >= wantedDistance)
            {
                // After the box is applied, every drag field is cleared and multiple selection is
                // turned off, the same reset DisableSelectionBox performs.
                SelectInBox();
                startPosition = Vector2.zero;
                endPosition = Vector2.zero;
                DrawVisualBox();
                SingletonMonoBehaviour<ObjectSelectionCommander>.instance.isMultipleSelectionActive = false;
                currentDistance = 0f;
                isBoxSelecting = false;
            }
        }
    }

    /// <summary>
    /// Clears the drag, hides the box by drawing it at zero size and turns multiple selection off.
    /// </summary>
    public void DisableSelectionBox()
    {
        startPosition = Vector2.zero;
        endPosition = Vector2.zero;
        DrawVisualBox();
        SingletonMonoBehaviour<ObjectSelectionCommander>.instance.isMultipleSelectionActive = false;
        currentDistance = 0f;
        isBoxSelecting = false;
    }
    /// <summary>
    /// Tests the 'Layer:0' child of each loaded model by projecting its world position through the
    /// main camera and checking the screen point against selectionBox, which uses the same pixel
    /// space as the mouse. Only that single point counts, so a model whose mesh overlaps the box
    /// but whose point lies outside it is not picked. All hits go into one
    /// MultipleSelectObjectCommand; with no hits that command is still recorded and then the
    /// current selection is cleared.
    /// </summary>
    private void SelectInBox()
    {
        int foundSelectedObject = 0;

        if(SingletonMonoBehaviour<ProductManager>.instance.loadedModels.Count > 0)
        {
            List<GameObject> objectsInBox = new List<GameObject>();

            foreach (GameObject gameObject in SingletonMonoBehaviour<ProductManager>.instance.loadedModels)
            {
                GameObject productOfGameObject = SingletonMonoBehaviour<CatalogModelImport>.instance.FindObjectInHierarchy(gameObject.transform, "Layer:0");

                if (selectionBox.Contains(Camera.main.WorldToScreenPoint(productOfGameObject.transform.position)))
                {
                    objectsInBox.Add(productOfGameObject); 
                    foundSelectedObject++;
                }
                else
                {
                    Debug.Log("Not Contain");
                }
            }

            SelectMultipleTargetObject(objectsInBox);

            if (foundSelectedObject <= 0)
            {
                DeselectAllObjects();

                Debug.Log("Deselecting All Objects");
            }
        }

        
    }

    /// <summary>
    /// Orders the corners so that min never exceeds max whichever way the drag goes, e.g. start
    /// (300,200) and pointer (100,250) give x 100 to 300 and y 200 to 250.
    /// </summary>
    private void CalculateMinAndMaxValuesForRect()
    {
        if (Input.mousePosition.x < startPosition.x)
        {
            selectionBox.xMin = Input.mousePosition.x;
            selectionBox.xMax = startPosition.x;
        }
        else
        {
            selectionBox.xMin = startPosition.x;
            selectionBox.xMax = Input.mousePosition.x;
        }

        if (Input.mousePosition.y < startPosition.y)
        {
            selectionBox.yMin = Input.mousePosition.y;
            selectionBox.yMax = startPosition.y;
        }
        else
        {
            selectionBox.yMin = startPosition.y;
            selectionBox.yMax = Input.mousePosition.y;
        }
    }

    /// <summary>
    /// Centres the UI rectangle on the midpoint of the drag and sizes it to the absolute extent,
    /// e.g. start (100,100) and end (300,200) give centre (200,150) and size (200,100); with both
    /// points at zero the box has no size, which is how it is hidden.
    /// </summary>
    void DrawVisualBox()
    {
        Vector2 startPosition = this.startPosition;
        Vector2 endPosition = this.endPosition;

        Vector2 middle = (startPosition + endPosition) / 2f;
        boxGraphic.position = middle;

        Vector2 size = new Vector2(Mathf.Abs(startPosition.x - endPosition.x), Mathf.Abs(startPosition.y - endPosition.y));
        boxGraphic.sizeDelta = size;
    }

    public void DeselectAllObjects()
    {
        if (selectedObjects.Count <= 0)
        {
            return;
        }

        // Passes a copy, so the command keeps the objects selected at this moment even though
        // selectedObjects changes later.
        MultipleDeselectTargetObject(new List<GameObject>(this.selectedObjects));

        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }

    /// <summary>
    /// Records a DeselectObjectCommand only for a selected SelectableObject; a target without the
    /// component logs an error, and an already deselected one only refreshes the buttons and
    /// gizmos.
    /// </summary>
    public void DeselectTargetObject(GameObject target)
    {
        if (target.TryGetComponent<SelectableObject>(out SelectableObject selectableObject) && selectableObject.isSelected)
        {
            SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new DeselectObjectCommand(target));

            RemoveDeselectedObject(target);
        }
        else if (selectableObject == null)
        {
            Debug.LogError("Target object is not deselectable! Ensure target object has SelectableObject component", target);
        }

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }

    public void MultipleDeselectTargetObject(List<GameObject> targets)
    {
        SingletonMonoBehaviour<NewCommandManager>.instance.AddCommand(new MultipleDeselectObjectCommand(targets));

    }

    /// <summary>
    /// Direct variant with no history entry; ReplaceObjectCommand's Undo and Redo use it.
    /// </summary>
    public void DeselectTargetObjectWithoutCommand(GameObject target)
    {
        if (target.TryGetComponent<SelectableObject>(out SelectableObject selectableObject) && selectableObject.isSelected)
        {
            target.GetComponent<SelectableObject>().DeSelect();

            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

            RemoveDeselectedObject(target);
        }
        else if (selectableObject == null)
        {
            Debug.LogError("Target object is not deselectable! Ensure target object has SelectableObject component", target);
        }

        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
    }

    /// <summary>
    /// Stores the target's ParkEquipment ancestor rather than the target itself, adding it only
    /// once, then refreshes the buttons and gizmos.
    /// </summary>
    public void AddSelectedObject(GameObject target)
    {
        GameObject targetObject = GetParentObject(target);

        if (!selectedObjects.Contains(targetObject))
        {
            selectedObjects.Add(targetObject);
        }
        
        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }

    /// <summary>
    /// Walks up from the target, the target itself included, to the first object carrying
    /// ParkEquipment; returns null if the root is reached without finding one.
    /// </summary>
    public GameObject GetParentObject(GameObject target)
    {
        if (target.TryGetComponent<ParkEquipment>(out ParkEquipment parkEquipment))
        {
            return target;
        }
        else if (target.transform.parent != null)
        {
            return GetParentObject(target.transform.parent.gameObject);
        }

        return null;
    }

    /// <summary>
    /// Removes the equipment root from the list and moves its topmost ancestor out from under
    /// ParentOfSelected to the scene root, keeping its world position; a target without a
    /// ParkEquipment ancestor is ignored.
    /// </summary>
    public void RemoveDeselectedObject(GameObject target)
    {
        GameObject targetObject = GetParentObject(target);

        if(targetObject == null)
        {
            return;
        }

        selectedObjects.Remove(targetObject);

        GetTopAncestorBelowSelectionParent(targetObject.transform).SetParent(null, true);


        SingletonMonoBehaviour<ProductGizmoController>.instance.UpdateGizmosPosAndAcitveness();
    }

    /// <summary>
    /// Detaches every selected object's top ancestor first, so none is still under ParentOfSelected
    /// when the list goes to ConfiguratorMath.CenterOf; an empty selection returns Vector3.zero.
    /// </summary>
    public Vector3 GetMiddlePointOfSelected()
    {
        if (selectedObjects.Count <= 0)
        {
            return Vector3.zero;
        }

        foreach (GameObject selectedObject in selectedObjects)
        {
            GetTopAncestorBelowSelectionParent(selectedObject.transform).SetParent(null);
        }

        return ConfiguratorMath.CenterOf(selectedObjects);
    }

    /// <summary>
    /// Climbs until the parent is null or ParentOfSelected and returns that node; a node already at
    /// the scene root returns itself.
    /// </summary>
    public Transform GetTopAncestorBelowSelectionParent(Transform node)
    {
        if (node.parent == null || node.parent == ParentOfSelected.transform)
        {
            return node;
        }

        return GetTopAncestorBelowSelectionParent(node.parent);
    }

    #region Outline_Method
    /// <summary>
    /// Registers an outline only once, so HideOrShowAllOutlines toggles it once.
    /// </summary>
    public void AddOutlineToList(Outline newOutline)
    {
        if (!outlines.Contains(newOutline))
        {
            outlines.Add(newOutline);
        }
    }

    /// <summary>
    /// Outlines are toggled by width, 8 to show and 0 to hide, while the components stay enabled.
    /// </summary>
    public void HideOrShowAllOutlines(bool shouldShow)
    {
        if (outlines.Count > 0)
        {
            foreach (Outline singleOutline in outlines)
            {
                if (shouldShow)
                {
                    singleOutline.OutlineWidth = 8;
                }
                else
                {
                    singleOutline.OutlineWidth = 0;
                }
            }
        }
    }
    #endregion
}
