/*
 * Turns a UI area into a drop target for dragged zone buttons. Hovering with anything other than a
 * group tints the area's image with the active color and shows its label, and leaving restores
 * both. Dropping an object that carries a ZoneButton records a command that adds that button's
 * zone to the linked group, hides every group drop area through the group manager, resets this
 * area's look, makes the button interactable again and collapses the group's zone list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GroupDropArea : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private ZoneButtonGroup zoneButtonGroup;

    [SerializeField]
    private Image dropAreaImage;

    [SerializeField]
    private Color activeColor;

    [SerializeField]
    private Color deactiveColor;
    [SerializeField]
    private GameObject dropAreaText;
    /// <summary>
    /// Set only when an enter actually highlighted the area, so an exit without a matching enter
    /// leaves the look alone.
    /// </summary>
    private bool isDraggingOver = false;

    public void OnDrop(PointerEventData eventData)
    {
        var draggedObject = eventData.pointerDrag;

        // Drops of this area onto itself and of objects without a ZoneButton change nothing.
        if (draggedObject != null && draggedObject != gameObject && draggedObject.TryGetComponent<ZoneButton>(out var zoneButton))
        {
            NewCommandManager.instance.AddCommand(new GroupZoneAdditionNewICommand(zoneButton.assignedZone, zoneButtonGroup));
            ZoneGroupManager.instance.SetActivenessOfAllGroupDragAreas(false);
            OnDraggableExited(draggedObject);
            zoneButton.canvasGroup.interactable = true;

            // isShowing is cleared before ShowOrHideGroupedZones runs, so that call sees the group
            // as not showing.
            zoneButtonGroup.isShowing = false;
            zoneButtonGroup.ShowOrHideGroupedZones();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var draggedObject = eventData.pointerDrag;

        if (eventData.pointerDrag != null && !IsDraggedObjectGroup(draggedObject))
        {
            isDraggingOver = true;
            OnDraggableEntered(eventData.pointerDrag);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        var draggedObject = eventData.pointerDrag;

        if (isDraggingOver && !IsDraggedObjectGroup(draggedObject))
        {
            isDraggingOver = false;
            OnDraggableExited(eventData.pointerDrag);
        }
    }

    private void OnDraggableEntered(GameObject draggable)
    {
        dropAreaImage.color = activeColor;
        dropAreaText.SetActive(true);
    }

    private void OnDraggableExited(GameObject draggable)
    {
        dropAreaImage.color = deactiveColor;
        dropAreaText.SetActive(false);
    }

    /// <summary>
    /// Returns true for a null drag as well as for a group, so both pointer handlers skip the
    /// highlight change when nothing is being dragged.
    /// </summary>
    private bool IsDraggedObjectGroup(GameObject draggedObject)
    {
        if (draggedObject == null)
            return true;

        if (draggedObject.TryGetComponent<ZoneButtonGroup>(out var zoneButtonGroupObject))
            return true;
        else
            return false;
    }
}
