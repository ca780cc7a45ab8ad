// Stand-in for Unity's UI Toolkit events: EventBase, callbacks, and the event types src/ registers, with TrickleDown / target / BubbleUp propagation.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        private static long s_NextTypeId;
        internal static long RegisterEventType() => ++s_NextTypeId;

        protected EventBase() { Init(); }

        public virtual long eventTypeId => -1;
        public long timestamp { get; private set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        internal bool dispatch { get; set; }

        // Input events (pointer, mouse, keyboard, click, focus) skip disabled elements.
        internal virtual bool skipsDisabled => false;

        protected virtual void Init()
        {
            timestamp = (long)(Time.unscaledTime * 1000f);
            target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
        }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;

        /// <summary>
        /// The body is empty in this stub, while Unity's Dispose returns the event to its pool.
        /// Disposing here has no effect, and the object stays usable.
        /// </summary>
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long s_TypeId = RegisterEventType();

        public static long TypeId() => s_TypeId;
        public override long eventTypeId => s_TypeId;

        /// <summary>
        /// Each call builds a fresh instance with new T() in this stub, where Unity hands out a
        /// reused event from a per-type pool. Nothing is shared between calls, so an event kept
        /// after dispatch is never reset and reused behind the caller's back.
        /// </summary>
        public static T GetPooled() => new T();
    }

    // ---- pointer and mouse ----

    public interface IPointerEvent
    {
        int pointerId { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
    }

    public static class PointerId
    {
        public static readonly int mousePointerId = 0;
        public static readonly int invalidPointerId = -1;
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; internal set; }
        public int button { get; internal set; }
        public int pressedButtons { get; internal set; }
        public Vector3 position { get; internal set; }
        public int clickCount { get; internal set; }
        public bool shiftKey { get; internal set; }
        public bool ctrlKey { get; internal set; }
        public bool altKey { get; internal set; }
        public bool commandKey { get; internal set; }
        public bool actionKey => ctrlKey || commandKey;

        public Vector3 localPosition => currentTarget is VisualElement ve ? (Vector3)ve.WorldToLocal(position) : position;

        internal override bool skipsDisabled => true;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }
    public sealed class PointerOverEvent : PointerEventBase<PointerOverEvent> { }
    public sealed class PointerOutEvent : PointerEventBase<PointerOutEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; tricklesDown = false; }
    }

    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; tricklesDown = false; }
    }

    public abstract class PointerCaptureEventBase<T> : EventBase<T> where T : PointerCaptureEventBase<T>, new()
    {
        public IEventHandler relatedTarget { get; internal set; }
        public int pointerId { get; internal set; }

        protected override void Init() { base.Init(); bubbles = true; tricklesDown = true; }
    }

    public sealed class PointerCaptureEvent : PointerCaptureEventBase<PointerCaptureEvent> { }
    public sealed class PointerCaptureOutEvent : PointerCaptureEventBase<PointerCaptureOutEvent> { }

    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
    {
        public int button { get; internal set; }
        public Vector2 mousePosition { get; internal set; }
        public Vector2 localMousePosition => currentTarget is VisualElement ve ? ve.WorldToLocal(mousePosition) : mousePosition;
        public bool shiftKey { get; internal set; }
        public bool ctrlKey { get; internal set; }
        public bool altKey { get; internal set; }
        public bool commandKey { get; internal set; }
        public bool actionKey => ctrlKey || commandKey;

        internal override bool skipsDisabled => true;

        protected override void Init() { base.Init(); bubbles = true; tricklesDown = true; }
    }

    public sealed class ContextClickEvent : MouseEventBase<ContextClickEvent> { }

    public sealed class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }
    }

    // ---- keyboard ----

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        public KeyCode keyCode { get; internal set; }
        public char character { get; internal set; }
        public bool shiftKey { get; internal set; }
        public bool ctrlKey { get; internal set; }
        public bool altKey { get; internal set; }
        public bool commandKey { get; internal set; }
        public bool actionKey => ctrlKey || commandKey;

        internal override bool skipsDisabled => true;

        protected override void Init() { base.Init(); bubbles = true; tricklesDown = true; }

        internal static T Create(char c, KeyCode keyCode, bool shift = false, bool ctrl = false, bool alt = false, bool command = false)
        {
            var e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.shiftKey = shift;
            e.ctrlKey = ctrl;
            e.altKey = alt;
            e.commandKey = command;
            return e;
        }
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    // ---- focus ----

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; internal set; }

        protected override void Init() { base.Init(); tricklesDown = true; bubbles = false; }
    }

    public sealed class FocusEvent : FocusEventBase<FocusEvent> { }
    public sealed class BlurEvent : FocusEventBase<BlurEvent> { }

    public sealed class FocusInEvent : FocusEventBase<FocusInEvent>
    {
        protected override void Init() { base.Init(); bubbles = true; }
    }

    public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
        protected override void Init() { base.Init(); bubbles = true; }
    }

    // ---- values, layout, panel ----

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }

        protected override void Init() { base.Init(); bubbles = true; tricklesDown = true; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    public sealed class AttachToPanelEvent : EventBase<AttachToPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    public sealed class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    // Callback storage and the propagation walk.
    public abstract class CallbackEventHandler : IEventHandler
    {
        private sealed class Registration
        {
            public Type eventType;
            public Delegate callback;
            public object userArgs;
            public bool trickleDown;
            public Action<EventBase> invoke;
        }

        private List<Registration> m_Callbacks;

        private void Register(Type type, Delegate callback, object userArgs, TrickleDown useTrickleDown, Action<EventBase> invoke)
        {
            if (callback == null) return;
            m_Callbacks ??= new List<Registration>();
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            foreach (var r in m_Callbacks)
            {
                if (r.eventType == type && r.trickleDown == trickle && Equals(r.callback, callback))
                {
                    r.userArgs = userArgs;
                    r.invoke = invoke;
                    return;
                }
            }
            m_Callbacks.Add(new Registration { eventType = type, callback = callback, userArgs = userArgs, trickleDown = trickle, invoke = invoke });
        }

        private void Unregister(Type type, Delegate callback, TrickleDown useTrickleDown)
        {
            if (m_Callbacks == null || callback == null) return;
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            m_Callbacks.RemoveAll(r => r.eventType == type && r.trickleDown == trickle && Equals(r.callback, callback));
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, null, useTrickleDown, e => callback((TEventType)e));

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(typeof(TEventType), callback, userArgs, useTrickleDown, e => callback((TEventType)e, userArgs));

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Unregister(typeof(TEventType), callback, useTrickleDown);

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Unregister(typeof(TEventType), callback, useTrickleDown);

        public virtual void SendEvent(EventBase e) => EventDispatch.Dispatch(e, this);

        // What the element itself does with an event after its callbacks ran (skipped after PreventDefault).
        internal virtual void ExecuteDefaultAction(EventBase evt) { }

        // Runs this handler's callbacks of one phase (trickleDown true: those registered with TrickleDown).
        internal void InvokeCallbacks(EventBase evt, bool trickleDown)
        {
            if (m_Callbacks == null || m_Callbacks.Count == 0) return;
            var type = evt.GetType();
            foreach (var r in m_Callbacks.ToArray())
            {
                if (r.eventType != type || r.trickleDown != trickleDown) continue;
                if (!m_Callbacks.Contains(r)) continue;
                r.invoke(evt);
                if (evt.isImmediatePropagationStopped) return;
            }
        }
    }

    internal static class EventDispatch
    {
        private static int s_Depth;

        internal static void Dispatch(EventBase evt, IEventHandler target)
        {
            if (evt == null || target == null) return;
            // SendEvent dispatches at once on the caller's stack in this stub. Once more than 64
            // dispatches are nested, any further event is dropped silently. Unity's dispatcher
            // instead queues an event sent during another dispatch and processes it afterwards.
            if (s_Depth > 64) return;
            s_Depth++;
            try
            {
                Run(evt, target);
            }
            finally
            {
                s_Depth--;
            }
        }

        private static bool Skip(EventBase evt, CallbackEventHandler h)
            => evt.skipsDisabled && h is VisualElement ve && !ve.enabledInHierarchy;

        private static void Run(EventBase evt, IEventHandler target)
        {
            evt.target = target;
            evt.dispatch = true;
            var path = new List<CallbackEventHandler>();
            if (target is VisualElement ve)
            {
                for (var p = ve.hierarchy.parent; p != null; p = p.hierarchy.parent)
                    path.Add(p);
                path.Reverse();
            }

            if (evt.tricklesDown)
            {
                evt.propagationPhase = PropagationPhase.TrickleDown;
                foreach (var h in path)
                {
                    if (evt.isPropagationStopped) break;
                    if (Skip(evt, h)) continue;
                    evt.currentTarget = h;
                    h.InvokeCallbacks(evt, true);
                }
            }

            if (!evt.isPropagationStopped && target is CallbackEventHandler t && !Skip(evt, t))
            {
                evt.propagationPhase = PropagationPhase.AtTarget;
                evt.currentTarget = t;
                t.InvokeCallbacks(evt, true);
                if (!evt.isImmediatePropagationStopped)
                    t.InvokeCallbacks(evt, false);
            }

            if (evt.bubbles)
            {
                evt.propagationPhase = PropagationPhase.BubbleUp;
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    if (evt.isPropagationStopped) break;
                    if (Skip(evt, path[i])) continue;
                    evt.currentTarget = path[i];
                    path[i].InvokeCallbacks(evt, false);
                }
            }

            evt.propagationPhase = PropagationPhase.DefaultAction;
            evt.currentTarget = target;
            if (!evt.isDefaultPrevented && target is CallbackEventHandler th && !Skip(evt, th))
                th.ExecuteDefaultAction(evt);
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
            evt.dispatch = false;
        }
    }
}
