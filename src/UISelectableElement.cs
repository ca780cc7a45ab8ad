/*
 * Toggles a selected state on a UI Graphic and an optional second Graphic, animating each one's
 * color with DOTween between stored normal colors and configurable selected colors. Clicks call
 * Select or Deselect. Those two return early on repeats, switch a sibling UIColorHoverEffect off
 * or on, start the color tween and raise OnSelected or OnDeselected for listeners such as
 * UISelectableMenu. Awake must run before any tween, since it stores graphic1 and the starting
 * colors. Setters retarget the palette currently shown, and the Snap methods jump to a palette
 * without tweening.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;

[RequireComponent(typeof(Graphic))]
public class UISelectableElement : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    [Header("Selection Colors")]
    [Tooltip("Target color for the first graphic when selected.")]
    [SerializeField] private Color selectedColor1 = new Color(0.8f, 0.8f, 1f, 1f);
    [Tooltip("Target color for the second graphic when selected.")]
    [SerializeField] private Color selectedColor2 = new Color(0.8f, 0.8f, 1f, 1f);

    [Header("Graphic 2 (Optional)")]
    [Tooltip("Second graphic to affect (optional).")]
    [SerializeField] private Graphic graphic2;

    [Header("Settings")]
    [Tooltip("Duration of the color transition in seconds.")]
    [SerializeField] private float duration = 0.2f;
    [Tooltip("DOTween easing applied to the transition.")]
    [SerializeField] private Ease easeType = Ease.OutQuad;
    [Tooltip("Should clicking this element toggle selection?")]
    [SerializeField] private bool clickToSelect = true;
    [Tooltip("Use unscaled time (ignores Time.timeScale).")]
    [SerializeField] private bool useUnscaledTime = false;

    [Header("Events")]
    public UnityEvent OnSelected;
    public UnityEvent OnDeselected;

    private Graphic graphic1;
    /// <summary>
    /// Captured from the graphics in Awake, so whatever color a Graphic has at that moment becomes
    /// its deselected target. SetGraphic2, the SetNormalColor methods and
    /// UpdateNormalColorsToCurrent change it later.
    /// </summary>
    private Color normalColor1;
    private Color normalColor2;
    /// <summary>
    /// Kept so that a new transition, or disabling the component, can kill the running tween before
    /// another one writes to the same color.
    /// </summary>
    private Tweener tween1;
    private Tweener tween2;
    private bool isSelected = false;
    private UIColorHoverEffect hoverEffect;

    private void Awake()
    {
        graphic1 = GetComponent<Graphic>();
        if (graphic1 == null)
        {
            Debug.LogError($"UISelectableElement: No Graphic found on '{gameObject.name}'.");
            enabled = false;
            return;
        }

        // Awake runs before the selected state can change, so the Inspector color of graphic1 is
        // treated as its normal color.
        normalColor1 = graphic1.color;

        if (graphic2 != null)
        {
            normalColor2 = graphic2.color;
        }

        hoverEffect = GetComponent<UIColorHoverEffect>();
    }

    private void OnDisable()
    {
        KillTweens();
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!clickToSelect) return;

        if (isSelected)
        {
            Deselect();
        }
        else
        {
            Select();
        }
    }

    public void Select()
    {
        // Repeated calls return early, so OnSelected fires only when the state actually changes.
        if (isSelected) return;

        isSelected = true;

        if (hoverEffect != null)
        {
            // The hover effect is switched off for as long as the element stays selected and is
            // switched back on in Deselect.
            hoverEffect.SetEnabled(false);
        }

        TweenTo(selectedColor1, selectedColor2);
        // The tween starts before the event is raised, so a listener that deselects other
        // elements, as UISelectableMenu does in single-select mode, starts their transitions
        // within this same call.
        OnSelected?.Invoke();
    }

    public void Deselect()
    {
        if (!isSelected) return;

        isSelected = false;

        if (hoverEffect != null)
        {
            hoverEffect.SetEnabled(true);
        }

        TweenTo(normalColor1, normalColor2);
        OnDeselected?.Invoke();
    }

    private void TweenTo(Color color1, Color color2)
    {
        // Killing first stops an unfinished transition toward the old palette from competing with
        // the new one on the same color.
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

    public bool IsSelected()
    {
        return isSelected;
    }

    public void SetClickToSelect(bool value)
    {
        clickToSelect = value;
    }

    public void SetNormalColor1(Color color)
    {
        normalColor1 = color;

        // Only the palette currently shown is retweened. Changing normal colors while selected
        // just stores them for the next Deselect.
        if (!isSelected)
        {
            TweenTo(normalColor1, normalColor2);
        }
    }

    public void SetNormalColor2(Color color)
    {
        normalColor2 = color;

        if (!isSelected)
        {
            TweenTo(normalColor1, normalColor2);
        }
    }

    public void SetNormalColors(Color color1, Color color2)
    {
        normalColor1 = color1;
        normalColor2 = color2;

        if (!isSelected)
        {
            TweenTo(normalColor1, normalColor2);
        }
    }

    /// <summary>
    /// Records the graphics' present colors as the normal palette without starting a tween.
    /// </summary>
    public void UpdateNormalColorsToCurrent()
    {
        if (graphic1 != null)
        {
            normalColor1 = graphic1.color;
        }
        if (graphic2 != null)
        {
            normalColor2 = graphic2.color;
        }
    }

    public void SetSelectedColor1(Color color)
    {
        selectedColor1 = color;

        if (isSelected)
        {
            TweenTo(selectedColor1, selectedColor2);
        }
    }

    public void SetSelectedColor2(Color color)
    {
        selectedColor2 = color;

        if (isSelected)
        {
            TweenTo(selectedColor1, selectedColor2);
        }
    }

    public void SetSelectedColors(Color color1, Color color2)
    {
        selectedColor1 = color1;
        selectedColor2 = color2;

        if (isSelected)
        {
            TweenTo(selectedColor1, selectedColor2);
        }
    }

    /// <summary>
    /// Tweens are killed first so that a running transition does not overwrite the snapped color on
    /// its next update. isSelected is left unchanged and no event fires.
    /// </summary>
    public void SnapToNormalColors()
    {
        KillTweens();
        if (graphic1 != null)
        {
            graphic1.color = normalColor1;
        }
        if (graphic2 != null)
        {
            graphic2.color = normalColor2;
        }
    }

    public void SnapToSelectedColors()
    {
        KillTweens();
        if (graphic1 != null)
        {
            graphic1.color = selectedColor1;
        }
        if (graphic2 != null)
        {
            graphic2.color = selectedColor2;
        }
    }

    /// <summary>
    /// Takes the new graphic's current color as its normal color and starts no tween.
    /// </summary>
    public void SetGraphic2(Graphic newGraphic)
    {
        graphic2 = newGraphic;
        if (graphic2 != null)
        {
            normalColor2 = graphic2.color;
        }
    }

    public Color GetNormalColor1()
    {
        return normalColor1;
    }

    public Color GetNormalColor2()
    {
        return normalColor2;
    }

    public Color GetSelectedColor1()
    {
        return selectedColor1;
    }

    public Color GetSelectedColor2()
    {
        return selectedColor2;
    }

    public Graphic GetGraphic1()
    {
        return graphic1;
    }

    public Graphic GetGraphic2()
    {
        return graphic2;
    }
}
