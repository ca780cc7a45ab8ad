// Stand-in for the global `Outline` the project uses two ways: as uGUI's Outline effect (effectColor, effectDistance) and as the
// QuickOutline-style mesh outline (OutlineColor, OutlineWidth). One class carries both; nothing is drawn. There is no
// UnityEngine.UI.Outline, so `Outline` binds to this class with or without `using UnityEngine.UI`.
using UnityEngine;

public class Outline : MonoBehaviour
{
    // uGUI effect
    [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

    // mesh outline
    [SerializeField] private Color outlineColor = Color.white;
    [SerializeField] private float outlineWidth = 2f;

    public Color effectColor
    {
        get => m_EffectColor;
        set => m_EffectColor = value;
    }

    public Vector2 effectDistance
    {
        get => m_EffectDistance;
        set => m_EffectDistance = value;
    }

    public Color OutlineColor
    {
        get => outlineColor;
        set => outlineColor = value;
    }

    public float OutlineWidth
    {
        get => outlineWidth;
        set => outlineWidth = value;
    }
}
