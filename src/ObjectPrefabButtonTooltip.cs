/*
 * Drives two pieces of shape-button UI: a rename panel that writes typed text into the zone
 * registered under currentRenameShapeID, and a full-name panel that appears only after a hover
 * delay. isCentredPanel picks which panel and input field ActivateRenamePanel,
 * SetPlaceholderNameText and RenameShape use, so all three must run with the same setting.
 * ActivateRenamePanel stores the id that RenameShape later looks up.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ObjectPrefabButtonTooltip : MonoBehaviour
{
    public TMP_Text showFullNamePanelText;
    public TMP_Text fakeFullNamePanelText;
    public Vector3 offset;
    public GameObject renamePanel;
    public GameObject showFullNamePanel;
    public GameObject renamePanelCentred;
    public GameObject renamePanelInbutton;
    public TMP_InputField inButtonInputField;
    public TMP_InputField centredButtonInputField;
    public bool isCentredPanel;
    public int currentRenameShapeID;
    bool canToggleOn;
    float hoverTimer = 2.6f;
    Coroutine fullNameCoroutine;

    public void ActivateRenamePanel(Vector3 position, int shapeID)
    {
        currentRenameShapeID = shapeID;
        if (isCentredPanel)
        {
            renamePanelCentred.SetActive(true);
        }
        else
        {
            renamePanelInbutton.SetActive(true);
            // Only the in-button layout moves renamePanel to the given position. The centred panel
            // stays where it is.
            renamePanel.transform.position = position;
        }
    }

    public void SetPlaceholderNameText(string zoneName)
    {
        if (isCentredPanel)
        {
            centredButtonInputField.placeholder.GetComponent<TextMeshProUGUI>().text = zoneName;
        }
        else
        {
            inButtonInputField.placeholder.GetComponent<TextMeshProUGUI>().text = zoneName;
        }
    }
    public void RenameShape()
    {
        // If no zone is registered under the id, the method only logs and nothing is renamed.
        bool shapeFound = SingletonMonoBehaviour<ZoneManager>.instance.createdZones.TryGetValue(currentRenameShapeID, out Zone zone);
        if (shapeFound)
        {
            if (isCentredPanel)
            {
                zone.zoneName = centredButtonInputField.text;
            }
            else
            {
                zone.zoneName = inButtonInputField.text;
            }
            zone.zoneButton.name = zone.zoneName;
            fakeFullNamePanelText.text = zone.zoneName;

        }
        else
        {
            Debug.Log($"No shape found with key: {currentRenameShapeID}");
        }
    }

    public void DisplayFullName(Vector3 position, string shapeName, float width)
    {
        // Stopping the earlier timer makes a quick re-hover restart the delay instead of stacking
        // several coroutines.
        if (fullNameCoroutine != null)
            StopCoroutine(fullNameCoroutine);
        canToggleOn = true;
        showFullNamePanelText.text = shapeName;
        // The panel is shifted right by half the button width plus offset. For example, a width of
        // 120 with a zero offset places it 60 units right of position.
        showFullNamePanel.transform.position = position + offset + new Vector3(width / 2,0,0);
        fullNameCoroutine = StartCoroutine(FullNameDisplayTimer());
    }

    public void HideFullName()
    {
        canToggleOn = false;
        showFullNamePanel.SetActive(false);
    }

    IEnumerator FullNameDisplayTimer()
    {
        // Real time is used, so the delay runs out even while Time.timeScale is zero. HideFullName
        // clears canToggleOn, so leaving before the delay ends keeps the panel hidden.
        yield return new WaitForSecondsRealtime(hoverTimer);

        if (canToggleOn)
        {
            showFullNamePanel.SetActive(true);
        }
    }

}
