/*
 * Moves and rotates selected products with a position handle and a rotation handle, recording each
 * finished drag as an undoable command. A screen press raycasts to remember which handle was hit.
 * Handle events then reach the position or rotation routines only when the event's handle type
 * matches that remembered handle. Position drags shift each selected object by the handle's
 * per-step movement and recentre the handle on the selection. Rotation drags parent the objects
 * under movementParent so they turn with it, then unparent them on release. Positions and
 * rotations captured on press are handed to the command on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using LandaDex;

public class ProductGizmoController : SingletonMonoBehaviour<ProductGizmoController>, IGizmoController
{
    public NewRuntimeHandle.RuntimeTransformHandle runtimePositionHandle;
    public NewRuntimeHandle.RuntimeTransformHandle runtimeRotationHandle;

    public Transform movementParent;

    /// <summary>
    /// Handle position at the previous hold step, reset after each step so only new movement is
    /// applied.
    /// </summary>
    public Vector3 startPosition{ get; set; }
    /// <summary>
    /// Handle position when the current position drag began. The single-object move command is
    /// built from its difference to the handle's current position.
    /// </summary>
    public Vector3 commandStartPosition { get; set; }

    public List<Vector3> initialPositions = new List<Vector3>();
    /// <summary>
    /// Rotation of each selected object at rotation press, in selection order. The multi-object
    /// rotate command receives this list.
    /// </summary>
    public List<Quaternion> initialRotationsForMultipleProducts = new List<Quaternion>();

    /// <summary>
    /// Positions captured at press by either handle, each of which clears the list first; order
    /// matches selectedObjects.
    /// </summary>
    private List<Vector3> initialPositionsForMultipleProducts = new List<Vector3>();

    /// <summary>
    /// Handle hit by the last press raycast, or null when the press missed the handles or was over
    /// UI.
    /// </summary>
    public NewRuntimeHandle.RuntimeTransformHandle selectedHandle;

    /// <summary>
    /// Transforms parented under movementParent for a rotation drag, in selection order.
    /// </summary>
    private List<Transform> selectedProductTransforms = new List<Transform>();

    /// <summary>
    /// First selected object's pose at rotation press. It is used for the single-object rotate
    /// command and for the multi-object angle check.
    /// </summary>
    private Quaternion initialRotationForSingleProduct;
    private Vector3 initialPositionForSingleProduct;

    /// <summary>
    /// True from press to release; while true, new screen presses leave selectedHandle unchanged.
    /// </summary>
    public bool holding = false;

    [Header("Product Snap")]
    private Vector3 snapPosition = Vector3.zero;

    private void Start()
    {
        SubscribeFunctionsToHandleEvents();
    }

    private void Update()
    {
        // Picks the handle under the pointer on each new press; the drag handlers compare event
        // types against this choice.
        if (NewInputManager.instance.zoneCreationInput.UserInput.Press.WasPerformedThisFrame())
        {
            FindSelectedHandleWithRay();
        }
    }

    private void OnDisable()
    {
        UnsubscribeFunctionsFromHandleEvents();
    }

    public void ChangeScale(float gizmoScale)
    {
        runtimePositionHandle.gameObject.transform.localScale = Vector3.one * gizmoScale;
        runtimeRotationHandle.gameObject.transform.localScale = Vector3.one * gizmoScale;
    }

    public void OnGizmoPressed()
    {
    }

    public void OnGizmoReleased()
    {
    }

    public void OnGizmoHold()
    {
    }

    public void OnGizmoPressed(NewRuntimeHandle.RuntimeTransformHandle currentHandle)
    {
        holding = true;

        // The remembered handle's type and the firing handle's type must both match, so events
        // from the other handle are ignored. This reads selectedHandle.type, so a handle must have
        // been picked by the press raycast.
        if (selectedHandle.type == NewRuntimeHandle.HandleType.POSITION && currentHandle.type == selectedHandle.type)
        {
            OnPositionHandlePressed();
        }
        
        else if (selectedHandle.type == NewRuntimeHandle.HandleType.ROTATION && currentHandle.type == selectedHandle.type)
        {
            OnRotationHandlePressed();
        }
    }

    public void OnGizmoReleased(NewRuntimeHandle.RuntimeTransformHandle currentHandle)
    {
        if (selectedHandle.type == NewRuntimeHandle.HandleType.POSITION && currentHandle.type == selectedHandle.type)
        {
            OnPositionHandleReleased();
        }

        else if (selectedHandle.type == NewRuntimeHandle.HandleType.ROTATION && currentHandle.type == selectedHandle.type)
        {
            OnRotationHandleReleased();
        }
        // Cleared after the release work, so screen presses can pick a handle again.
        holding = false;
    }

    public void OnGizmoHold(NewRuntimeHandle.RuntimeTransformHandle currentHandle)
    {
        if (selectedHandle.type == NewRuntimeHandle.HandleType.POSITION && currentHandle.type == selectedHandle.type)
        {
            OnPositionHandleHold();
        }

        else if (selectedHandle.type == NewRuntimeHandle.HandleType.ROTATION && currentHandle.type == selectedHandle.type)
        {
            OnRotationHandleHold();
        }
        
    }

    public void SetActivenessOfGizmos(bool newValue)
    {
        runtimePositionHandle.gameObject.SetActive(newValue);
        runtimeRotationHandle.gameObject.SetActive(newValue);
    }

    /// <summary>
    /// Hides both handles when nothing is selected; otherwise shows them and moves movementParent
    /// to the selection's middle point.
    /// </summary>
    public void UpdateGizmosPosAndAcitveness()
    {
        if (ObjectSelectionCommander.instance.selectedObjects.Count <= 0)
        {
            SetActivenessOfGizmos(false);
            return;
        }

        SetActivenessOfGizmos(true);
        movementParent.position = ObjectSelectionCommander.instance.GetMiddlePointOfSelected();
    }

    private void FindSelectedHandleWithRay()
    {
        // Both handles are shown and hidden together, so an inactive position handle means there
        // is nothing to pick.
        if (!runtimePositionHandle.gameObject.activeSelf)
        {
            return;
        }

        // A press during a drag keeps the current handle.
        if (holding)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(NewInputManager.instance.GetPressPosition());

        if (Physics.Raycast(ray, out RaycastHit raycast))
        {
            // Any collider under a RuntimeTransformHandle counts, so hitting a handle's child part
            // picks the whole handle. A press over UI picks nothing.
            if (raycast.collider.GetComponentInParent<NewRuntimeHandle.RuntimeTransformHandle>())
            {
                if (!NewInputManager.instance.IsPointerOverUIElement())
                {
                    selectedHandle = raycast.collider.GetComponentInParent<NewRuntimeHandle.RuntimeTransformHandle>();
                    return;
                }

            
            }

            
        }
        // Reached on a miss, a non-handle hit or a press over UI, and clears the choice.
        selectedHandle=null;
    }

    private void OnRotationHandlePressed()
    {
        initialRotationForSingleProduct = ObjectSelectionCommander.instance.selectedObjects[0].transform.rotation;
        initialPositionForSingleProduct = ObjectSelectionCommander.instance.selectedObjects[0].transform.position;

        initialRotationsForMultipleProducts.Clear();
        initialPositionsForMultipleProducts.Clear();
        selectedProductTransforms.Clear();

        foreach (GameObject product in ObjectSelectionCommander.instance.selectedObjects)
        {
            initialRotationsForMultipleProducts.Add(product.transform.rotation);
            initialPositionsForMultipleProducts.Add(product.transform.position);
            selectedProductTransforms.Add(product.transform);

            // Parenting makes the products rotate and orbit with movementParent. SetParent without
            // a second argument keeps each world pose.
            product.transform.SetParent(movementParent);
        }
    }

    private void OnRotationHandleHold()
    {

    }

    private void OnRotationHandleReleased()
    {
        GameObject[] selectedProducts = ObjectSelectionCommander.instance.selectedObjects.ToArray();

        if (selectedProducts == null)
        {
            return;
        }

        if (selectedProducts.Length == 0)
        {
            return;
        }


        // Angle in degrees between the first object's rotation at press and now; only the
        // multi-object branch checks it.
        float angleDiffFromStart = Quaternion.Angle(initialRotationForSingleProduct, ObjectSelectionCommander.instance.selectedObjects[0].transform.rotation);

        // A single object always gets a command, even without turning. Several objects need the
        // first one turned by more than 0.1 degrees.
        if (selectedProducts.Length == 1)
        {
            GameObject singleSelectedProduct = ObjectSelectionCommander.instance.selectedObjects[0];
            RotateSingleObjectCommand rotateCommand = new RotateSingleObjectCommand(singleSelectedProduct, initialRotationForSingleProduct, initialPositionForSingleProduct, singleSelectedProduct.transform);

            NewCommandManager.instance.AddCommand(rotateCommand);
        }

        else if (selectedProducts.Length > 1)
        {
            if (angleDiffFromStart > 0.1f)
            {
                RotateMultipleObjectCommand rotateCommand = new RotateMultipleObjectCommand(selectedProducts.ToList(), initialRotationsForMultipleProducts, initialPositionsForMultipleProducts, selectedProductTransforms);

                NewCommandManager.instance.AddCommand(rotateCommand);

                Debug.Log("Initial Rot: " + initialRotationsForMultipleProducts[0].ToString());
            }
        }

        // Objects return to the scene root and keep their world pose.
        foreach (var product in selectedProducts)
        {
            product.transform.SetParent(null);
        }
    }

    private void AddMovementCommandForSingleProduct()
    {
        GameObject singleSelectedProduct = ObjectSelectionCommander.instance.selectedObjects[0];

        // Handle at press minus handle now; adding it to the object's current position gives its
        // position at press. E.g. object at (4,0,2) and handle moved from (0,0,0) to (3,0,1):
        // difference (-3,0,-1), so the command gets (1,0,1).
        Vector3 commandDifference = commandStartPosition - movementParent.position;

        Vector3 productPosition = singleSelectedProduct.transform.position;

        MoveSingleObjectCommand moveCommand = new MoveSingleObjectCommand(productPosition + commandDifference, singleSelectedProduct);

        NewCommandManager.instance.AddCommand(moveCommand);

        // Both are reset so a later release measures from here.
        startPosition = movementParent.position;
        commandStartPosition = movementParent.position;
    }

    private void OnPositionHandlePressed()
    {
        startPosition = movementParent.position;
        commandStartPosition = movementParent.position;

        initialPositionsForMultipleProducts.Clear();

        foreach (GameObject product in ObjectSelectionCommander.instance.selectedObjects)
        {
            initialPositionsForMultipleProducts.Add(product.transform.position);
        }
    }

    private void OnPositionHandleHold()
    {
        foreach (GameObject tempProduct in ObjectSelectionCommander.instance.selectedObjects)
        {
            // Per-step delta: the handle's change since the last step is subtracted from each
            // object so it follows the handle.
            Vector3 move = startPosition - movementParent.position;

            tempProduct.transform.position = tempProduct.transform.position - move;
        }
        startPosition = movementParent.position;
        // Recentres the handle on the moved selection after each step.
        UpdateGizmosPosAndAcitveness();
    }

    private void OnPositionHandleReleased()
    {

        if (ObjectSelectionCommander.instance.selectedObjects.Count == 1)
        {
            AddMovementCommandForSingleProduct();
        }

        else if (ObjectSelectionCommander.instance.selectedObjects.Count > 1)
        {
            List<GameObject> selecteds = ObjectSelectionCommander.instance.selectedObjects;

            // A new list is passed, so later changes to the selection list do not alter the one
            // the command holds.
            List<GameObject> listCopy = new List<GameObject>();

            foreach (var item in selecteds)
            {
                listCopy.Add(item);
            }

            MoveMultipleObjectCommand moveCommand = new MoveMultipleObjectCommand(listCopy, initialPositionsForMultipleProducts);

            NewCommandManager.instance.AddCommand(moveCommand);
        }

        //we take the selected products and create the command for them, give the command manager to create for only one command
    }

    private void SubscribeFunctionsToHandleEvents()
    {
        // Each lambda passes its own handle, so the shared handlers can tell position events from
        // rotation events.
        runtimePositionHandle.startedDraggingHandle.AddListener(() => { OnGizmoPressed(runtimePositionHandle); });
        runtimePositionHandle.isDraggingHandle.AddListener(() => { OnGizmoHold(runtimePositionHandle); });
        runtimePositionHandle.endedDraggingHandle.AddListener(() => { OnGizmoReleased(runtimePositionHandle); });

        runtimeRotationHandle.startedDraggingHandle.AddListener(() => { OnGizmoPressed(runtimeRotationHandle); });
        runtimeRotationHandle.isDraggingHandle.AddListener(() => { OnGizmoHold(runtimeRotationHandle); });
        runtimeRotationHandle.endedDraggingHandle.AddListener(() => { OnGizmoReleased(runtimeRotationHandle); });
    }

    private void UnsubscribeFunctionsFromHandleEvents()
    {
        runtimePositionHandle.startedDraggingHandle.RemoveListener(() => { OnGizmoPressed(runtimePositionHandle); });
        runtimePositionHandle.isDraggingHandle.RemoveListener(() => { OnGizmoHold(runtimePositionHandle); });
        runtimePositionHandle.endedDraggingHandle.RemoveListener(() => { OnGizmoReleased(runtimePositionHandle); });

        runtimeRotationHandle.startedDraggingHandle.RemoveListener(() => { OnGizmoPressed(runtimeRotationHandle); });
        runtimeRotationHandle.isDraggingHandle.RemoveListener(() => { OnGizmoHold(runtimeRotationHandle); });
        runtimeRotationHandle.endedDraggingHandle.RemoveListener(() => { OnGizmoReleased(runtimeRotationHandle); });
    }

    public void ChangeMovementSnap(float snapValue, float rotationSnapValue)
    {
        runtimePositionHandle.positionSnap = new Vector3(snapValue, 0, snapValue);
        runtimeRotationHandle.rotationSnap = rotationSnapValue;
    }
}
