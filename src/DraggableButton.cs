// Lets a zone-list button be dragged with the pointer. While dragging it is lifted to the canvas root and lets
// the pointer through, so a group's drop area (GroupDropArea) can take it; on release it returns to
// parentAfterDrag, which ZoneButtonGroup.AddZoneToGroup points at the group when it was dropped there; dropped
// elsewhere, it moves to the list place of the nearest entry (ZoneButtonAndGroupManager.ChangeButtonOrder).
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class DraggableButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Transform parentAfterDrag { get; set; }
    private CanvasGroup canvasGroup;
    private Transform parentBeforeDrag;
    private int siblingIndexBeforeDrag;
    private Vector3 startPosition;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        parentBeforeDrag = parentAfterDrag = transform.parent;
        siblingIndexBeforeDrag = transform.GetSiblingIndex();
        startPosition = transform.position;
        transform.SetParent(transform.root, true);
        transform.SetAsLastSibling();
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
        SingletonMonoBehaviour<ZoneGroupManager>.instance.SetActivenessOfAllGroupDragAreas(true);
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        transform.SetParent(parentAfterDrag);
        if (parentAfterDrag == parentBeforeDrag)
        {
            // Not dropped on a group: the button takes the list place of the entry it was dropped nearest to.
            transform.SetSiblingIndex(siblingIndexBeforeDrag);
            bool isDragging = true;
            SingletonMonoBehaviour<ZoneButtonAndGroupManager>.instance.ChangeButtonOrder(ref isDragging, transform, startPosition);
        }
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        SingletonMonoBehaviour<ZoneGroupManager>.instance.SetActivenessOfAllGroupDragAreas(false);
    }
}
