/*
 * Turns touch input into two behaviours: pinch zoom for the orthographic or 3D camera, and
 * press-and-hold selection of scene objects in orthographic view.
 * ActivateOrDeactivatePinchDetection wires the touch actions to handlers and caches cameras from
 * CameraViewController. A hold start raycasts the touch, tints and starts a progress slider, and
 * sets holdStart. A performed hold then runs HoldDetection, which waits for that slider before
 * selecting, deselecting or clearing the selection. Releasing the hold stops both coroutines, so
 * no selection change happens if the finger lifts before the slider finishes. A second finger
 * contact starts ZoomDetection, which runs every frame until that contact is cancelled.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using LandaDex;

public class MobileControls : SingletonMonoBehaviour<MobileControls>
{
    #region CALCULATION_ZOOM
        /// <summary>
        /// Set each frame by ZoomDetection; true only while the finger spread changes by more than
        /// 20 pixels in one frame.
        /// </summary>
        public bool isZooming;
        private TouchControls controls;
        public InputActionReference holdAction;
        /// <summary>
        /// Handle of the running ZoomDetection loop, kept so ZoomEnd can stop it when the second
        /// finger lifts.
        /// </summary>
        private Coroutine zoomCoroutine;
        private Coroutine holdCoroutine;
        /// <summary>
        /// Handle of the slider progress coroutine. HoldDetection exits if it is null and otherwise
        /// waits on it before changing the selection.
        /// </summary>
        private Coroutine mobileHoldingSelectCoroutine;
        
        private CinemachineVirtualCamera orthographicCamera;
        private CinemachineVirtualCamera threeDCamera;
        private CinemachineVirtualCamera threedPanCamera;

        private Transform centerOfTheScene;
        /// <summary>
        /// Distance from the 3D camera to the scene center, measured once at registration and then
        /// updated by ZoomThreeD to the clamped value.
        /// </summary>
        private float distanceToCenterOfTheScene;

        public float pinchSpeed = 5f;
        public float sensitivity = 0.01f;

        /// <summary>
        /// SmoothDamp velocity carried between ZoomOrthographic calls so the easing continues
        /// across frames.
        /// </summary>
        private float zoomVelocity;
        private float targetZoom;

        public Slider mobileHoldingSlider;
        public Image MobileHoldingSliderImage;
        public Color MobileHoldingSliderSelectColor;
        public Color MobileHoldingSliderDeselectColor;
        public bool holdStart;
        public UserInput userInput;
        /// <summary>
        /// Seconds the finger must stay down for the hold slider to fill from 0 to 1.
        /// </summary>
        public float duration;
        #endregion

    /// <summary>
    /// Guards ActivateOrDeactivatePinchDetection so handlers are never added twice.
    /// </summary>
    public bool isEventsRegistered;

    private void Awake()
    {
        // The action asset must exist before OnEnable enables it, so it is built here and not in
        // Start.
        controls =new TouchControls();
    }

    private void OnEnable()
    {
        controls.Enable();
    }

    private void OnDisable()
    {
        controls.Disable();
    }

    private void Start()
    {
        ActivateOrDeactivatePinchDetection();
    }
    public void ActivateOrDeactivatePinchDetection()
    {
        // Acts as a toggle. On mobile with nothing registered it subscribes. In every other case
        // where handlers are registered, including a second call on mobile, it unsubscribes.
        if(PlatformDetector.instance.isCurrentPlatformMobile && !isEventsRegistered)
        {
            controls.Touch.SecondaryTouchContact.started += OnZoomStartAction;
            controls.Touch.SecondaryTouchContact.canceled += OnZoomEndAction;
            controls.Touch.Hold.performed += OnHoldPerformedAction;
            controls.Touch.Hold.started += OnHoldStartedAction;
            controls.Touch.Hold.canceled += OnHoldEndAction;
            isEventsRegistered = true;
            
            threeDCamera = Singleton<CameraViewController>.instance.threeDCam;
            orthographicCamera = Singleton<CameraViewController>.instance.orthographicCam;
            centerOfTheScene = Singleton<CameraViewController>.instance.centerOfTheScene;
            // Depends on CameraViewController already holding its cameras and scene center when
            // this runs.
            distanceToCenterOfTheScene = Vector3.Distance(threeDCamera.transform.position,centerOfTheScene.position);
            
            UserProfileUIManager.instance.AssignSettingsSliders();
        }
        else if(isEventsRegistered)
        {
            controls.Touch.SecondaryTouchContact.started -= OnZoomStartAction;
            controls.Touch.SecondaryTouchContact.canceled -= OnZoomEndAction;
            controls.Touch.Hold.performed -= OnHoldPerformedAction;
            controls.Touch.Hold.started -= OnHoldStartedAction;
            controls.Touch.Hold.canceled -= OnHoldEndAction;
            isEventsRegistered = false;
        }
    }

    private void OnZoomStartAction(InputAction.CallbackContext _) => ZoomStart();
    private void OnZoomEndAction(InputAction.CallbackContext _) => ZoomEnd();
    private void OnHoldPerformedAction(InputAction.CallbackContext _) => HoldPerformed();
    private void OnHoldStartedAction(InputAction.CallbackContext _) => HoldStarted();
    private void OnHoldEndAction(InputAction.CallbackContext _) => HoldEnd();

    /// <summary>
    /// This method is triggered when user press hold button
    /// </summary>
    private void HoldStarted()
    {
        
        // This method raycast the screen position to register the position on 3d space
        if (Singleton<CameraViewController>.instance.currentType != CameraMovementType.Orthographic) return;
        Debug.Log("Hold Start"); 
        Vector2 screenPosition = Vector2.zero; 
        // Reads the first touch through the legacy Input API, so it needs at least one active
        // touch when the hold starts.
        screenPosition = Input.GetTouch(0).position; 
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        
        // Touches over UI exit here, before holdStart is touched, so a hold on a panel never
        // starts selection.
        if (NewInputManager.instance.IsPointerOverUIElement()) return;
        
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            if (!hit.collider.CompareTag("GizmoTransformer"))
            {
                // GetObjectParentIfHas looks one level up, so a collider on a child of the
                // selectable object still resolves to it.
                if (GetObjectParentIfHas(hit.collider.gameObject).TryGetComponent(out SelectableObject selectable))
                {
                    MobileHoldingSliderImage.color = MobileHoldingSliderSelectColor;

                    // The colour tells the user what finishing the hold will do. It shows the
                    // select colour for an unselected object and the deselect colour for one
                    // already selected.
                    if (selectable.isSelected) MobileHoldingSliderImage.color = MobileHoldingSliderDeselectColor;

                    mobileHoldingSelectCoroutine = StartCoroutine(MobileSelectingCoroutine(duration, screenPosition));
                    Debug.Log("If");

                    holdStart = true;
                }
                else if ( ObjectSelectionCommander.instance.selectedObjects.Count > 0 && EditModeToggler.Instance.isInEditMode)
                {
                    MobileHoldingSliderImage.color = MobileHoldingSliderDeselectColor;
                    mobileHoldingSelectCoroutine = StartCoroutine(MobileSelectingCoroutine(duration, screenPosition));

                    Debug.Log("Else if");

                            holdStart = true;
                }
            }
            else
            {
                holdStart = false;
            } 
        }
        else
        {
                holdStart = false; 
        }

        // When the raycast misses, hit is left at its default and collider is null, so this check
        // prevents a null access.
        if (hit.collider != null)
            Debug.Log($"HitInfo: {hit.collider.name}");
    }

    /// <summary>
    /// This method is triggered when user perform hold button
    /// </summary>
    private void HoldPerformed()
    {
        // HoldDetection runs only if HoldStarted accepted the touch. Gizmo hits, misses and UI
        // touches leave holdStart false.
        if(holdStart)
            holdCoroutine = StartCoroutine(HoldDetection());
    }

    /// <summary>
    /// This method is triggered wehn user release hold button
    /// </summary>
    private void HoldEnd()
    {
        // Hides the slider first so a hold released mid-fill leaves nothing visible. Stopping
        // holdCoroutine also cancels any selection change still waiting on the slider.
        mobileHoldingSlider.gameObject.SetActive(false);
        if(mobileHoldingSelectCoroutine != null)
            StopCoroutine(mobileHoldingSelectCoroutine);

        if(holdCoroutine != null)
            StopCoroutine(holdCoroutine);
        
        holdStart = false;
        Debug.Log("Hold end! ");
    }

    /// <summary>
    /// This method responsible for selecting or re-selecting current pointer object on screen
    /// </summary>
    /// <returns>This returns IEnumerator for coroutines</returns>
    IEnumerator HoldDetection()
    { 
        // Gizmo drags, the open user panel and box selection all block hold selection. So does a
        // missing slider coroutine, which happens when HoldStarted did not start one.
        if (ProductGizmoController.instance.holding ||UserProfileUIManager.instance.userPanel.activeInHierarchy || mobileHoldingSelectCoroutine == null|| ObjectSelectionCommander.instance.isBoxSelecting)yield break;


        Vector2 screenPosition = Vector2.zero;

                // Samples the touch again at performed time, so the target is wherever the finger
                // is now, not where the hold began.
                screenPosition = Input.GetTouch(0).position;

        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
      
        if (Physics.Raycast(ray, out RaycastHit hit) && GetObjectParentIfHas(hit.collider.gameObject).TryGetComponent(out SelectableObject selectable)&& !hit.collider.CompareTag("GizmoTransformer"))
        {
            if (ObjectSelectionCommander.instance.selectedObjects.Contains(selectable.gameObject))
            {
                // Yielding a Coroutine waits for it to finish, so deselection happens only once
                // the slider has filled or broken out.
                yield return mobileHoldingSelectCoroutine;
                ObjectSelectionCommander.instance.DeselectTargetObject(selectable.gameObject);
            }
            else
            {
                yield return mobileHoldingSelectCoroutine;
                
                // Resets the box-selection end point before selecting, so a single tap-and-hold
                // does not carry a stale drag position into SelectTargetObject.
                ObjectSelectionCommander.instance.endPosition= Vector2.zero;
                ObjectSelectionCommander.instance.SelectTargetObject(selectable.gameObject);
            
            if (ObjectSelectionCommander.instance.selectedObjects.Count >= 0 && !EditModeToggler.Instance.isInEditMode)
                EditModeToggler.Instance.ToggleEditMode();
            }
            
            NewUIController.instance.SetActivnessOfFunctionalButtons();
            
            // In edit mode without a visible position handle, this hands the new selection to
            // UserInput for moving and rotating.
            if (!ProductGizmoController.instance.runtimePositionHandle.isActiveAndEnabled && EditModeToggler.Instance.isInEditMode)
            {
                userInput.MoveAndRotationObjectPressed();
            }
        }
        else
        {
            // Touching empty space or a non-selectable object clears the selection after the
            // slider completes. Gizmo hits are excluded so dragging a gizmo keeps the selection.
            if (hit.collider == null || !hit.collider.CompareTag("GizmoTransformer"))
            {
                yield return mobileHoldingSelectCoroutine;
                ObjectSelectionCommander.instance.DeselectAllObjects();
                
                mobileHoldingSlider.value = 0f;
                mobileHoldingSlider.gameObject.SetActive(false);
            }
        }

        yield return null;
    }

    /// <summary>
    /// This method a  slider on the given position. Slider behaviour act as a progressbar for holding duration of the user
    /// </summary>
    /// <param name="duration">Float Type: Holding holding duration</param>
    /// <param name="holdingPosition">Vector2 param to set position</param>
    /// <returns>This returns IEnumerator for coroutines</returns>
    IEnumerator MobileSelectingCoroutine(float duration, Vector2 holdingPosition)
        {if (ProductGizmoController.instance.holding ||UserProfileUIManager.instance.userPanel.activeInHierarchy)yield break;
            
            //Show the slider
                mobileHoldingSlider.transform.position = holdingPosition;
                // The slider is placed at the raw touch position in screen pixels and reset to
                // empty before filling starts.
                mobileHoldingSlider.gameObject.SetActive(true);
                mobileHoldingSlider.value = 0f;

                float elapsed = 0f;

                while (elapsed < duration)
                {
                    // A second finger (the pinch gesture) or box selection ends the fill early.
                    // The code after the loop still runs, so waiters like HoldDetection resume at
                    // that point.
                    if (Input.touches.Length >= 2|| ObjectSelectionCommander.instance.isBoxSelecting)break;

                    // Example: with duration 1 at 60 fps each frame adds about 0.0167, so the
                    // value reaches 0.5 after about 30 frames.
                    elapsed += Time.deltaTime;

                    // Update the slider's value based on the elapsed time
                    mobileHoldingSlider.value = Mathf.Clamp01(elapsed / duration);

                    // Wait for the next frame
                    yield return null;
                }
                
                
                // Forces a full bar whether the loop finished or broke, then hides it. Completing
                // here is what releases HoldDetection's wait.
                mobileHoldingSlider.value = 1f; 

                mobileHoldingSlider.gameObject.SetActive(false);

                }

        #region CALCULATE_PINCH
        /// <summary>
        /// This method is triggered when user wants to zoom
        /// </summary>
        private void ZoomStart()
        {
            // Each new second-finger contact starts a separate loop and overwrites the handle, and
            // ZoomEnd stops only the latest one.
            zoomCoroutine = StartCoroutine(ZoomDetection());
        }
        
        /// <summary>
        /// This method is triggered when user stops zooming
        /// </summary>
        private void ZoomEnd()
        {
            // Assumes ZoomStart ran first. Cancellation of the secondary contact always follows
            // its start.
            StopCoroutine(zoomCoroutine);
        }

        /// <summary>
        /// Main method responsible to calculate zoom detection for mobile pinch interactions
        /// </summary>
        /// <returns>This returns IEnumerator for coroutines</returns>
        private IEnumerator ZoomDetection()
        {
            // The baseline spread is taken at the first frame, so the first comparison measures
            // movement since the second finger landed.
            float previousDistance = Vector2.Distance(
            controls.Touch.PrimaryFinderPosition.ReadValue<Vector2>(),
                controls.Touch.SecondaryFinderPosition.ReadValue<Vector2>());
            
            while (true)
            {
                // While CameraViewController reports the camera as moving, the baseline is frozen
                // and no zoom is applied.
                if (!Singleton<CameraViewController>.instance.isMoving)
                {
                    float currentDistance = Vector2.Distance(
                        controls.Touch.PrimaryFinderPosition.ReadValue<Vector2>(),
                        controls.Touch.SecondaryFinderPosition.ReadValue<Vector2>());
                    
                    float deltaDistance = currentDistance - previousDistance;
               
                    // Threshold is per frame, not cumulative. A slow pinch moving 10 pixels a
                    // frame never zooms because the baseline is replaced below on every frame.
                    isZooming = Mathf.Abs(deltaDistance) > 20f;
                    
                    if(isZooming)
                    { 
                        // Camera types other than these two get no zoom from pinching.
                        switch (Singleton<CameraViewController>.instance.currentType)
                        {
                            case CameraMovementType.Orthographic:
                                ZoomOrthographic(deltaDistance);
                                break;
                            case CameraMovementType.ThreeD:
                                ZoomThreeD(deltaDistance);
                                break;
                        }
                    }
                    
                    // Updated even when the threshold was not reached, so sub-threshold movement
                    // is discarded rather than accumulated.
                    previousDistance = currentDistance;
                }

                yield return null;
            }
        }

        /// <summary>
        /// This method zooms the 3D perspective camera
        /// </summary>
        /// <param name="deltaDistance"></param>
        private void ZoomThreeD(float deltaDistance)
        {
            // Example with defaults (sensitivity 0.01, pinchSpeed 5): a 30-pixel spread in a 1/60
            // s frame gives 30 × 0.01 × 5 × 20 / 60 = 0.5 units forward. Pinching in gives a
            // negative value and moves the camera backward.
            float zoomSpeed = deltaDistance * sensitivity * pinchSpeed*20f * Time.deltaTime;

            var forwardDirection = threeDCamera.transform.forward;
            
            //Calculate potential new position
            var newPosition = threeDCamera.transform.position + forwardDirection * zoomSpeed ;
            
            //Calculate distance to the center
            float distance = Vector3.Distance(newPosition, centerOfTheScene.position);
            
            //Clamp the position within the sphere
            if (distance < 5f)
            {
                //Adjust the position to stay within the clamping range
                newPosition = centerOfTheScene.position - forwardDirection * 5f;
                // When clamped, the camera is placed on the line through the center along its own
                // forward direction, at exactly 5 or 150 units from the center. The result is a
                // sphere of allowed distances.
                distance = 5f;
            }
            else if (distance > 150f)
            {
                //Adjust the position to stay within the clamping range
                newPosition = centerOfTheScene.position - forwardDirection * 150f;
                distance = 150f;
            }

            threeDCamera.transform.position = newPosition;
            // The pan camera is moved to the same spot when present, so switching to it does not
            // jump.
            if (threedPanCamera != null)
                threedPanCamera.transform.position = newPosition;
            
            //Update last valid distance 
            distanceToCenterOfTheScene = distance;
        }

        /// <summary>
        /// This method zooms the 2D orthographic camera
        /// </summary>
        /// <param name="deltaDistance"></param>
        private void ZoomOrthographic(float deltaDistance)
        {
            // Same formula as ZoomThreeD with a factor of 10 instead of 20. With defaults, a
            // 30-pixel spread at 60 fps gives 0.25. Spreading fingers shrinks the size, which
            // zooms in.
            float zoomSpeed = deltaDistance * sensitivity * pinchSpeed*10f * Time.deltaTime;
            
            // Orthographic size is kept between 2 and 500.
            targetZoom = Mathf.Clamp(orthographicCamera.m_Lens.OrthographicSize - zoomSpeed, 2f, 500f);

            // With a 0.25 s smooth time, each call moves only part of the way toward targetZoom.
            // The remaining distance is covered only on later frames that pass the zoom threshold.
            orthographicCamera.m_Lens.OrthographicSize =Mathf.SmoothDamp(orthographicCamera.m_Lens.OrthographicSize, targetZoom,ref zoomVelocity, 0.25f);
        }
        #endregion

        /// <summary>
        /// Looks at most one level up. It returns the object if it has SelectableObject, otherwise
        /// its parent without checking the parent, and the object itself when there is no parent.
        /// </summary>
        private GameObject GetObjectParentIfHas(GameObject objectToCheck)
        {
            if (objectToCheck.TryGetComponent<SelectableObject>(out SelectableObject selectable))
            {
               return objectToCheck;
            }
            else if(objectToCheck.transform.parent != null)
            {
                return objectToCheck.transform.parent.gameObject;
            }

            return objectToCheck;
        }
    }
