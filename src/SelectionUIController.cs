/*
 * Switches the selection side panel between zone, knot, tangent, edge and empty views, and wires
 * its toggles and buttons to the managers. Every selection handler ends in either
 * ActivateForGivenPanelOnSelect, which turns all sub-panels off and then turns the requested one
 * on, or DeselectForAll, which hides the selection panel and shows the no-selection panel. The
 * zone handlers also fill in the name, area and bounds display, summing the areas when several
 * zones are selected.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.VisualScripting;
using Unity.Mathematics;
using Unity.Profiling;
using UnityEngine.Rendering;

public class SelectionUIController : SingletonMonoBehaviour<SelectionUIController>
{
    [Header("UI Elements")]

    [SerializeField]
    private TextMeshProUGUI selectedZoneNameText;

    [SerializeField]
    private TextMeshProUGUI selectedZoneAreaText;

    [SerializeField]
    private Toggle displayLengthToggle;

    [SerializeField]
    private Toggle zoneSnapToggle;

    [SerializeField]
    private Toggle zoneBoundsToggle;

    [SerializeField]
    public Toggle angleToggle;

    [SerializeField]
    public Button resetTangentButton;

    [SerializeField]
    public Button changeLengthButton;

    [SerializeField]
    public TMP_InputField lengthInputField;
    
    [SerializeField]
    public TMP_Dropdown knotMovementTypeDropdown;

    [Header("Panels")]

    [SerializeField]
    private GameObject multipleSelectedBackground;

    [SerializeField]
    private GameObject selectionPanel;

    [SerializeField]
    private GameObject noSelectionPanel;

    [SerializeField]
    private GameObject zoneSelectionPanel;

    [SerializeField]
    private GameObject edgeSelectionPanel;

    public GameObject knotSelectionPanel;
    public GameObject tangentSelectionMenu;

    void Start()
    {
        displayLengthToggle.onValueChanged.AddListener((x) =>
        {
            ZoneEdgeManager.instance.CalculateAllEdgeLengths(x);
        });
        
        // One toggle drives both knot snapping and zone snapping, so changing it here sets both
        // flags to the same value.
        zoneSnapToggle.onValueChanged.AddListener((x) =>
        {
            ZoneKnotManager.instance.isKnotSnapActive= x;
            ZoneManager.instance.isZoneSnapActive = x;
        });
        
        angleToggle.onValueChanged.AddListener((x) =>
        {
            // The flag is set before ShowAngleForSelectedKnot so that the refresh uses the new
            // visibility.
            ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.showAngleText = x;
            ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
        });
        
        zoneBoundsToggle.onValueChanged.AddListener((x) =>
        {
            ZoneManager.instance.SetZoneMeshBoundActiveness(x);
        });
        
        resetTangentButton.onClick.AddListener(() => 
        {
            ZoneKnotTangentManager.instance.ResetSelectedTangent();
        });

        changeLengthButton.onClick.AddListener(() =>
        {
            // The text is parsed with the invariant culture and AllowDecimalPoint only, so "2.5"
            // reads as 2.5 whatever the system locale. A comma, a sign, whitespace or empty text
            // makes float.Parse throw. The dropdown's index is passed on as the knot movement
            // type.
            ZoneEdgeManager.instance.ChangeSelectedEdgeLength(float.Parse(lengthInputField.text, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture), knotMovementTypeDropdown.value);
        });
    }

    public void OnZoneSelected(Zone selectedZone)
    {
        // With several zones selected, the name text is left as it was and the area shown is the
        // total of all selected zones.
        if (ZoneManager.instance.selectedZones.Count > 1)
        {
            multipleSelectedBackground.gameObject.SetActive(true);
            selectedZoneAreaText.text = ZoneManager.instance.GetTotalAreaOfSelectedZones().ToString("F1") + " m2";
            // SetIsOnWithoutNotify updates the toggle without running its listener, so showing the
            // state does not call SetZoneMeshBoundActiveness.
            zoneBoundsToggle.SetIsOnWithoutNotify(ZoneManager.instance.CheckSelectedZonesHaveActiveBounds());
        }
        else
        {
            multipleSelectedBackground.gameObject.SetActive(false);
            selectedZoneNameText.text = selectedZone.zoneName;
            selectedZoneAreaText.text = selectedZone.zoneMesh.area.ToString("F1") + " m2";
            zoneBoundsToggle.SetIsOnWithoutNotify(selectedZone.isBoundsActive);
        }

        ActivateForGivenPanelOnSelect(zoneSelectionPanel);
    }

    public void OnZoneDeselected(Zone selectedZone)
    {
        // The zone panel is activated first, and the zero-selection branch below replaces it with
        // the empty view.
        ActivateForGivenPanelOnSelect(zoneSelectionPanel);

        if (ZoneManager.instance.selectedZones.Count > 1)
        {
            multipleSelectedBackground.gameObject.SetActive(true);
            selectedZoneAreaText.text = ZoneManager.instance.GetTotalAreaOfSelectedZones().ToString("F1") + " m2";
        }
        else if (ZoneManager.instance.selectedZones.Count == 1)
        {
            // The panel shows the zone still selected, not the one just deselected.
            Zone remainingZone = ZoneManager.instance.selectedZones[0];
            multipleSelectedBackground.gameObject.SetActive(false);
            selectedZoneNameText.text = remainingZone.zoneName;
            selectedZoneAreaText.text = remainingZone.zoneMesh.area.ToString("F1") + " m2";
        }
        else
        {
            DeselectForAll();
            multipleSelectedBackground.gameObject.SetActive(false);
        }
    }

    public void OnKnotSelected()
    {
        ActivateForGivenPanelOnSelect(knotSelectionPanel);
        ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
    }

    public void OnKnotDeselected()
    {
        // The panel is hidden only when the last knot is deselected, while the angle display is
        // refreshed in every case.
        if (ZoneKnotManager.instance.selectedKnots.Count <= 0)
        {
            DeselectForAll();
        }
        
        ShowDistanceBetweenPoints.instance.angleAnnotationPrefab.ShowAngleForSelectedKnot();
    }

    public void OnTangentSelected()
    {
        ActivateForGivenPanelOnSelect(tangentSelectionMenu);
    }

    public void OnTangentDeselected()
    {
        // Leaving a tangent returns the panel to the knot view.
        ActivateForGivenPanelOnSelect(knotSelectionPanel);
    }

    public void OnEdgeSelected()
    {
        // The edge panel is shown only for exactly one selected edge. For any other count,
        // OnEdgeDeselected shows the empty view, so selecting a second edge hides the edge panel.
        if (ZoneEdgeManager.instance.selectedEdges.Count == 1)
        {
            ActivateForGivenPanelOnSelect(edgeSelectionPanel);
            return;
        }
        OnEdgeDeselected();
        
    }

    public void OnEdgeDeselected()
    {

        if (ZoneEdgeManager.instance.selectedEdges.Count == 1)
        {
            ActivateForGivenPanelOnSelect(edgeSelectionPanel);
            return;
        }

        DeselectForAll();
    }

    public void ActivateForGivenPanelOnSelect(GameObject panel)
    {
        // Every sub-panel, the no-selection panel included, is turned off before the given one is
        // turned on, so among them only the given panel stays active.
        selectionPanel.SetActive(true);

        zoneSelectionPanel.SetActive(false);
        knotSelectionPanel.SetActive(false);
        tangentSelectionMenu.SetActive(false);
        edgeSelectionPanel.SetActive(false);
        noSelectionPanel.SetActive(false);

        panel.SetActive(true);
    }

    public void DeselectForAll()
    {
        // The mirror image of ActivateForGivenPanelOnSelect: all sub-panels are turned off and
        // only the no-selection panel is shown.
        selectionPanel.SetActive(false);

        zoneSelectionPanel.SetActive(false);
        knotSelectionPanel.SetActive(false);
        tangentSelectionMenu.SetActive(false);
        edgeSelectionPanel.SetActive(false);

        noSelectionPanel.SetActive(true);
    }
}
