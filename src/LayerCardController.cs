/*
 * Exposes the layer name shown on a card as its tooltip text, or an empty string without a text
 * field.
 */
using TMPro;
using UnityEngine;

public class LayerCardController : MonoBehaviour, ITooltipProvider
{
    [Header("References")]
    [Tooltip("Text field displaying the layer name.")]
    [SerializeField] private TextMeshProUGUI layerName;

    public string TooltipText => layerName != null ? layerName.text : "";
}
