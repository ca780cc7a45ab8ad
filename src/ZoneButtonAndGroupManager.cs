/*
 * Reorders zone buttons in the zone list after a drag. ChangeButtonOrder finds the nearest other
 * button or group with GetClosestButtonOrGroup, moves the dragged button to that sibling position,
 * and has ZoneManager refresh mesh render priority. UpdateVerticalLayoutGroup makes the list's
 * layout group, and that of every group in ZoneGroupManager, lay out its children again.
 */
using Convexify;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZoneButtonAndGroupManager : SingletonMonoBehaviour<ZoneButtonAndGroupManager>
{
    public Transform zoneListParent;
    public VerticalLayoutGroup zoneButtonListParent;



    /// <summary>
    /// Scans every descendant of zoneListParent and keeps the candidate nearest to buttonTransform
    /// in 2D. It returns null when no zone buttons exist or no candidate qualifies. For a group,
    /// the result is its groupParent's parent rather than the group object, and ChangeButtonOrder
    /// uses that transform's sibling index.
    /// </summary>
    public Transform GetClosestButtonOrGroup(Transform buttonTransform)
    {
        if (ZoneButtonManager.instance.createdZoneButtons.Count <= 0)
        {
            return null;
        }

        float closestDistance = float.MaxValue;
        Transform closestGameObject = null;
        Transform[] gameObjects = zoneListParent.GetComponentsInChildren<Transform>();
        foreach (Transform currentGameObject in gameObjects)
        {
            if (currentGameObject.TryGetComponent<ZoneButton>(out ZoneButton zoneButton))
            {
                if ((currentGameObject.parent == zoneListParent || currentGameObject.parent.parent.parent) && currentGameObject != buttonTransform)
                {
                    Debug.LogError("Button: " + currentGameObject.name);
                    float distance = Vector2.Distance(buttonTransform.transform.position, currentGameObject.transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestGameObject = currentGameObject;
                    }
                }
            }
            else if (currentGameObject.TryGetComponent<ZoneButtonGroup>(out ZoneButtonGroup zoneButtonGroup))
            {
                Debug.LogError(" " + buttonTransform.gameObject.name + " button.parent: " + currentGameObject.parent.name);
                // Skips a group whose parent has the same name as the dragged object.
                if (buttonTransform.gameObject.name != currentGameObject.parent.name && currentGameObject != buttonTransform)
                {
                    float distance = Vector2.Distance(buttonTransform.transform.position, currentGameObject.transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestGameObject = zoneButtonGroup.groupParent.parent;
                    }
                }
            }
        }
        return closestGameObject;
    }


    /// <summary>
    /// isDragging is passed by ref and is always false on return. The button snaps back to
    /// startPosition in both branches, so its place in the list comes from its new sibling index
    /// under the layout group and not from where it was dropped.
    /// </summary>
    public void ChangeButtonOrder(ref bool isDragging, Transform buttonTransform, Vector3 startPosition)
    {
        if (isDragging)
        {
            Transform closestObject = GetClosestButtonOrGroup(buttonTransform);

            if (closestObject != null)
            {
                buttonTransform.SetSiblingIndex(closestObject.transform.GetSiblingIndex());
                ZoneManager.instance.UpdateAllZoneMeshRenderPriority();
            }
            buttonTransform.position = startPosition;
        }
        else
        {
            buttonTransform.position = startPosition;
        }
        isDragging = false;
    }

    [ContextMenu("Update Zone List")]
    public void UpdateVerticalLayoutGroup()
    {
        // Turning the layout group off and on makes it recompute its children's positions.
        zoneButtonListParent.enabled = false;
        zoneButtonListParent.enabled = true;
        UpdateAllGroupVerticalLayouts();
    }


    private void UpdateAllGroupVerticalLayouts()
    {
        foreach (ZoneButtonGroup zoneButtonGroup in ZoneGroupManager.instance.zoneButtonGroups)
        {
            zoneButtonGroup.parentVerticalLayoutGroup.enabled = false;
            zoneButtonGroup.parentVerticalLayoutGroup.enabled = true;
        }
    }
}
