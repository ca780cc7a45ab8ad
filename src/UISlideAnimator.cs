/*
 * Slides one edge of a UI element's RectTransform offsets between a closed value and an open
 * value, using a four-state machine. Open, Close and Toggle capture the current edge value and a
 * target, then enter Opening or Closing. Update drives AnimateOffset until the duration has
 * elapsed. GetCurrentOffsetValue and SetOffsetValue convert between one signed number and the
 * chosen component of offsetMin or offsetMax, so the rest of the class never deals with which edge
 * is in use.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class UISlideAnimator : MonoBehaviour
{
    public enum AnimationState
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    public enum SlideDirection
    {
        Top,
        Bottom,
        Left,
        Right,
    }

    [Header("Animation Settings")]
    [Tooltip("Which edge value to animate (Top/Bottom/Left/Right)")]
    [SerializeField]
    private SlideDirection direction = SlideDirection.Bottom;

    [Tooltip("Target value for the selected edge when open (in pixels)")]
    [SerializeField]
    private float targetValue = 100f;

    [Tooltip("Start value for the selected edge when closed (in pixels)")]
    [SerializeField]
    private float closedValue = 0f;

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
    /// Only Opening and Closing make Update call AnimateOffset.
    /// </summary>
    private AnimationState currentState;
    /// <summary>
    /// Open and Close reset this to zero, so reversing mid-slide runs the full duration again from
    /// the current value.
    /// </summary>
    private float animationTimer;
    private float startValue;
    /// <summary>
    /// Copied from targetValue or closedValue when an animation starts, so setter calls made
    /// afterwards do not affect a slide already in flight.
    /// </summary>
    private float currentTargetValue;

    /// <summary>
    /// Applies the starting edge value without firing events.
    /// </summary>
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        if (startOpen)
        {
            currentState = AnimationState.Open;
            SetOffsetValue(targetValue);
        }
        else
        {
            currentState = AnimationState.Closed;
            SetOffsetValue(closedValue);
        }
    }

    private void Update()
    {
        if (currentState == AnimationState.Opening || currentState == AnimationState.Closing)
        {
            AnimateOffset();
        }
    }

    /// <summary>
    /// Opens the UI element by animating to the target value
    /// </summary>
    public void Open()
    {
        // Repeated Open calls while open or opening are ignored, so the timer and the events do
        // not restart.
        if (currentState == AnimationState.Open || currentState == AnimationState.Opening)
            return;

        currentState = AnimationState.Opening;
        animationTimer = 0f;
        // Offsets do not wrap around, so the current reading is used directly as the start. An
        // interrupted Close therefore resumes from the partly slid edge.
        startValue = GetCurrentOffsetValue();
        currentTargetValue = targetValue;
        onOpenStart?.Invoke();
    }

    /// <summary>
    /// Closes the UI element by animating to the closed value
    /// </summary>
    public void Close()
    {
        if (currentState == AnimationState.Closed || currentState == AnimationState.Closing)
            return;

        currentState = AnimationState.Closing;
        animationTimer = 0f;
        startValue = GetCurrentOffsetValue();
        currentTargetValue = closedValue;
        onCloseStart?.Invoke();
    }

    /// <summary>
    /// Toggles between open and closed states
    /// </summary>
    public void Toggle()
    {
        // Opening counts as open, so Toggle during an opening slide reverses into Close.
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
        // Sets the state unconditionally, ending any running slide, then fires both events
        // together.
        currentState = AnimationState.Open;
        SetOffsetValue(targetValue);
        onOpenStart?.Invoke();
        onOpenComplete?.Invoke();
    }

    /// <summary>
    /// Instantly closes the UI element without animation
    /// </summary>
    public void CloseInstant()
    {
        currentState = AnimationState.Closed;
        SetOffsetValue(closedValue);
        onCloseStart?.Invoke();
        onCloseComplete?.Invoke();
    }

    private void AnimateOffset()
    {
        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        animationTimer += deltaTime;

        // For example, 0.1 s into a 0.5 s slide gives progress 0.2, and the frame that passes the
        // duration is clamped to 1, so the edge lands exactly on the target.
        float progress = Mathf.Clamp01(animationTimer / animationDuration);

        // Apply animation curve
        float curveValue = animationCurve.Evaluate(progress);

        // Interpolate the selected edge value
        float currentValue = Mathf.Lerp(startValue, currentTargetValue, curveValue);
        // Mathf.Lerp clamps the curve value to 0..1, so curve overshoot cannot push the edge past
        // either end.
        SetOffsetValue(currentValue);

        // Check if animation is complete
        if (progress >= 1f)
        {
            // The state the slide started in decides which completion event fires and which rest
            // state follows.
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

    /// <summary>
    /// Maps the chosen edge to one signed number in which a positive value insets the edge from its
    /// anchor on every side. offsetMin is used as is for Bottom and Left, and offsetMax is negated
    /// for Top and Right.
    /// </summary>
    private float GetCurrentOffsetValue()
    {
        switch (direction)
        {
            case SlideDirection.Bottom:
                return rectTransform.offsetMin.y;
            case SlideDirection.Left:
                return rectTransform.offsetMin.x;
            case SlideDirection.Top:
                // For example, an offsetMax.y of -100 puts the top edge 100 below its anchor and
                // reads back as 100.
                return -rectTransform.offsetMax.y;
            case SlideDirection.Right:
                return -rectTransform.offsetMax.x;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Inverse of GetCurrentOffsetValue. Only the chosen component is written, so the opposite edge
    /// stays put and the rect is resized rather than moved.
    /// </summary>
    private void SetOffsetValue(float value)
    {
        switch (direction)
        {
            case SlideDirection.Bottom:
                rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, value);
                break;
            case SlideDirection.Left:
                rectTransform.offsetMin = new Vector2(value, rectTransform.offsetMin.y);
                break;
            case SlideDirection.Top:
                // Negated so that a value of 100 gives offsetMax.y -100, which matches what
                // GetCurrentOffsetValue reads back.
                rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -value);
                break;
            case SlideDirection.Right:
                rectTransform.offsetMax = new Vector2(-value, rectTransform.offsetMax.y);
                break;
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
        // Sets a floor of 0.01 on the duration so the progress division stays finite.
        animationDuration = Mathf.Max(0.01f, duration);
    }

    /// <summary>
    /// Sets a new target value for the selected edge
    /// </summary>
    public void SetTargetValue(float value)
    {
        // Only the next Open or OpenInstant reads this value; a running slide keeps its captured
        // target.
        targetValue = value;
    }

    /// <summary>
    /// Sets a new closed value for the selected edge
    /// </summary>
    public void SetClosedValue(float value)
    {
        closedValue = value;
    }

    /// <summary>
    /// Sets the slide direction at runtime
    /// </summary>
    public void SetDirection(SlideDirection newDirection)
    {
        // Takes effect immediately, including mid-slide. The captured start value is then written
        // to the new edge, and the edge that was being animated stays where it was.
        direction = newDirection;
    }

    /// <summary>
    /// Returns the current animation progress (0-1)
    /// </summary>
    public float GetAnimationProgress()
    {
        // At rest, returns 1 for Open and 0 for Closed instead of the last timer value.
        if (!IsAnimating())
            return currentState == AnimationState.Open ? 1f : 0f;

        return Mathf.Clamp01(animationTimer / animationDuration);
    }
}
