/*
 * Runs a top-down orthographic view and an orbiting 3D view as two Cinemachine virtual cameras,
 * and switches the scene between them. Start records the starting transforms and lens size, caches
 * the grid material and starts a timed coroutine. Every movementCheckRate seconds that coroutine
 * reads mouse and touch input and hands it to the orthographic or the 3D movement path, chosen by
 * currentType. The scroll, button, reset and framing paths all write the shared moveSpeed and
 * distanceFromCenter fields. Orthographic zooms then refresh the grid shader and the zone outline
 * width. Update handles the key shortcut and double taps, which frame colliders.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// ThreeD is 0, so an unassigned currentType defaults to the 3D view.
/// </summary>
public enum CameraMovementType
{
    Orthographic = 1,
    ThreeD = 0
}

/// <summary>
/// Used through Singleton&lt;CameraViewController&gt;; every mode change, movement and zoom step
/// for both virtual cameras goes through this component.
/// </summary>
public class CameraViewController : Singleton<CameraViewController>
{
    [Header("General Attributes")]
    public float mouseX;
    public float mouseY;
    /// <summary>
    /// Seeded from the 3D camera's yaw and pitch in Start and set to zero by ResetCamerasPositions.
    /// </summary>
    float threeDMovementX;
    float threeDMovementY;
    public bool isPinching = false;
    /// <summary>
    /// Set true on every coroutine tick where movement is allowed, then cleared by the movement
    /// methods when a gesture stops or no input arrives.
    /// </summary>
    public bool isMoving = false;

    /// <summary>
    /// Multiplier for 3D panning, loaded from the "PanSpeed" preference by AssignPanSpeed.
    /// </summary>
    public float panSpeedRatio;

    #region
    /// <summary>
    /// Shared speed that every zoom path changes and clamps to [minMoveSpeed, maxMoveSpeed]; it
    /// sets orthographic pan speed and the 3D scroll zoom step.
    /// </summary>
    public float moveSpeed = 10f;
    public float maxMoveSpeed = 55;
    public float minMoveSpeed = 20;
    /// <summary>
    /// Bounds on the 3D camera's distance to the pivot and on the orthographic size in the button
    /// and reset zoom paths.
    /// </summary>
    public float maxZoomValue = 150;
    public float minZoomValue = 1;
    public float defaultthreeDZoomValue = 20f;
    public float moveSpeedIncreaseFactor = 20f;
    public float orthographicZoomSpeed = 10f;
    public float zoomSpeedFactor = 1f;
    public float buttonZoomSpeed = 20f;
    /// <summary>
    /// Polling interval in seconds for MovementTwoWay; movement input is read only at these ticks.
    /// </summary>
    public float movementCheckRate = 0.1f;
    /// <summary>
    /// Current distance from the 3D camera to centerOfTheScene, written by the zoom and framing
    /// methods.
    /// </summary>
    public float distanceFromCenter = 20f;
    float annotationDisplayLimit = 10f;
    public float panSpeed = 5f;
    public float rotationSpeed = 5f;
    public float orthographicMoveSpeed = 1f;
    #endregion

    #region
    [Header("Deactivate Objects")]
    public Transform centerOfTheScene;
    public GameObject oldPanel;
    /// <summary>
    /// Grid plane, shown only in orthographic view; its shared material is tuned by
    /// ConfigureGridWithZoom.
    /// </summary>
    public GameObject plane;
    #endregion

    #region
    [Header("Initial Values")]
    float initialDistanceFromCenter;
    Vector3 initialPositionOfThreeDCam;
    Quaternion initialRotationOfThreeDCam;

    Vector3 initialPositionOfOrthograpicCam;
    Quaternion initialRotationOfOrthograpicCam;
    float initialOrthographicSizeOfOrthographicCam;

    Vector3 initialPositionOfCenterOfScene;
    Quaternion initialRotationOfCenterOfScene;
    #endregion

    #region

    [Header("Cameras")]
    public CameraMovementType currentType;

    /// <summary>
    /// The camera with the higher Priority (10 against 0, set by ChangePriortyOFCameras) is the one
    /// Cinemachine uses for the main camera.
    /// </summary>
    public CinemachineVirtualCamera orthographicCam;
    public CinemachineVirtualCamera threeDCam;
    #endregion

    #region Double Tap Attributes
    /// <summary>
    /// Double-tap state: time of the first tap and the number of taps in the current sequence.
    /// </summary>
    float lastTapTime;
    int tapCount;
    #endregion


    #region Mouse Drag Fields
    /// <summary>
    /// True while an orthographic right-drag or two-finger pan is active; cleared after
    /// holdClickTime of little movement or on release.
    /// </summary>
    public bool isPanning = false;
    #endregion

    /// <summary>
    /// Its isZooming flag pauses camera movement; AssignZoomSpeed copies zoomSpeedFactor into its
    /// pinchSpeed.
    /// </summary>
    [FormerlySerializedAs("pinchDetection")] public MobileControls mobileControls;

    /// <summary>
    /// Initial values are stored before the coroutine can move anything. gridMaterial must be
    /// cached before ZoomOrthographic, which calls ConfigureGridWithZoom.
    /// </summary>
    void Start()
    {
        initialPositionOfOrthograpicCam = orthographicCam.transform.position;
        initialRotationOfOrthograpicCam = orthographicCam.transform.rotation;
        initialOrthographicSizeOfOrthographicCam = orthographicCam.m_Lens.OrthographicSize;

        initialPositionOfThreeDCam = threeDCam.transform.position;
        initialRotationOfThreeDCam = threeDCam.transform.rotation;
        initialPositionOfCenterOfScene = centerOfTheScene.transform.position;
        initialRotationOfCenterOfScene = centerOfTheScene.transform.rotation;
        initialDistanceFromCenter = distanceFromCenter;

        // Euler y is yaw and x is pitch.
        threeDMovementX = threeDCam.transform.rotation.eulerAngles.y;
        threeDMovementY = threeDCam.transform.rotation.eulerAngles.x;

        gridMaterial = plane.GetComponent<Renderer>().sharedMaterial;

        StartCoroutine(MovementTwoWay());

        // With no scroll input the zoom step is 0, so this call only syncs the grid and the spline
        // width to the starting lens size and fires onOrthographicZooming.
        ZoomOrthographic();
    }

    /// <summary>
    /// GetKeyDown and GetMouseButtonDown are true only in the frame of the press, so they are
    /// checked here every frame rather than in the timed coroutine.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.C))
        {
            ZoomToFitAllMeshes();
        }



        // The raycast takes the nearest hit only. Nothing happens unless that hit is a
        // BoxCollider, and ChangeView disables box colliders in orthographic view.
        if (DetectDoubleTap())
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.TryGetComponent(out BoxCollider boxCollider))
                {
                    ZoomToSelectedMesh(boxCollider);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other Assign methods this does not check HasKey, so a missing key gives
    /// GetFloat's default of 0.
    /// </summary>
    public void AssignRotationSpeedWithSlider()
    {
        rotationSpeed = PlayerPrefs.GetFloat("RotationSpeed");
    }

    /// <summary>
    /// Keeps the old panel and NewUIController's closeAndAddKnotPanel in the same state.
    /// </summary>
    public void SetOldPanelActiveness(bool activeness)
    {
        oldPanel.SetActive(activeness);
        SingletonMonoBehaviour<NewUIController>.instance.closeAndAddKnotPanel.SetActive(activeness);
    }
    /// <summary>
    /// Switches between the two views. Each branch first sets scene state: model visibility, zone
    /// selection, grid plane, panels, edit mode and collider enabling. The shared switch below then
    /// moves camera priority and the main camera's projection to the new currentType.
    /// </summary>
    public void ChangeView()
    {
        if (currentType == CameraMovementType.ThreeD)
        {
            SingletonMonoBehaviour<ProductApi>.instance.downloadedModelsParent.SetActive(true);
            SingletonMonoBehaviour<ZoneManager>.instance.canZoneBeSelected = true;
            currentType = CameraMovementType.Orthographic;
            plane.SetActive(true);
            if (!SingletonMonoBehaviour<PhotoModeToggler>.instance.isInPhotoMode)
            {
                SetOldPanelActiveness(true);
            }


            SingletonMonoBehaviour<NewUIController>.instance.SetEditButtonActiveness(true);
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

            SingletonMonoBehaviour<ObjectSelectionCommander>.instance.HideOrShowAllOutlines(LandaDex.SingletonMonoBehaviour<LandaDex.EditModeToggler>.Instance.isInEditMode);

            // FindObjectsOfType skips inactive GameObjects, so the SetActive calls above decide
            // which colliders this search includes.
            var boxColliders = FindObjectsOfType<BoxCollider>();
            SetActivenessOfAllBoxColliders(false, boxColliders);
        }
        else if (currentType == CameraMovementType.Orthographic)
        {            
            SingletonMonoBehaviour<GizmoControllerManager>.instance.DisableAllGizmos();
            SingletonMonoBehaviour<ZoneKnotManager>.instance.DeselectAllKnots();
            SingletonMonoBehaviour<ZoneManager>.instance.DeselectAllZones();
            SingletonMonoBehaviour<ZoneManager>.instance.canZoneBeSelected = false;
            SingletonMonoBehaviour<ProductApi>.instance.downloadedModelsParent.SetActive(false);
            currentType = CameraMovementType.ThreeD;
            plane.SetActive(false);

            SetOldPanelActiveness(false);
            // Edit mode is forced off before the outline call, so HideOrShowAllOutlines receives
            // false.
            LandaDex.SingletonMonoBehaviour<LandaDex.EditModeToggler>.Instance.isInEditMode = false;
            LandaDex.SingletonMonoBehaviour<LandaDex.EditModeToggler>.Instance.DisableEditModeInputsChildObject();


            SingletonMonoBehaviour<NewUIController>.instance.SetEditButtonActiveness(false);
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

            SingletonMonoBehaviour<ObjectSelectionCommander>.instance.HideOrShowAllOutlines(LandaDex.SingletonMonoBehaviour<LandaDex.EditModeToggler>.Instance.isInEditMode);

            var boxColliders = FindObjectsOfType<BoxCollider>();
            SetActivenessOfAllBoxColliders(true, boxColliders);
        }
        else
        {
            SingletonMonoBehaviour<ProductApi>.instance.downloadedModelsParent.SetActive(false);

            currentType = CameraMovementType.Orthographic;
            SingletonMonoBehaviour<ZoneManager>.instance.canZoneBeSelected = true;
            plane.SetActive(true);

            SingletonMonoBehaviour<NewUIController>.instance.SetEditButtonActiveness(true);
            SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();

            if (!SingletonMonoBehaviour<PhotoModeToggler>.instance.isInPhotoMode)
            {
                SetOldPanelActiveness(true);
            }

            SingletonMonoBehaviour<NewUIController>.instance.editModeButton.interactable = true;

            SingletonMonoBehaviour<ObjectSelectionCommander>.instance.HideOrShowAllOutlines(LandaDex.SingletonMonoBehaviour<LandaDex.EditModeToggler>.Instance.isInEditMode);

            var boxColliders = FindObjectsOfType<BoxCollider>();
            SetActivenessOfAllBoxColliders(false, boxColliders);

        }
        // Keeps camera priority and Camera.main.orthographic in step with the new currentType.
        switch (currentType)
        {
            case CameraMovementType.Orthographic:

                ChangePriortyOFCameras(orthographicCam, threeDCam);
                Camera.main.orthographic = true;
                break;

            case CameraMovementType.ThreeD:

                ChangePriortyOFCameras(threeDCam, orthographicCam);
                Camera.main.orthographic = false;
                break;
        }


        // Runs after currentType has changed so the buttons reflect the new view.
        SingletonMonoBehaviour<NewUIController>.instance.SetUndoButtonActiveness();
        SingletonMonoBehaviour<NewUIController>.instance.SetActivnessOfFunctionalButtons();
    }
    /// <summary>
    /// Restores the pivot and both cameras to the values captured in Start. distanceFromCenter and
    /// moveSpeed keep their current values. The grid is refreshed because the lens size changed.
    /// </summary>
    public void ResetCamerasPositions()
    {
        centerOfTheScene.position = initialPositionOfCenterOfScene;
        centerOfTheScene.rotation = initialRotationOfCenterOfScene;

        orthographicCam.transform.position = initialPositionOfOrthograpicCam;
        orthographicCam.transform.rotation = initialRotationOfOrthograpicCam;
        orthographicCam.m_Lens.OrthographicSize = initialOrthographicSizeOfOrthographicCam;

        threeDMovementX = 0;
        threeDMovementY = 0;

        threeDCam.transform.position = initialPositionOfThreeDCam;
        threeDCam.transform.rotation = initialRotationOfThreeDCam;

        ConfigureGridWithZoom();
    }

    /// <summary>
    /// Main coroutine to handle management of the movement of cameras with different types.
    /// </summary>
    IEnumerator MovementTwoWay()
    {
        // Runs for the life of the component. Because of the wait, Time.deltaTime inside the
        // movement methods is the last frame's delta, not the tick interval.
        while (true)
        {
            yield return new WaitForSeconds(movementCheckRate);

            mouseX = Input.GetAxis("Mouse X");
            mouseY = Input.GetAxis("Mouse Y");

            // No movement is applied while the pointer is over UI or MobileControls reports a
            // pinch zoom; isMoving is cleared instead.
            if (!SingletonMonoBehaviour<NewInputManager>.instance.IsPointerOverUIElement() && !mobileControls.isZooming)
            {
                isMoving = true;
                if (currentType == CameraMovementType.Orthographic)
                {
                    MoveOrthagrapic();
                }
                else if (currentType == CameraMovementType.ThreeD)
                {
                    MoveThreeD();
                }
            }
            else
            {
                isMoving = false;
            }
        }
    }

    /// <summary>
    /// Seconds counted while a held orthographic pan barely moves. It grows by one frame's
    /// deltaTime per tick, so at 60 fps with 0.1 s ticks it needs about 36 ticks (3.6 s) to pass
    /// holdClickTime of 0.6.
    /// </summary>
    float counter = 0;

    /// <summary>
    /// Handles the movement of the camera so it works the same with different types.
    /// </summary>
    private void MoveThreeD()
    {
        // The framing methods may have set LookAt on the pivot; it is cleared before the transform
        // is moved by hand.
        threeDCam.LookAt = null;
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            // The scroll value is negated, so scrolling up (positive) shortens the distance to the
            // pivot.
            ZoomThreeD(-Input.GetAxis("Mouse ScrollWheel"));
            Debug.Log("ZoomThreeD");
        }

        // Rotation has priority: two touches or a held right button rotate, and only otherwise do
        // one touch or the left button pan.
        if (Input.touchCount == 2 || Input.GetMouseButton(1))
        {
            ThreeDRotation();
            Debug.Log("ThreeDRotation");

        }


        else if (Input.GetMouseButton(0) || Input.touchCount == 1)
        {
            ThreeDPanning();
            Debug.Log("ThreeDPanning");

        }
    }

    /// <summary>
    /// Handles the movement of the camera so it works the same with different types.
    /// </summary>
    private void MoveOrthagrapic()
    {

        // A two-finger pan needs both touches moving and less than 275 pixels apart; wider spreads
        // fall through to the hold check.
        if (Input.touchCount == 2)
        {
            Touch touch = Input.GetTouch(0);
            Touch touch2 = Input.GetTouch(1);
            Debug.Log("Orthograpic Distance: " + Vector2.Distance(touch.position, touch2.position));
            if(touch.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved && Vector2.Distance(touch.position, touch2.position) < 275)                            
            {                                           

                // Screen delta y moves world x and negative delta x moves world z.
                Vector3 newPosition = new Vector3(touch.deltaPosition.y, 0, -touch.deltaPosition.x);
                // Example: delta (10, 0), moveSpeed 20, orthographicMoveSpeed 1, deltaTime 0.0167
                // gives 10 × 20 × 0.05 × 0.0167 ≈ 0.17 units along x.
                orthographicCam.transform.position += newPosition * moveSpeed * 0.05f * orthographicMoveSpeed * Time.deltaTime;

                isPanning = true;
                counter = 0;
            }
            else if (touch.deltaPosition.y < panMoveTreshold || touch.deltaPosition.x < panMoveTreshold)
            {
                counter += Time.deltaTime;
                if (counter > holdClickTime)
                {
                    isPanning = false;
                }
                isMoving = false;
            }
        }



        else if (Input.GetMouseButton(1) && !SingletonMonoBehaviour<PlatformDetector>.instance.isCurrentPlatformMobile)
        {
            
            float rawX = Input.GetAxis("Mouse X");
            float rawY = Input.GetAxis("Mouse Y");

            float absX = Mathf.Abs(rawX);
            float absY = Mathf.Abs(rawY);
            // Check if mouse is moving or not
            if (absX > 0.1f || absY > 0.1f)
            {
                isPanning = true;
                counter = 0;
            }

            // Both checks can pass in one tick: with absX 0.5, the first check resets counter and
            // this one then adds one deltaTime.
            if (absX < panMoveTreshold || absY < panMoveTreshold)
            {
                counter += Time.deltaTime;
                if (counter > holdClickTime)
                {
                    isPanning = false;
                }

                isMoving = false;
            }

            

            // Pan speed grows with view size. Size 2 gives 1^0.3 = 1 (1×), size 20 gives 10^0.3 ≈
            // 2.0, and size 500 gives 250^0.3 ≈ 5.2, inside the [0.3, 6] clamp.
            float zoomRatio = orthographicCam.m_Lens.OrthographicSize / 2f;
            zoomRatio = Mathf.Pow(zoomRatio, 0.3f);
            zoomRatio = Mathf.Clamp(zoomRatio, 0.3f, 6f);
            float m_moveSpeed = moveSpeed * zoomRatio;


            // No deltaTime factor here; the shift per tick comes straight from the axis values.
            // -rawY moves along x and rawX along z.
            Vector3 newPosition = new Vector3(-rawY, 0, rawX) * m_moveSpeed * orthographicMoveSpeed;
            orthographicCam.transform.position += newPosition;
        }
        else
        {
            isMoving = false;
        }

        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            ZoomOrthographic();
        }

        // With the right button released and no touches, the pan state and hold counter reset.
        if (!Input.GetMouseButton(1) && Input.touchCount == 0)
        {
            counter = 0;
            isPanning = false;
        }




    }


    /// <summary>
    /// Yaws around world up through the pivot, then pitches around the camera's right axis. That
    /// axis is read after the yaw, so the pitch uses the turned orientation. RotateAround takes
    /// degrees. Example: Mouse X 0.5 with rotationSpeed 5 gives 0.5 × 5 × 100 × 0.01745 ≈ 4.4
    /// degrees.
    /// </summary>
    void ThreeDRotation()
    {
        if (Input.touchCount == 2)
        {
            Touch touch = Input.GetTouch(0);
            Touch touch2 = Input.GetTouch(1);

            // Only the first touch's phase is checked; the horizontal sign for touch is opposite
            // to the mouse path.
            if (touch.phase == TouchPhase.Moved && Vector2.Distance(touch.position, touch2.position) < 275)
            {
                float rotationSpeed = touch.deltaPosition.x * this.rotationSpeed * 5f * Mathf.Deg2Rad;
                float verticalRotationSpeed = touch.deltaPosition.y * this.rotationSpeed * 5f * Mathf.Deg2Rad;

                threeDCam.transform.RotateAround(centerOfTheScene.position, Vector3.up, -rotationSpeed);
                threeDCam.transform.RotateAround(centerOfTheScene.position, threeDCam.transform.right, verticalRotationSpeed);
             
            }
            else
            {
                isMoving = false;
            }
        }

        // Mouse-based rotation
        else if (Input.GetMouseButton(1))
        {
            float rotationSpeed = Input.GetAxis("Mouse X") * this.rotationSpeed * 100f * Mathf.Deg2Rad;
            float verticalRotationSpeed = Input.GetAxis("Mouse Y") * this.rotationSpeed * 100f * Mathf.Deg2Rad;

            threeDCam.transform.RotateAround(centerOfTheScene.position, Vector3.up, rotationSpeed);
            threeDCam.transform.RotateAround(centerOfTheScene.position, threeDCam.transform.right, -verticalRotationSpeed);
        }
    }

    /// <summary>
    /// Builds a local-space offset from touch (scaled by deltaTime) or left-drag (negated axes
    /// scaled by 10). It moves the camera by that offset and moves the pivot with it, so the orbit
    /// centre follows the pan.
    /// </summary>
    void ThreeDPanning()
    {
        Vector3 positionDifference = Vector3.zero;

        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Moved)
            {
                positionDifference = new Vector3(touch.deltaPosition.x * panSpeed * panSpeedRatio * Time.deltaTime, touch.deltaPosition.y * panSpeed * panSpeedRatio * Time.deltaTime, 0);
            }
            else
            {
                isMoving = false;
            }
        }      

        // Handle mouse input for desktop    
        else if (Input.GetMouseButton(0))
        {
            float panX = -Input.GetAxis("Mouse X") * this.panSpeed * 10f * panSpeedRatio;
            float panY = -Input.GetAxis("Mouse Y") * this.panSpeed * 10f * panSpeedRatio;
            positionDifference = new Vector3(panX, panY, 0);

        }


        if (positionDifference != Vector3.zero)
        {
            // The pivot offset is taken before Translate, which works in local space by default,
            // so the pivot keeps the same offset from the camera.
            Vector3 centerToCameraDistance = centerOfTheScene.transform.position - threeDCam.transform.position;

            threeDCam.transform.Translate(positionDifference);
            centerOfTheScene.transform.position = threeDCam.transform.position + centerToCameraDistance;
        }
        else
        {
            isMoving = false;
        }
    }


    /// <summary>
    /// Turns the pivot to face the 3D camera horizontally. y is zeroed so only yaw changes, and the
    /// zero check avoids LookRotation on a zero vector when the camera is straight above or below.
    /// </summary>
    private void RotateCenterOfTheScneTowardsThreeDCam()
    {
        threeDCam.LookAt = null;
        Vector3 directionFromCenterToThreeDCam = threeDCam.transform.position - centerOfTheScene.position;
        directionFromCenterToThreeDCam.y = 0;
        if (directionFromCenterToThreeDCam != Vector3.zero)
        {
            Quaternion rotation = Quaternion.LookRotation(directionFromCenterToThreeDCam);
            centerOfTheScene.rotation = rotation;
        }
    }

    /// <summary>
    /// Moves the camera along the current pivot-to-camera line, clamped to [minZoomValue,
    /// maxZoomValue]. Example: input -0.1, moveSpeed 20, zoomSpeedFactor 1 takes 30 units to 28.
    /// moveSpeed then becomes 20 + 0.1 × 20 × 28 = 76, clamped to 55, which sizes the next step.
    /// </summary>
    private void ZoomThreeD(float mouseWheelInput)
    {

        if (!SingletonMonoBehaviour<NewInputManager>.instance.IsPointerOverUIElement())
        {


            Vector3 zoomDirection = threeDCam.transform.position - centerOfTheScene.transform.position;
            float currentDistance = zoomDirection.magnitude;
            zoomDirection.Normalize();
            float newDistance = currentDistance + mouseWheelInput * moveSpeed * zoomSpeedFactor;

            newDistance = Mathf.Clamp(newDistance, minZoomValue, maxZoomValue);
            threeDCam.transform.position = centerOfTheScene.transform.position + zoomDirection * newDistance;
            distanceFromCenter = Vector3.Distance(threeDCam.transform.position, centerOfTheScene.transform.position);


            moveSpeed -= mouseWheelInput * moveSpeedIncreaseFactor * distanceFromCenter;
            if (moveSpeed < minMoveSpeed)
            {
                moveSpeed = minMoveSpeed;
            }
            else if (moveSpeed > maxMoveSpeed)
            {
                moveSpeed = maxMoveSpeed;
            }
        }
    }

    public bool isZoomChanged = false;
    /// <summary>
    /// Raised by every orthographic zoom path; ZoomOrthographic raises it even when the pointer is
    /// over UI and nothing changed.
    /// </summary>
    public event Action onOrthographicZooming;
    /// <summary>
    /// Positive scroll shrinks the orthographic size. Example: speed 10, factor 1, scroll 0.1 gives
    /// a step of 1, so size 20 becomes 19 and moveSpeed drops by 20 before clamping. A step that
    /// would reach 0 or below is skipped; otherwise the size is clamped to [2, 500].
    /// </summary>
    private void ZoomOrthographic()
    {
        if (!SingletonMonoBehaviour<NewInputManager>.instance.IsPointerOverUIElement())
        {

            float zoomSpeed = orthographicZoomSpeed * zoomSpeedFactor * Input.GetAxis("Mouse ScrollWheel");

            moveSpeed -= zoomSpeed * moveSpeedIncreaseFactor;

            if (moveSpeed < minMoveSpeed)
            {
                moveSpeed = minMoveSpeed;
            }
            else if (moveSpeed > maxMoveSpeed)
            {
                moveSpeed = maxMoveSpeed;
            }

            if (orthographicCam.m_Lens.OrthographicSize - zoomSpeed * 1f > 0)
            {
                orthographicCam.m_Lens.OrthographicSize -= zoomSpeed * 1f;
                orthographicCam.m_Lens.OrthographicSize = Mathf.Clamp(orthographicCam.m_Lens.OrthographicSize, 2, 500);
            }

            ConfigureGridWithZoom();
            UpdateSplineWidthWithZoomValue();
        }
        onOrthographicZooming?.Invoke();
    }

    void ChangePriortyOFCameras(CinemachineVirtualCamera activedCam, CinemachineVirtualCamera deactivatedCam)
    {
        activedCam.Priority = 10;
        deactivatedCam.Priority = 0;
    }

    /// <summary>
    /// Handle of the running reset animation, set only by ResetOrthographicZoom; ZoomWithButton
    /// stops it so a button zoom is not undone by the animation.
    /// </summary>
    Coroutine zoomResetCoroutine;
    /// <summary>
    /// Orthographic: zoom in passes -buttonZoomSpeed, which ButtonOrthographicZoom turns into a
    /// smaller size. 3D: ±0.75 is passed on unless distanceFromCenter is already at the limit in
    /// that direction.
    /// </summary>
    public void ZoomWithButton(bool isZoomIn)
    {
        if (zoomResetCoroutine != null)
        {
            StopCoroutine(zoomResetCoroutine);
        }

        if (currentType == CameraMovementType.Orthographic)
        {
            float zoomSpeed = isZoomIn ? -buttonZoomSpeed : buttonZoomSpeed;
            ButtonOrthographicZoom(zoomSpeed);

        }
        else if (currentType == CameraMovementType.ThreeD)
        {
            float zoomDirection = isZoomIn ? -.75f : .75f;

            if(isZoomIn && distanceFromCenter <= minZoomValue)
            {
                return;
            }
            else if (!isZoomIn && distanceFromCenter >= maxZoomValue)
            {
                return;
            }

            ButtonThreeDZoom(zoomDirection);

        }
    }

    /// <summary>
    /// Puts the camera behind the pivot along its own forward axis, so it lines up on the pivot.
    /// Example: direction -0.75, buttonZoomSpeed 20, deltaTime 0.0167, factor 1 gives -0.75 × 20 ×
    /// 0.0167 × 4 ≈ -1 unit per press.
    /// </summary>
    void ButtonThreeDZoom(float zoomDirection)
    {
        threeDCam.LookAt = null;

        distanceFromCenter = Vector3.Distance(threeDCam.transform.position, centerOfTheScene.transform.position);
        float newDistance = distanceFromCenter + zoomDirection * buttonZoomSpeed * Time.deltaTime * (zoomSpeedFactor * 4);
        newDistance = Mathf.Clamp(newDistance, minZoomValue, maxZoomValue);

        threeDCam.transform.position = centerOfTheScene.position - threeDCam.transform.forward * newDistance;

        distanceFromCenter = newDistance;
        moveSpeed -= zoomDirection * moveSpeedIncreaseFactor * distanceFromCenter;
        moveSpeed = Mathf.Clamp(moveSpeed, minMoveSpeed, maxMoveSpeed);
    }

    /// <summary>
    /// 3D view frames every box collider; orthographic view animates back to the starting size.
    /// </summary>
    public void ResetZoom()
    {
        if (currentType == CameraMovementType.ThreeD)
        {
            ZoomToFitAllMeshes();
        }

        else if (currentType == CameraMovementType.Orthographic)
        {
            ResetOrthographicZoom();
        }
    }

    /// <summary>
    /// Starts the size animation toward the starting size. If any zone is selected, moves the
    /// camera straight above the first selected zone's centre, keeping its height.
    /// </summary>
    public void ResetOrthographicZoom()
    {
        zoomResetCoroutine = StartCoroutine(ZoomOrthographicToDistance(initialOrthographicSizeOfOrthographicCam));

        if (SingletonMonoBehaviour<ZoneManager>.instance.selectedZones.Count > 0)
        {
            Vector3 zonePosition = SingletonMonoBehaviour<ZoneManager>.instance.selectedZones[0].centerPoint;
            zonePosition = new Vector3(zonePosition.x, orthographicCam.transform.position.y, zonePosition.z);
            orthographicCam.transform.position = zonePosition;

            UpdateSplineWidthWithZoomValue();
        }
        
    }



    /// <summary>
    /// The target is clamped to [minZoomValue, maxZoomValue] first. Size moves at 5 × 100 = 500
    /// units per second, about 8.3 per frame at 60 fps, and snaps to the target instead of passing
    /// it. Grid, spline width and the event update once, at the end.
    /// </summary>
    IEnumerator ZoomOrthographicToDistance(float targetDistance)
    {
        targetDistance = Mathf.Clamp(targetDistance, minZoomValue, maxZoomValue);
        float zoomSpeed = 5f;

        while (Mathf.Abs(orthographicCam.m_Lens.OrthographicSize - targetDistance) > 0.1f)
        {
            float zoomDirection = targetDistance > orthographicCam.m_Lens.OrthographicSize ? 1f : -1f;
            float newSize = orthographicCam.m_Lens.OrthographicSize + zoomSpeed * zoomDirection * Time.deltaTime * 100f;

            // Ensure we're not overshooting the target
            if ((zoomDirection > 0 && newSize > targetDistance) || (zoomDirection < 0 && newSize < targetDistance))
            {
                newSize = targetDistance;
            }

            orthographicCam.m_Lens.OrthographicSize = newSize;
            yield return new WaitForEndOfFrame();
        }

        orthographicCam.m_Lens.OrthographicSize = targetDistance;
        ConfigureGridWithZoom();
        UpdateSplineWidthWithZoomValue();

        onOrthographicZooming?.Invoke();
    }

    /// <summary>
    /// Each step sets the camera behind the pivot along its forward axis at distanceFromCenter;
    /// LookAt is cleared so the pivot is not re-aimed.
    /// </summary>
    IEnumerator ResetThreeDZoom(float targetDistance)
    {
        targetDistance = Mathf.Clamp(targetDistance, minZoomValue, maxZoomValue);
        threeDCam.LookAt = null;
        float zoomSpeed = 0.5f;



        while (Mathf.Abs(distanceFromCenter - targetDistance) > 0.1f)
        {
            float zoomDirection = targetDistance > distanceFromCenter ? -1f : 1f;
            float newDistance = distanceFromCenter + zoomSpeed * zoomDirection  * Time.deltaTime;

            // Ensure we're not overshooting the target
            if ((zoomDirection < 0 && newDistance < targetDistance) || (zoomDirection > 0 && newDistance > targetDistance))
            {
                newDistance = targetDistance;
            }

            distanceFromCenter = newDistance;
            threeDCam.transform.position = centerOfTheScene.position - threeDCam.transform.forward * distanceFromCenter;
            yield return null;
        }
        distanceFromCenter = targetDistance;
        threeDCam.transform.position = centerOfTheScene.position - threeDCam.transform.forward * distanceFromCenter;
    }

    /// <summary>
    /// The button value becomes a size step. Example: zoom out passes +20, giving -20 / 20 × 1 =
    /// -1, so size 149.5 becomes 150.5. The look-ahead check then sees 151.5 ≥ 150 and sets
    /// maxZoomValue. distanceFromCenter is overwritten with the orthographic camera's distance to
    /// the pivot.
    /// </summary>
    public void ButtonOrthographicZoom(float zoomSpeed)
    {
        zoomSpeed = -zoomSpeed / 20 * zoomSpeedFactor;
        distanceFromCenter = Vector3.Distance(orthographicCam.transform.position, centerOfTheScene.transform.position);

        moveSpeed -= zoomSpeed * moveSpeedIncreaseFactor;
        if (moveSpeed < minMoveSpeed)
        {
            moveSpeed = minMoveSpeed;
        }
        else if (moveSpeed > maxMoveSpeed)
        {
            moveSpeed = maxMoveSpeed;
        }

        if (orthographicCam.m_Lens.OrthographicSize - zoomSpeed > minZoomValue)
        {
            orthographicCam.m_Lens.OrthographicSize -= zoomSpeed;
        }

        // Check if the new orthographic size is greater than the max zoom value
        if (orthographicCam.m_Lens.OrthographicSize - zoomSpeed >= maxZoomValue)
        {
            orthographicCam.m_Lens.OrthographicSize = maxZoomValue;
        }

        UpdateSplineWidthWithZoomValue();

        ConfigureGridWithZoom();
        onOrthographicZooming?.Invoke();

    }

    /// <summary>
    /// Largest gap in seconds between two taps for them to count as a double tap.
    /// </summary>
    public float doubleTapThreshold = 0.3f;

    private void DetectPinch()
    {

    }

    /// <summary>
    /// A left mouse press or a first touch starting counts as a tap, at most once per frame.
    /// Example: taps at 1.00 s and 1.20 s return true; a second tap at 1.50 s only resets the
    /// count.
    /// </summary>
    private bool DetectDoubleTap()
    {
        bool isTouched = false;
        // Check for both touch and mouse input
        if (Input.GetMouseButtonDown(0))
        {
            isTouched = true;
        }
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                isTouched = true;
            }
        }

        if (isTouched)
        {
            tapCount++;



            if (tapCount == 1)
            {
                lastTapTime = Time.time;
            }
            else if (tapCount == 2)
            {
                if (Time.time - lastTapTime <= doubleTapThreshold)
                {
                    tapCount = 0;
                    Debug.Log("Double Tap Detected!");
                    return true;
                }
                else
                {
                    tapCount = 0;
                }
            }
        }

        // A single tap older than the threshold expires, so the next tap starts a new sequence.
        if (tapCount == 1 && (Time.time - lastTapTime > doubleTapThreshold))
        {
            tapCount = 0;
        }

        return false;
    }

    /// <summary>
    /// Sets enabled on each collider in the array; an empty array returns at once.
    /// </summary>
    public void SetActivenessOfAllBoxColliders(bool active, BoxCollider[] boxColliders)
    {
        if (boxColliders.Length == 0)
        {
            return;
        }


        foreach (BoxCollider box in boxColliders)
        {
            box.enabled = active;
        }
    }

    /// <summary>
    /// Combines the bounds of all box colliders found and backs the camera off along its current
    /// forward. distance = largest size / (2·tan(fov/2)); for size 10 at 60° that is 10 / 1.155 ≈
    /// 8.66. The pivot, or the existing LookAt target, moves to the bounds centre.
    /// </summary>
    public void ZoomToFitAllMeshes()
    {
        // Get all box colliders in the scene
        var boxColliders = FindObjectsOfType<BoxCollider>();
        if (boxColliders.Length == 0)
        {
            Debug.LogWarning("No box colliders found in the scene.");
            return;
        }

        // Initialize the bounds with the first box collider
        Bounds combinedBounds = new Bounds(boxColliders[0].bounds.center, boxColliders[0].bounds.size);

        // Encapsulate all box colliders into the combined bounds
        foreach (var collider in boxColliders)
        {
            combinedBounds.Encapsulate(collider.bounds);
        }

        // Calculate the required distance
        float distance = Mathf.Max(combinedBounds.size.x, combinedBounds.size.y, combinedBounds.size.z) /
                         (2 * Mathf.Tan(Mathf.Deg2Rad * threeDCam.m_Lens.FieldOfView / 2));

        // Adjust the camera's position
        Transform camTransform = threeDCam.transform;
        camTransform.position = combinedBounds.center - distance * camTransform.forward;

        // Update the focus point
        if (threeDCam.LookAt == null)
        {
            centerOfTheScene.transform.position = combinedBounds.center;

            threeDCam.LookAt = centerOfTheScene.transform;
        }
        else
        {
            threeDCam.LookAt.position = combinedBounds.center;
        }
        distanceFromCenter = distance;
    }
    /// <summary>
    /// Distance is worked out as in ZoomToFitAllMeshes but from one collider. The camera is placed
    /// from the object's transform position, while the pivot goes to the bounds centre, so
    /// distanceFromCenter is measured afterward.
    /// </summary>
    public void ZoomToSelectedMesh(BoxCollider selectedCollider)
    {
        Bounds bounds = selectedCollider.bounds;

        // Calculate the required distance
        float distance = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) /
                         (2 * Mathf.Tan(Mathf.Deg2Rad * threeDCam.m_Lens.FieldOfView / 2));

        // Adjust the camera's position
        Transform camTransform = threeDCam.transform;
        camTransform.position = selectedCollider.gameObject.transform.position - distance * camTransform.forward;
      
        // Update the focus point
        if (threeDCam.LookAt == null)
        {

            centerOfTheScene.transform.position = bounds.center;

            threeDCam.LookAt = centerOfTheScene.transform;
        }
        else
        {

            threeDCam.LookAt.position = bounds.center;
        }
        distanceFromCenter = Vector3.Distance(camTransform.position, centerOfTheScene.position);
    }

    /// <summary>
    /// Keeps the current speed if no preference exists. A stored value above the slider maximum is
    /// replaced with the slider's current value before it is read.
    /// </summary>
    public void AssignOrthographicMovementSpeed()
    {
        if (!PlayerPrefs.HasKey("OrthographicMovementSpeed"))
        {
            return;
        }

        Slider slider = SingletonMonoBehaviour<UserProfileUIManager>.instance.orthographicMovementSpeedSlider;
        if (PlayerPrefs.GetFloat("OrthographicMovementSpeed") > slider.maxValue)
        {
            PlayerPrefs.SetFloat("OrthographicMovementSpeed", slider.value);
        }
        orthographicMoveSpeed = PlayerPrefs.GetFloat("OrthographicMovementSpeed");
    }

    /// <summary>
    /// Same check as the other Assign methods; the result also becomes the pinch speed on
    /// mobileControls.
    /// </summary>
    public void AssignZoomSpeed()
    {
        if (!PlayerPrefs.HasKey("ZoomSpeed"))
        {
            return;
        }

        Slider slider = SingletonMonoBehaviour<UserProfileUIManager>.instance.zoomSpeedSlider;
        if (PlayerPrefs.GetFloat("ZoomSpeed") > slider.maxValue)
        {
            PlayerPrefs.SetFloat("ZoomSpeed", slider.value);
        }
        zoomSpeedFactor = PlayerPrefs.GetFloat("ZoomSpeed");
        mobileControls.pinchSpeed = zoomSpeedFactor;
    }

    /// <summary>
    /// Cached from the plane in Start; it is a shared material, so changes reach every renderer
    /// using it.
    /// </summary>
    Material gridMaterial;
    public float gridDisableValue = 30;
    public float gridLineSizeZoomTriggerValue = 45;
    /// <summary>
    /// Two independent thresholds on orthographic size. With defaults 30 and 45: size 20 sets _Zoom
    /// 1 and thickness .000035; 40 sets _Zoom 3 and .000035; 60 sets _Zoom 3 and .00015.
    /// </summary>
    public void ConfigureGridWithZoom()
    {
        if (orthographicCam.m_Lens.OrthographicSize <= gridDisableValue)
        {
            gridMaterial.SetFloat("_Zoom", 1);
        }
        else 
        {
            gridMaterial.SetFloat("_Zoom", 3);
        }
        if (orthographicCam.m_Lens.OrthographicSize <= gridLineSizeZoomTriggerValue)
        {
            gridMaterial.SetFloat("_GridLineThickness", .000035f);
        }
        else
        {
            gridMaterial.SetFloat("_GridLineThickness", 0.00015f);

        }
    }

    float zoomFactor = 1f;
    float minSplineWidth = 0.02f;
    float maxSplineWidth = 0.15f;
    /// <summary>
    /// Hold-detection values for orthographic panning: deltas below panMoveTreshold count as still,
    /// and holdClickTime is the limit for counter.
    /// </summary>
    float panMoveTreshold = 1.5f;
    float holdClickTime = 0.6f;

    /// <summary>
    /// Same check as the other Assign methods; the result feeds 3D panning through panSpeedRatio.
    /// </summary>
    public void AssignPanSpeed()
    {
        if (!PlayerPrefs.HasKey("PanSpeed"))
        {
            return;
        }

        Slider slider = SingletonMonoBehaviour<UserProfileUIManager>.instance.panSpeedSlider;
        if (PlayerPrefs.GetFloat("PanSpeed") > slider.maxValue)
        {
            PlayerPrefs.SetFloat("PanSpeed", slider.value);
        }
        panSpeedRatio = PlayerPrefs.GetFloat("PanSpeed");
    }

    /// <summary>
    /// Width is size / 75 clamped to [0.1, 1.75]: size 15 gives 0.2, size 5 gives 0.1, size 200
    /// gives 1.75.
    /// </summary>
    public void UpdateSplineWidthWithZoomValue()
    {
        float width = Mathf.Clamp(orthographicCam.m_Lens.OrthographicSize / 75, .1f, 1.75f) ;
        SingletonMonoBehaviour<ZoneManager>.instance.SetZoneOutlineWidth(width);
    }
}
