using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class UIColorHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Graphic 1 (Auto-detected)")]
    [Tooltip("Target color for the first graphic on hover.")]
    [SerializeField]
    private Color targetColor1 = Color.white;

    [Header("Graphic 2 (Optional)")]
    [Tooltip("Second graphic to affect (optional).")]
    [SerializeField]
    private Graphic graphic2 = null;

    [Tooltip("Target color for the second graphic on hover.")]
    [SerializeField]
    private Color targetColor2 = Color.white;

    [Header("Settings")]
    [Tooltip("Duration of the color transition in seconds.")]
    [SerializeField]
    private float duration = 0.2f;

    [Tooltip("DOTween easing applied to the transition.")]
    [SerializeField]
    private Ease easeType = Ease.OutQuad;

    [Tooltip("Use unscaled time (ignores Time.timeScale).")]
    [SerializeField]
    private bool useUnscaledTime = false;

    [Header("Options")]
    [Tooltip("Disable to suppress the hover effect without removing the component.")]
    [SerializeField]
    private bool isEnabled = true;

    private Graphic graphic1;
    private Color startColor1;
    private Color startColor2;
    private Tweener tween1;
    private Tweener tween2;
    private bool isHovering = false;

    void Awake()
    {
        graphic1 = GetComponent<Graphic>();

        if (graphic1 == null)
        {
            Debug.LogError($"UIColorHoverEffect: No Graphic found on '{gameObject.name}'.");
            enabled = false;
            return;
        }

        startColor1 = graphic1.color;

        if (graphic2 != null)
            startColor2 = graphic2.color;
    }

    void OnEnable()
    {
        if (isHovering)
            SnapToTargetColors();
        else
            SnapToStartColors();
    }

    void OnDisable()
    {
        KillTweens();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isEnabled) return;

        isHovering = true;
        TweenTo(targetColor1, targetColor2);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isEnabled) return;

        isHovering = false;
        TweenTo(startColor1, startColor2);
    }

    private void TweenTo(Color color1, Color color2)
    {
        KillTweens();

        tween1 = graphic1.DOColor(color1, duration)
            .SetEase(easeType)
            .SetUpdate(useUnscaledTime);

        if (graphic2 != null)
        {
            tween2 = graphic2.DOColor(color2, duration)
                .SetEase(easeType)
                .SetUpdate(useUnscaledTime);
        }
    }

    private void KillTweens()
    {
        tween1?.Kill();
        tween2?.Kill();
    }

    /// <summary>
    /// Enables or disables the hover effect at runtime.
    /// </summary>
    public void SetEnabled(bool value)
    {
        isEnabled = value;

        if (!value)
        {
            KillTweens();
            TweenTo(startColor1, startColor2);
        }
    }

    /// <summary>
    /// Overrides the start (rest) color for graphic 1 at runtime.
    /// </summary>
    public void SetStartColor1(Color color)
    {
        startColor1 = color;
        if (!isHovering)
            TweenTo(startColor1, startColor2);
    }

    /// <summary>
    /// Overrides the start (rest) color for graphic 2 at runtime.
    /// </summary>
    public void SetStartColor2(Color color)
    {
        startColor2 = color;
        if (!isHovering)
            TweenTo(startColor1, startColor2);
    }

    /// <summary>
    /// Overrides both start (rest) colors at runtime.
    /// </summary>
    public void SetStartColors(Color color1, Color color2)
    {
        startColor1 = color1;
        startColor2 = color2;
        if (!isHovering)
            TweenTo(startColor1, startColor2);
    }

    /// <summary>
    /// Snapshots the current colors of both graphics (useful after external changes).
    /// </summary>
    public void UpdateStartColorsToCurrent()
    {
        if (graphic1 != null)
            startColor1 = graphic1.color;
        if (graphic2 != null)
            startColor2 = graphic2.color;
    }

    /// <summary>
    /// Sets the target color for the first graphic at runtime.
    /// </summary>
    public void SetTargetColor1(Color color)
    {
        targetColor1 = color;
        if (isHovering)
            TweenTo(targetColor1, targetColor2);
    }

    /// <summary>
    /// Sets the target color for the second graphic at runtime.
    /// </summary>
    public void SetTargetColor2(Color color)
    {
        targetColor2 = color;
        if (isHovering)
            TweenTo(targetColor1, targetColor2);
    }

    /// <summary>
    /// Sets both target colors at runtime.
    /// </summary>
    public void SetTargetColors(Color color1, Color color2)
    {
        targetColor1 = color1;
        targetColor2 = color2;
        if (isHovering)
            TweenTo(targetColor1, targetColor2);
    }

    /// <summary>
    /// Assigns a new Graphic to use as the second graphic at runtime.
    /// </summary>
    public void SetGraphic2(Graphic newGraphic)
    {
        graphic2 = newGraphic;
        if (graphic2 != null)
            startColor2 = graphic2.color;
    }

    /// <summary>
    /// Instantly snaps both graphics back to their resting colors without animation.
    /// </summary>
    public void SnapToStartColors()
    {
        KillTweens();
        if (graphic1 != null) graphic1.color = startColor1;
        if (graphic2 != null) graphic2.color = startColor2;
    }

    /// <summary>
    /// Instantly snaps both graphics to their hover colors without animation.
    /// </summary>
    public void SnapToTargetColors()
    {
        KillTweens();
        if (graphic1 != null) graphic1.color = targetColor1;
        if (graphic2 != null) graphic2.color = targetColor2;
    }

    /// <summary>Returns true if the pointer is currently hovering over this object.</summary>
    public bool IsHovering()
    {
        return isHovering;
    }

    /// <summary>Returns the current resting color of the first graphic.</summary>
    public Color GetStartColor1()
    {
        return startColor1;
    }

    /// <summary>Returns the current resting color of the second graphic.</summary>
    public Color GetStartColor2()
    {
        return startColor2;
    }

    /// <summary>Returns the current target color of the first graphic.</summary>
    public Color GetTargetColor1()
    {
        return targetColor1;
    }

    /// <summary>Returns the current target color of the second graphic.</summary>
    public Color GetTargetColor2()
    {
        return targetColor2;
    }

    /// <summary>Returns the Graphic reference for the first graphic.</summary>
    public Graphic GetGraphic1()
    {
        return graphic1;
    }

    /// <summary>Returns the Graphic reference for the second graphic (may be null).</summary>
    public Graphic GetGraphic2()
    {
        return graphic2;
    }
}
