/*
 * Registers this button with the scene's ZoneEditorUITooltips and asks it to show this message on
 * pointer enter and hide it on exit, disable or destroy. The manager multiplies the offset by
 * tooltipSideSign, so isOnOriginSide flips which side the tooltip appears on. The manager fills in
 * messageWidth.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZoneEditorUIButton : MonoBehaviour, ITooltip, IPointerEnterHandler, IPointerExitHandler
{
    public ZoneEditorUITooltips ZoneEditorUITooltips { get; set; }

    [SerializeField]
    private string tooltipDisplayMessage;

    [SerializeField]
    private Vector3 tooltipPositionOffset;

    public string displayMessage
    {
        get
        {
            return this.tooltipDisplayMessage;
        }
        set
        {
            this.tooltipDisplayMessage = value;
        }
    }

    public Vector3 positionOffset
    {
        get
        {
            return tooltipPositionOffset;
        }
        set
        {
            tooltipPositionOffset = value;
        }
    }

    public float messageWidth { get; set; }

    public int tooltipSideSign { get; set; }

    public bool isOnOriginSide;

    void Awake()
    {
        // Registering in Awake puts buttons that exist at scene load into the list before the
        // manager's Start measures their widths.
        ZoneEditorUITooltips = FindObjectOfType<ZoneEditorUITooltips>();
        tooltipSideSign = isOnOriginSide ? 1 : -1;
        ZoneEditorUITooltips.tooltipsList.Add(this);
    }

    public  void  OnPointerEnter (PointerEventData eventData)
    {
        ZoneEditorUITooltips.DisplayTooltip(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ZoneEditorUITooltips.HideTooltip();
    }

    private void OnDisable()
    {
        ZoneEditorUITooltips.HideTooltip();
    }

    private void OnDestroy()
    {
        ZoneEditorUITooltips.HideTooltip();
    }
}
