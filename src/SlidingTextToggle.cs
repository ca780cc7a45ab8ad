using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SlidingTextToggle : MonoBehaviour
{
    [Header("Refs")]
    public Toggle toggle;
    public RectTransform handle; // the handle that slides
    public Image trackImage;
    public Image handleImage;
    public TextMeshProUGUI labelX; // "X"
    public TextMeshProUGUI labelY; // "Y"

    [Header("Positions")]
    public Vector2 offPos = new Vector2(-40f, 0f);
    public Vector2 onPos = new Vector2(40f, 0f);

    [Header("Colors")]
    // track: dark on off, blue on on
    public Color trackOff = new Color(0.25f, 0.25f, 0.25f, 1f);
    public Color trackOn = new Color(0.2f, 0.55f, 1f, 1f);

    // handle: keep white always
    public Color handleOff = Color.white;
    public Color handleOn = Color.white;

    // text: swap colors
    public Color textSelected = Color.white;
    public Color textUnselected = new Color(1f, 1f, 1f, 0.45f);

    [Header("Anim")]
    public float duration = 0.18f;
    public AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);

    // internals
    float t;
    float tTarget;
    float vel;

    void Reset()
    {
        toggle = GetComponent<Toggle>();
    }

    void Awake()
    {
        if (!toggle) toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleChanged);

        t = toggle.isOn ? 1f : 0f;
        tTarget = t;
        Apply(t);
    }

    void OnDestroy()
    {
        if (toggle) toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }

    void OnToggleChanged(bool isOn)
    {
        tTarget = isOn ? 1f : 0f;
    }

    void Update()
    {
        // smooth approach to target
        if (!Mathf.Approximately(t, tTarget))
        {
            // fixed duration smoothing (no spring)
            float step = Time.unscaledDeltaTime / Mathf.Max(0.001f, duration);
            t = Mathf.MoveTowards(t, tTarget, step);

            float eased = ease.Evaluate(t);
            Apply(eased);
        }
    }

    void Apply(float v)
    {
        // move handle
        handle.anchoredPosition = Vector2.LerpUnclamped(offPos, onPos, v);

        // track color
        trackImage.color = Color.LerpUnclamped(trackOff, trackOn, v);

        // handle color (both default to white)
        handleImage.color = Color.LerpUnclamped(handleOff, handleOn, v);

        // text: X goes white -> dim, Y goes dim -> white
        labelX.color = Color.LerpUnclamped(textSelected, textUnselected, v);
        labelY.color = Color.LerpUnclamped(textUnselected, textSelected, v);
    }
}
