/*
 * Supplies inspector-set tooltip text through ITooltipProvider; requires a UITooltipTrigger.
 */
using UnityEngine;

[RequireComponent(typeof(UITooltipTrigger))]
public class TooltipProvider : MonoBehaviour, ITooltipProvider
{
    [SerializeField]
    private string tooltip;

    public string TooltipText => tooltip;
}
