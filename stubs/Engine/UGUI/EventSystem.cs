// Stand-in for Unity's UnityEngine.EventSystems: EventSystem, event data, handler interfaces, ExecuteEvents and a graphic raycast over screen rects.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
        public bool used { get; private set; }
        /// <summary>
        /// This is read-only here and comes from the one selection shared by every EventSystem.
        /// Unity's can be set, and it goes through this event's own eventSystem.
        /// </summary>
        public GameObject selectedObject => EventSystem.SelectedObject;

        public void Use()
        {
            used = true;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject lastPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
        public Camera enterEventCamera => pointerCurrentRaycast.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.eventCamera;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        internal Camera eventCamera;
        internal bool overlay;

        public bool isValid => gameObject != null;

        public void Clear()
        {
            this = default;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop((PointerEventData)d);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        // Calls the handler on every active, enabled component of target that implements T.
        // A handler's exception is logged and does not stop the others, as in Unity.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            bool handled = false;
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb is T handler && mb != null && mb.isActiveAndEnabled)
                {
                    handled = true;
                    try
                    {
                        functor(handler, eventData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return handled;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null)
            {
                return false;
            }
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb is T && mb != null && mb.isActiveAndEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }

    // The scene's event system. Raycasts go over every enabled Canvas (as if each had a GraphicRaycaster):
    // a Graphic is hit when it is active, raycastTarget, not under a CanvasGroup that blocks no raycasts,
    // and its rect contains the screen point. Screen-space canvases are screen pixels.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private static GameObject s_Selected;
        private static bool s_Selecting;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                s_Systems.Remove(value);
                if (value != null)
                {
                    s_Systems.Insert(0, value);
                }
            }
        }

        public int pixelDragThreshold { get; set; } = 10;
        public GameObject firstSelectedGameObject { get; set; }
        /// <summary>
        /// Every instance reports the same static selection, whereas in Unity each EventSystem
        /// keeps its own.
        /// </summary>
        public GameObject currentSelectedGameObject => SelectedObject;
        public bool alreadySelecting => s_Selecting;

        internal static GameObject SelectedObject => s_Selected != null ? s_Selected : null;
        internal static bool IsSelecting => s_Selecting;

        internal override void CoreEnable()
        {
            base.CoreEnable();
            if (!s_Systems.Contains(this))
            {
                s_Systems.Add(this);
            }
        }

        internal override void CoreDisable()
        {
            s_Systems.Remove(this);
            base.CoreDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            Select(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            Select(selected, pointer ?? new BaseEventData(this));
        }

        // Selection is kept even without an EventSystem in the scene, so Selectable.Select and input
        // fields work when code or the input script drives them.
        internal static void Select(GameObject selected, BaseEventData data)
        {
            if (s_Selecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == SelectedObject)
            {
                return;
            }
            s_Selecting = true;
            try
            {
                ExecuteEvents.Execute(SelectedObject, data, ExecuteEvents.deselectHandler);
                s_Selected = selected;
                ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
            }
            finally
            {
                s_Selecting = false;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        /// <summary>
        /// This raycasts canvas graphics at the pointer's position right now: a non-negative id
        /// picks the touch with that finger id, and any other id picks the mouse. Unity instead
        /// asks the current input module whether its last processed pointer data for that id
        /// entered an object, and returns false when there is no module.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            return UIRaycast.Raycast(PointerPosition(pointerId)).Count > 0;
        }

        /// <summary>
        /// Only canvas graphics are hit. Physics raycasters, which Unity's RaycastAll also queries,
        /// never add results here.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(UIRaycast.Raycast(eventData.position));
        }

        private static Vector2 PointerPosition(int pointerId)
        {
            if (pointerId >= 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    if (touch.fingerId == pointerId)
                    {
                        return touch.position;
                    }
                }
            }
            Vector3 mouse = Input.mousePosition;
            return new Vector2(mouse.x, mouse.y);
        }
    }

    internal static class UIRaycast
    {
        // Every enabled root canvas in the scene, bottom first: world-space canvases, then by sorting order.
        internal static List<Canvas> RootCanvases()
        {
            var roots = new List<Canvas>();
            foreach (Canvas c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
            {
                if (c != null && c.isActiveAndEnabled && c.isRootCanvas)
                {
                    roots.Add(c);
                }
            }
            roots.Sort((a, b) =>
            {
                int overlay = (a.EventCamera == null).CompareTo(b.EventCamera == null);
                return overlay != 0 ? overlay : a.sortingOrder.CompareTo(b.sortingOrder);
            });
            return roots;
        }

        internal struct Node
        {
            public GameObject gameObject;
            public Canvas canvas;
            public bool blocksNoRaycasts;   // an enclosing CanvasGroup blocks no raycasts
            public float alpha;             // product of the enclosing CanvasGroups' alpha
        }

        // Walks a canvas tree in drawing order, active GameObjects only.
        internal static void Walk(Canvas root, Action<Node> visit)
        {
            Walk(root.transform, root, false, 1f, visit);
        }

        private static void Walk(Transform t, Canvas canvas, bool blocked, float alpha, Action<Node> visit)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            Canvas own = t.GetComponent<Canvas>();
            if (own != null)
            {
                if (!own.enabled)
                {
                    return;
                }
                canvas = own;
            }
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled)
            {
                if (group.ignoreParentGroups)
                {
                    blocked = false;
                    alpha = 1f;
                }
                blocked |= !group.blocksRaycasts;
                alpha *= group.alpha;
            }
            visit(new Node { gameObject = t.gameObject, canvas = canvas, blocksNoRaycasts = blocked, alpha = alpha });
            for (int i = 0; i < t.childCount; i++)
            {
                Walk(t.GetChild(i), canvas, blocked, alpha, visit);
            }
        }

        internal static List<RaycastResult> Raycast(Vector2 screenPosition)
        {
            var hits = new List<RaycastResult>();
            int order = 0;
            foreach (Canvas root in RootCanvases())
            {
                Walk(root, node =>
                {
                    order++;
                    GameObject go = node.gameObject;
                    Canvas canvas = node.canvas;
                    if (node.blocksNoRaycasts)
                    {
                        return;
                    }
                    Graphic g = go.GetComponent<Graphic>();
                    if (g == null || !g.isActiveAndEnabled || !g.raycastTarget || g.rectTransform == null)
                    {
                        return;
                    }
                    Camera cam = canvas.EventCamera;
                    // Only the rect is tested. Masks and other raycast filters on the graphic and
                    // its parents, which Unity's Graphic.Raycast consults, are not, so a graphic
                    // hidden by a mask or a transparent image pixel still counts as a hit.
                    if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPosition, cam))
                    {
                        return;
                    }
                    Vector3 world;
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, screenPosition, cam, out world);
                    // sortingLayer stays zero, so canvases on different sorting layers rank by
                    // sortingOrder alone, while Unity ranks sorting layers first.
                    hits.Add(new RaycastResult
                    {
                        gameObject = go,
                        depth = order,
                        sortingOrder = canvas.EffectiveSortingOrder,
                        overlay = cam == null,
                        distance = cam != null ? Vector3.Distance(cam.transform.position, world) : 0f,
                        worldPosition = world,
                        worldNormal = -g.transform.forward,
                        screenPosition = screenPosition,
                        eventCamera = cam
                    });
                });
            }
            // Topmost first: screen-space canvases over world-space ones, then higher sorting order, then drawn later.
            hits.Sort((a, b) => a.overlay != b.overlay ? b.overlay.CompareTo(a.overlay)
                : a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
            for (int i = 0; i < hits.Count; i++)
            {
                RaycastResult r = hits[i];
                r.index = i;
                hits[i] = r;
            }
            return hits;
        }

        // True when no enclosing CanvasGroup turns interaction off.
        internal static bool GroupsAllow(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }
}
