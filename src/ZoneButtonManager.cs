using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Manages the creation and handling of the Zone Buttons. Each created Zone has their own Zone Button 
public class ZoneButtonManager : SingletonMonoBehaviour<ZoneButtonManager>
{
    #region Variables
    public Dictionary<Zone, ZoneButton> createdZoneButtons = new Dictionary<Zone, ZoneButton>();

    [SerializeField] private GameObject zoneButtonPrefab;
    public Transform zoneButtonListParent;

    private RectTransform zoneButtonListParentRect;
    #endregion

    private void Start()
    {
        zoneButtonListParentRect = zoneButtonListParent.GetComponent<RectTransform>();
    }

    // Create a new ZoneButton and link it to the zone in the parameters
    public void CreateZoneButton(Zone zone)
    {
        GameObject newZoneButton = Instantiate(zoneButtonPrefab, zoneButtonListParent);

        // Add Zone Button to the start of the list so that latest one created is at the top
        newZoneButton.transform.SetAsFirstSibling();

        newZoneButton.name = "Zone" + createdZoneButtons.Count.ToString();
        ZoneButton zb = newZoneButton.GetComponent<ZoneButton>();
        zb.AssignZoneAndButton(zone);
        createdZoneButtons.Add(zone, zb);


        ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
    }

    public void CreateZoneButton(Zone zone, ZoneButtonGroup zoneButtonGroup)
    {
        GameObject newZoneButton = Instantiate(zoneButtonPrefab, zoneButtonGroup.groupParent);

        // Add Zone Button to the start of the list so that latest one created is at the top
        newZoneButton.transform.SetAsFirstSibling();

        newZoneButton.name = "Zone" + createdZoneButtons.Count.ToString();
        ZoneButton zb = newZoneButton.GetComponent<ZoneButton>();
        zb.AssignZoneAndButton(zone);

        zoneButtonGroup.zones.Add(zone);
       
        createdZoneButtons.Add(zone, zb);

        zb.transform.SetParent(zoneButtonGroup.groupParent);
        zoneButtonGroup.UpdateGroupHeight();
        zone.ChangeName("Zone");

        ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
    }

    #region Zone Button Distance Check
    // Get the closest Zone Button to the button from the function parameters
    public ZoneButton GetClosestZoneButton(ZoneButton button)
    {
        if (createdZoneButtons.Count <= 0)
        {
            return null;
        }

        float closestDistance = float.MaxValue;
        ZoneButton closestZoneButton = null;
        foreach (ZoneButton zb in createdZoneButtons.Values)
        {
            if (zb != button)
            {
                float distance = Vector2.Distance(button.transform.position, zb.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestZoneButton = zb;
                }
            }
        }
        return closestZoneButton;
    }
    #endregion

    #region UI Overlap Check
    // Check if given UI object is overlaping the ZoneButtonList
    public bool IsButtonOnList(RectTransform checkingUIObject)
    {
        Vector3[] listParentCorners = new Vector3[4];
        zoneButtonListParentRect.GetWorldCorners(listParentCorners);

        Vector3[] checkingUICorners = new Vector3[4];
        checkingUIObject.GetWorldCorners(checkingUICorners);

        Rect listParentRect = GetRectFromCorners(listParentCorners);
        Rect checkingUIRect = GetRectFromCorners(checkingUICorners);

        return listParentRect.Overlaps(checkingUIRect);
    }

    // Helper method to convert corners into a Rect
    private Rect GetRectFromCorners(Vector3[] corners)
    {
        return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }
    #endregion
}
