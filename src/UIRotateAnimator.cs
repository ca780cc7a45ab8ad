/*
 * Rotates a UI element about one Euler axis between a closed and an open angle, using a four-state
 * machine. Open, Close and Toggle capture a start angle and a target, reset the timer and enter
 * Opening or Closing. Update then runs AnimateRotation each frame until the duration has elapsed,
 * and the state settles as Open or Closed. GetCurrentRotationAngle and SetRotationAngle are the
 * only places that read or write the transform, and they apply the local/world and axis settings.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class UIRotateAnimator : MonoBehaviour
{
    public enum AnimationState
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    public enum RotationAxis
    {
        Z,
        X,
        Y,
    }

    [Header("Rotation Settings")]
    [Tooltip("Target rotation angle when open (in degrees)")]
    [SerializeField]
    private float targetAngle = 90f;

    [Tooltip("Start rotation angle when closed (in degrees)")]
    [SerializeField]
    private float closedAngle = 0f;

    [Tooltip("Which axis to rotate around")]
    [SerializeField]
    private RotationAxis rotationAxis = RotationAxis.Z;

    [Tooltip("Duration of the animation in seconds")]
    [SerializeField]
    private float animationDuration = 0.5f;

    [Tooltip("Animation curve for smooth transitions")]
    [SerializeField]
    private AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Initial State")]
    [Tooltip("Should the UI start in open state?")]
    [SerializeField]
    private bool startOpen = false;

    [Header("Options")]
    [Tooltip("Use local rotation (relative to parent) instead of world rotation")]
    [SerializeField]
    private bool useLocalRotation = true;

    [Tooltip("Use unscaled time (ignores Time.timeScale)")]
    [SerializeField]
    private bool useUnscaledTime = false;

    [Header("Events")]
    [Tooltip("Called when opening animation starts")]
    public UnityEvent onOpenStart;

    [Tooltip("Called when opening animation completes")]
    public UnityEvent onOpenComplete;

    [Tooltip("Called when closing animation starts")]
    public UnityEvent onCloseStart;

    [Tooltip("Called when closing animation completes")]
    public UnityEvent onCloseComplete;

    // Private variables
    private RectTransform rectTransform;
    /// <summary>
    /// Only Opening and Closing make Update animate; Open and Closed are at rest.
    /// </summary>
    private AnimationState currentState;
    /// <summary>
    /// Every animated start resets this to zero, so an interrupted animation runs the full duration
    /// again from wherever the angle currently is.
    /// </summary>
    private float animationTimer;
    private float startAngle;
    /// <summary>
    /// Copied from targetAngle or closedAngle when an animation starts, so setter calls made
    /// afterwards do not change an animation already in flight.
    /// </summary>
    private float currentTargetAngle;

    /// <summary>
    /// Places the element at its initial angle without firing any events.
    /// </summary>
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        if (startOpen)
        {
            currentState = AnimationState.Open;
            SetRotationAngle(targetAngle);
        }
        else
        {
            currentState = AnimationState.Closed;
            SetRotationAngle(closedAngle);
        }
    }

    private void Update()
    {
        if (currentState == AnimationState.Opening || currentState == AnimationState.Closing)
        {
            AnimateRotation();
        }
    }

    /// <summary>
    /// Opens the UI element by animating to the target angle
    /// </summary>
    public void Open()
    {
        // A repeated Open while open or opening does nothing, so the timer is not reset and
        // onOpenStart does not fire twice.
        if (currentState == AnimationState.Open || currentState == AnimationState.Opening)
            return;

        currentState = AnimationState.Opening;
        animationTimer = 0f;
        // Euler angles read back in the 0 to 360 range, so the reading is unwrapped to the value
        // within 180 degrees of closedAngle. For example, with closedAngle 0 a reading of 350
        // gives DeltaAngle -10, so the lerp runs from -10 up to 90 instead of from 350 down to 90.
        startAngle = closedAngle + Mathf.DeltaAngle(closedAngle, GetCurrentRotationAngle());
        currentTargetAngle = targetAngle;
        onOpenStart?.Invoke();
    }

    /// <summary>
    /// Closes the UI element by animating to the closed angle
    /// </summary>
    public void Close()
    {
        if (currentState == AnimationState.Closed || currentState == AnimationState.Closing)
            return;

        currentState = AnimationState.Closing;
        animationTimer = 0f;
        // Uses the same unwrapping, anchored on targetAngle. For example, with targetAngle -90 a
        // reading of 270 gives DeltaAngle 0, so the lerp runs from -90 to 0 instead of from 270 to
        // 0.
        startAngle = targetAngle + Mathf.DeltaAngle(targetAngle, GetCurrentRotationAngle());
        currentTargetAngle = closedAngle;
        onCloseStart?.Invoke();
    }

    /// <summary>
    /// Toggles between open and closed states
    /// </summary>
    public void Toggle()
    {
        // Opening counts as open, so toggling mid-opening reverses into Close from the current
        // angle, while Closed and Closing both lead to Open.
        if (currentState == AnimationState.Open || currentState == AnimationState.Opening)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    /// <summary>
    /// Instantly opens the UI element without animation
    /// </summary>
    public void OpenInstant()
    {
        // Sets the state unconditionally, which also ends any running animation because Update
        // only animates the moving states. Both events fire back to back, even when the element is
        // already open.
        currentState = AnimationState.Open;
        SetRotationAngle(targetAngle);
        onOpenStart?.Invoke();
        onOpenComplete?.Invoke();
    }

    /// <summary>
    /// Instantly closes the UI element without animation
    /// </summary>
    public void CloseInstant()
    {
        currentState = AnimationState.Closed;
        SetRotationAngle(closedAngle);
        onCloseStart?.Invoke();
        onCloseComplete?.Invoke();
    }

    private void AnimateRotation()
    {
        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        animationTimer += deltaTime;

        // For example, 0.2 s into a 0.5 s animation gives 0.4, and the frame that passes the
        // duration is clamped to exactly 1, so the angle lands on the target.
        float progress = Mathf.Clamp01(animationTimer / animationDuration);

        // Apply animation curve
        float curveValue = animationCurve.Evaluate(progress);

        // Interpolate rotation
        float currentAngle = Mathf.Lerp(startAngle, currentTargetAngle, curveValue);
        // Mathf.Lerp clamps the curve value to 0..1, so an overshooting curve cannot carry the
        // angle past either end.
        SetRotationAngle(currentAngle);

        // Check if animation is complete
        if (progress >= 1f)
        {
            // The state the animation started in decides which event fires, so an animation begun
            // by RotateBy also finishes as Open and fires onOpenComplete.
            if (currentState == AnimationState.Opening)
            {
                currentState = AnimationState.Open;
                onOpenComplete?.Invoke();
            }
            else if (currentState == AnimationState.Closing)
            {
                currentState = AnimationState.Closed;
                onCloseComplete?.Invoke();
            }
        }
    }

    private float GetCurrentRotationAngle()
    {
        Vector3 currentRotation = useLocalRotation ? rectTransform.localEulerAngles : rectTransform.eulerAngles;

        switch (rotationAxis)
        {
            case RotationAxis.Z:
                return currentRotation.z;
            case RotationAxis.X:
                return currentRotation.x;
            case RotationAxis.Y:
                return currentRotation.y;
            default:
                return 0f;
        }
    }

    private void SetRotationAngle(float angle)
    {
        // All three Euler components are read and only the chosen one is replaced, so the other
        // axes keep the values that were read back.
        Vector3 currentRotation = useLocalRotation ? rectTransform.localEulerAngles : rectTransform.eulerAngles;

        switch (rotationAxis)
        {
            case RotationAxis.Z:
                currentRotation.z = angle;
                break;
            case RotationAxis.X:
                currentRotation.x = angle;
                break;
            case RotationAxis.Y:
                currentRotation.y = angle;
                break;
        }

        if (useLocalRotation)
        {
            rectTransform.localEulerAngles = currentRotation;
        }
        else
        {
            rectTransform.eulerAngles = currentRotation;
        }
    }

    /// <summary>
    /// Returns the current animation state
    /// </summary>
    public AnimationState GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// Returns true if the UI is currently open (or opening)
    /// </summary>
    public bool IsOpen()
    {
        return currentState == AnimationState.Open || currentState == AnimationState.Opening;
    }

    /// <summary>
    /// Returns true if the UI is currently closed (or closing)
    /// </summary>
    public bool IsClosed()
    {
        return currentState == AnimationState.Closed || currentState == AnimationState.Closing;
    }

    /// <summary>
    /// Returns true if currently animating
    /// </summary>
    public bool IsAnimating()
    {
        return currentState == AnimationState.Opening || currentState == AnimationState.Closing;
    }

    /// <summary>
    /// Sets a new animation duration
    /// </summary>
    public void SetAnimationDuration(float duration)
    {
        // Values below 0.01 are raised to 0.01, which keeps the progress division finite.
        animationDuration = Mathf.Max(0.01f, duration);
    }

    /// <summary>
    /// Sets a new target rotation angle
    /// </summary>
    public void SetTargetAngle(float angle)
    {
        // Only the next Open or OpenInstant uses this value; an animation already running keeps
        // its captured target.
        targetAngle = angle;
    }

    /// <summary>
    /// Sets a new closed rotation angle
    /// </summary>
    public void SetClosedAngle(float angle)
    {
        closedAngle = angle;
    }

    /// <summary>
    /// Sets the rotation axis
    /// </summary>
    public void SetRotationAxis(RotationAxis axis)
    {
        // Takes effect on the next read or write, including mid-animation, where the captured
        // start angle is then applied to the new axis.
        rotationAxis = axis;
    }

    /// <summary>
    /// Returns the current animation progress (0-1)
    /// </summary>
    public float GetAnimationProgress()
    {
        // At rest, returns 1 for Open and 0 for Closed rather than the last timer value.
        if (!IsAnimating())
            return currentState == AnimationState.Open ? 1f : 0f;

        return Mathf.Clamp01(animationTimer / animationDuration);
    }

    /// <summary>
    /// Sets the rotation directly without animation
    /// </summary>
    public void SetRotation(float angle)
    {
        // Changes only the angle, not the state or events.
        SetRotationAngle(angle);
    }

    /// <summary>
    /// Gets the current rotation angle
    /// </summary>
    public float GetCurrentAngle()
    {
        return GetCurrentRotationAngle();
    }

    /// <summary>
    /// Rotates by a specific amount, animated or instantly
    /// </summary>
    public void RotateBy(float degrees, bool animate = true)
    {
        // Unlike Open and Close, this uses the raw 0..360 reading with no unwrapping, so the
        // animation spans exactly the given number of degrees from it.
        float currentAngle = GetCurrentRotationAngle();
        float targetAngleValue = currentAngle + degrees;

        if (animate)
        {
            // The animated path reuses the Opening state, so onOpenStart fires here and the
            // rotation ends in the Open state.
            currentState = AnimationState.Opening;
            animationTimer = 0f;
            startAngle = currentAngle;
            currentTargetAngle = targetAngleValue;
            onOpenStart?.Invoke();
        }
        else
        {
            // The instant path changes only the angle and leaves the state unchanged.
            SetRotationAngle(targetAngleValue);
        }
    }
}
