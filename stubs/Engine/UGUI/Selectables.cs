// Stand-in for Unity's uGUI controls (UnityEngine.UI Selectable, Navigation, Button, Toggle, Slider, Scrollbar, ScrollRect) and layout components
// (VerticalLayoutGroup stacks its children; ContentSizeFitter: settings only): real state and events, driven by pointer events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's Navigation also holds selectOnUp, selectOnDown, selectOnLeft, selectOnRight and
    /// wrapAround. This one holds only the mode, which matters only in OnPointerDown: there, None
    /// keeps a press from selecting.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// No transition runs in this stub, so the target graphic is never tinted, swapped or animated.
    /// The class also lacks IMoveHandler, so arrow-key or gamepad moves never pass selection to a
    /// neighbour, unlike Unity's Selectable.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private Navigation m_Navigation = Navigation.defaultNavigation;

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                if (!value && EventSystem.SelectedObject == gameObject)
                {
                    EventSystem.Select(null, new BaseEventData(EventSystem.current));
                }
            }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        internal override void CoreAwake()
        {
            base.CoreAwake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        /// <summary>
        /// Unity also clears hasSelection on disable. This stub resets only the two pointer flags,
        /// so hasSelection stays set until a deselect event arrives.
        /// </summary>
        internal override void CoreDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            base.CoreDisable();
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && UIRaycast.GroupsAllow(gameObject);
        }

        public virtual void Select()
        {
            if (EventSystem.IsSelecting)
            {
                return;
            }
            EventSystem.Select(gameObject, new BaseEventData(EventSystem.current));
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && navigation.mode != Navigation.Mode.None)
            {
                EventSystem.Select(gameObject, eventData);
            }
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        /// <summary>
        /// Changing isOn never shows or hides this graphic, while Unity's Toggle fades it in or
        /// out. There is also no ToggleGroup, so turning one toggle on turns no other off.
        /// </summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    // Left-to-right slider: a press or drag sets the value from the pointer's place in the slider's rect.
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            RectTransform rt = transform as RectTransform;
            Vector2 local;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out local))
            {
                return;
            }
            Rect r = rt.rect;
            if (r.width > 0f)
            {
                normalizedValue = Mathf.Clamp01((local.x - r.xMin) / r.width);
            }
        }

        /// <summary>
        /// Unlike Unity's Slider, a press on the handle keeps no offset from it, so the value
        /// always jumps to the pointer. No fill or handle rect is moved to show the value either.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                UpdateDrag(eventData);
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                UpdateDrag(eventData);
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }

    /// <summary>
    /// Unlike Unity's Scrollbar, this one takes no click or drag, has no size or numberOfSteps,
    /// moves no handle and is linked to no ScrollRect. Only code changes its value.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    // Moves its content under its viewport: scroll wheel, drag and normalizedPosition, clamped to the
    // content's bounds (no elastic spring-back and no inertia).
    public class ScrollRect : UIBehaviour, IScrollHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_PointerStartLocal;
        private Vector2 m_ContentStart;
        private bool m_Dragging;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        // Content bounds in the view rect's space, at least as large as the view (padded by pivot).
        private bool GetBounds(out Rect view, out Vector2 contentMin, out Vector2 contentMax)
        {
            view = default;
            contentMin = contentMax = Vector2.zero;
            RectTransform viewRect = ViewRect;
            if (m_Content == null || viewRect == null)
            {
                return false;
            }
            view = viewRect.rect;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            contentMin = new Vector2(float.MaxValue, float.MaxValue);
            contentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(corner);
                contentMin = Vector2.Min(contentMin, new Vector2(p.x, p.y));
                contentMax = Vector2.Max(contentMax, new Vector2(p.x, p.y));
            }
            Vector2 pivot = m_Content.pivot;
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = axis == 0 ? view.width - (contentMax.x - contentMin.x) : view.height - (contentMax.y - contentMin.y);
                if (excess > 0f)
                {
                    if (axis == 0)
                    {
                        contentMin.x -= excess * pivot.x;
                        contentMax.x += excess * (1f - pivot.x);
                    }
                    else
                    {
                        contentMin.y -= excess * pivot.y;
                        contentMax.y += excess * (1f - pivot.y);
                    }
                }
            }
            return true;
        }

        private float GetNormalizedPosition(int axis)
        {
            Rect view;
            Vector2 min, max;
            if (!GetBounds(out view, out min, out max))
            {
                return 0f;
            }
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? min.x : min.y;
            float hidden = axis == 0 ? (max.x - min.x) - view.width : (max.y - min.y) - view.height;
            if (hidden <= 0.0001f)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            Rect view;
            Vector2 min, max;
            if (!GetBounds(out view, out min, out max))
            {
                return;
            }
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? min.x : min.y;
            float hidden = axis == 0 ? (max.x - min.x) - view.width : (max.y - min.y) - view.height;
            float wantedMin = viewMin - value * hidden;
            float move = wantedMin - contentMin;
            if (Mathf.Abs(move) < 0.01f)
            {
                return;
            }
            Vector2 ap = m_Content.anchoredPosition;
            if (axis == 0)
            {
                ap.x += move;
            }
            else
            {
                ap.y += move;
            }
            m_Content.anchoredPosition = ap;
            // Unity's ScrollRect raises onValueChanged from LateUpdate, at most once a frame. This
            // stub raises it at once, here and in SetContentPosition, so setting
            // normalizedPosition can raise it once per axis.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // Moves the content to position (in its parent's space), kept inside the view, and reports it.
        private void SetContentPosition(Vector2 position)
        {
            if (!horizontal)
            {
                position.x = m_Content.anchoredPosition.x;
            }
            if (!vertical)
            {
                position.y = m_Content.anchoredPosition.y;
            }
            Vector2 before = m_Content.anchoredPosition;
            m_Content.anchoredPosition = position;
            Rect view;
            Vector2 min, max;
            if (GetBounds(out view, out min, out max))
            {
                Vector2 offset = Vector2.zero;
                if (min.x > view.xMin)
                {
                    offset.x = view.xMin - min.x;
                }
                else if (max.x < view.xMax)
                {
                    offset.x = view.xMax - max.x;
                }
                if (min.y > view.yMin)
                {
                    offset.y = view.yMin - min.y;
                }
                else if (max.y < view.yMax)
                {
                    offset.y = view.yMax - max.y;
                }
                m_Content.anchoredPosition = position + offset;
            }
            if (m_Content.anchoredPosition != before)
            {
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null)
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            // Wheel up (positive) shows what is above: the content moves down.
            delta.y *= -1f;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0f;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0f;
            }
            SetContentPosition(m_Content.anchoredPosition + delta * scrollSensitivity);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocal);
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out local))
            {
                return;
            }
            SetContentPosition(m_ContentStart + (local - m_PointerStartLocal));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }
    }

    // Layout components keep their settings; the stand-in has no layout pass, so children stay where
    // their RectTransforms put them.
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    // Stacks the active child rects from the top down, centred, each at its own height (Unity lays out before drawing).
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Unlike Unity's, this group has no padding, child alignment, or child control and expand
        /// settings, and it does not skip children that ask to be ignored by layout.
        /// </summary>
        private void LateUpdate()
        {
            float y = 0f;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf)
                {
                    continue;
                }
                var top = new Vector2(0.5f, 1f);
                if (child.anchorMin != top || child.anchorMax != top)
                {
                    child.anchorMin = top;
                    child.anchorMax = top;
                }
                float height = child.rect.height;
                var place = new Vector2(0f, -y - height * (1f - child.pivot.y));
                if (child.anchoredPosition != place)
                {
                    child.anchoredPosition = place;
                }
                y += height + spacing;
            }
        }
    }

    /// <summary>
    /// Empty in this stub, so it never resizes its RectTransform. Unity's ContentSizeFitter sets
    /// width or height to the min or preferred size that its horizontalFit and verticalFit ask for.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
