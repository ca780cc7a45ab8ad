/*
 * Shows one shared tooltip panel beside the mouse after tooltipTimer seconds for registered
 * ITooltip buttons. At Start it measures each message's width once by writing the text into
 * fakeFullNamePanelText and waiting a frame, so preferredWidth reflects the new text. That width
 * is stored on the tooltip and used for placement.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public class ZoneEditorUITooltips : MonoBehaviour
{
    public TMP_Text fakeFullNamePanelText;
    public TMP_Text tooltipMessageText;
    public GameObject tooltipPanel;
    float tooltipTimer = 2.6f;
    bool tooltipActive;
    Coroutine tooltipCoroutine;

    public List<ITooltip> tooltipsList = new List<ITooltip>();

    public void Start()
    {
        // An empty list skips measuring, so buttons that register later keep a messageWidth of 0.
        if (tooltipsList.Count == 0)
        {
            Debug.LogError("Tooltips List is empty!");
            return;
        }

        StartCoroutine(SetTooltipWidth());
    }

    public void DisplayTooltip(ITooltip tooltip)
    {

        tooltipActive = true;

        if (tooltipCoroutine != null)
            StopCoroutine(tooltipCoroutine);

        tooltipMessageText.text = tooltip.displayMessage;
        // For example, a pointer at (400,300), offset (10,0,0), width 80 and sign -1 gives
        // (400,300) minus (50,0,0), which is (350,300).
        tooltipPanel.transform.position = Input.mousePosition + (tooltip.tooltipSideSign * (tooltip.positionOffset +
         new Vector3(tooltip.messageWidth / 2f, 0, 0)));

        tooltipCoroutine = StartCoroutine(TooltipTimer());
    }

    public void HideTooltip()
    {
        tooltipActive = false;

        if (tooltipCoroutine != null)
            StopCoroutine(tooltipCoroutine);

        tooltipPanel.SetActive(false);
    }

    public IEnumerator TooltipTimer()
    {
        // This wait uses scaled time, so with Time.timeScale at zero the panel never appears.
        yield return new WaitForSeconds(tooltipTimer);

        if (tooltipActive)
        {
            tooltipPanel.SetActive(true);
        }
    }


    IEnumerator SetTooltipWidth()
    {
        for (int i = 0; i < tooltipsList.Count; i++)
        {
            var tooltip = tooltipsList[i];
            fakeFullNamePanelText.text = tooltip.displayMessage;
            yield return null;
            tooltip.messageWidth = fakeFullNamePanelText.preferredWidth;
        }
    }
}
