// A zone-editor button with a delayed tooltip (ZoneEditorUITooltips places it beside the pointer).
using UnityEngine;

public interface ITooltip
{
    string displayMessage { get; }
    Vector3 positionOffset { get; }
    float messageWidth { get; set; }
    int tooltipSideSign { get; }
}
