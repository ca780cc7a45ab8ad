// Stand-in for Unity's UI Toolkit VisualElement: a real element tree with names, class lists, queries, inline style,
// focus, scheduling and callbacks; its layout is what style left/top/right/bottom/width/height give (no flex layout engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class Focusable : CallbackEventHandler
    {
        public abstract FocusController focusController { get; }
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public bool delegatesFocus { get; set; }
        public virtual bool canGrabFocus => focusable;

        public virtual void Focus() { }
        public virtual void Blur() { }
    }

    public class FocusController
    {
        private readonly Panel m_Panel;
        private bool m_Switching;

        internal FocusController(Panel panel) { m_Panel = panel; }

        public Focusable focusedElement { get; private set; }

        internal bool switching => m_Switching;

        // FocusOut (old), FocusIn (new), then the change, then Blur (old) and Focus (new), as Unity orders them.
        internal void SwitchFocus(Focusable next)
        {
            if (m_Switching || ReferenceEquals(next, focusedElement)) return;
            m_Switching = true;
            try
            {
                var old = focusedElement;
                if (old is VisualElement oldVe) oldVe.OnLosingFocus();
                if (old != null) Send(FocusOutEvent.GetPooled(), old, next);
                if (next != null) Send(FocusInEvent.GetPooled(), next, old);
                focusedElement = next;
                if (old != null) Send(BlurEvent.GetPooled(), old, next);
                if (next != null)
                {
                    Send(FocusEvent.GetPooled(), next, old);
                    Panel.focusedPanel = m_Panel;
                }
            }
            finally
            {
                m_Switching = false;
            }
        }

        // Forgets a focused element that left the panel (no events: it is gone).
        internal void Forget(Focusable element)
        {
            if (!ReferenceEquals(focusedElement, element)) return;
            if (m_Switching) return;
            focusedElement = null;
        }

        private static void Send<T>(T evt, Focusable target, Focusable related) where T : FocusEventBase<T>, new()
        {
            evt.relatedTarget = related;
            EventDispatch.Dispatch(evt, target);
        }
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }

    public sealed class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> m_Sheets = new List<StyleSheet>();

        public int count => m_Sheets.Count;
        public StyleSheet this[int index] => m_Sheets[index];

        /// <summary>
        /// Adding or removing a sheet marks nothing dirty in this stub; Unity restyles the element
        /// after its style sheets change.
        /// </summary>
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!m_Sheets.Contains(styleSheet)) m_Sheets.Add(styleSheet);
        }

        public bool Remove(StyleSheet styleSheet) => m_Sheets.Remove(styleSheet);
        public bool Contains(StyleSheet styleSheet) => m_Sheets.Contains(styleSheet);
        public void Clear() => m_Sheets.Clear();
    }

    public class VisualElement : Focusable
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }

        public static readonly string disabledUssClassName = "unity-disabled";

        private string m_Name;
        private readonly List<string> m_Classes = new List<string>();
        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private VisualElement m_Parent;
        private Panel m_Panel;
        private InlineStyle m_Style;
        private ResolvedStyle m_Resolved;
        private VisualElementStyleSheetSet m_StyleSheets;
        private bool m_EnabledSelf = true;
        private Scheduler m_Scheduler;

        // Parts a composite control builds for itself (label, input, containers): `dump` prints their children, not them.
        internal bool isInternalPart;
        internal bool isDocumentRoot;
        internal UIDocument document;
        // Extra offset of this element inside its parent (a ScrollView's content moves by -scrollOffset).
        internal Vector2 extraOffset;
        // Last layout sent with GeometryChangedEvent.
        internal Rect lastLayout;
        internal bool hasLayout;

        public VisualElement()
        {
            pickingMode = PickingMode.Position;
        }

        // ---- identity ----

        public string name
        {
            get => m_Name;
            // Renaming marks nothing dirty here, even though #name rules may now match
            // differently; Unity restyles the element when its name changes.
            set => m_Name = value;
        }

        public PickingMode pickingMode { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public IPanel panel => m_Panel;
        internal Panel elementPanel => m_Panel;

        public override FocusController focusController => m_Panel?.focusController;

        // ---- class list ----

        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className) || m_Classes.Contains(className)) return;
            m_Classes.Add(className);
            m_Panel?.MarkLayoutDirty();
        }

        // A class change may change what USS rules display (GeometryChangedEvent on the next layout pass).
        public void RemoveFromClassList(string className)
        {
            if (m_Classes.Remove(className)) m_Panel?.MarkLayoutDirty();
        }

        public void ToggleInClassList(string className)
        {
            if (ClassListContains(className)) RemoveFromClassList(className);
            else AddToClassList(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => m_Classes.Contains(cls);
        public IEnumerable<string> GetClasses() => m_Classes.ToArray();
        internal IReadOnlyList<string> classList => m_Classes;

        // ---- style ----

        public IStyle style => m_Style ??= new InlineStyle(this);
        public IResolvedStyle resolvedStyle => m_Resolved ??= new ResolvedStyle(this);
        public VisualElementStyleSheetSet styleSheets => m_StyleSheets ??= new VisualElementStyleSheetSet();
        internal VisualElementStyleSheetSet styleSheetsIfAny => m_StyleSheets;
        internal IStyle inlineStyleIfAny => m_Style;

        public bool visible
        {
            get => VisibilityOf() == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // Inline display, else the USS rules that apply (UssRules), else Flex.
        internal DisplayStyle DisplayOf()
        {
            if (m_Style != null)
            {
                var d = m_Style.display;
                if (d.keyword == StyleKeyword.None) return DisplayStyle.None;
                if (d.keyword == StyleKeyword.Undefined) return d.value;
                if (d.keyword != StyleKeyword.Null) return DisplayStyle.Flex;
            }
            return UssRules.Resolve(this, r => r.display) ?? DisplayStyle.Flex;
        }

        // visibility is inherited: the nearest element that sets it (inline, else by USS) decides.
        internal Visibility VisibilityOf()
        {
            for (var e = this; e != null; e = e.m_Parent)
            {
                if (e.m_Style != null)
                {
                    var v = e.m_Style.visibility;
                    if (v.keyword == StyleKeyword.Undefined) return v.value;
                    if (v.keyword == StyleKeyword.None) return Visibility.Hidden;
                }
                var uss = UssRules.Resolve(e, r => r.visibility);
                if (uss != null) return uss.Value;
            }
            return Visibility.Visible;
        }

        // Displayed: this element and every ancestor have display other than None and are visible.
        internal bool IsDisplayed()
        {
            if (VisibilityOf() != Visibility.Visible) return false;
            for (var e = this; e != null; e = e.m_Parent)
                if (e.DisplayOf() == DisplayStyle.None) return false;
            return true;
        }

        internal void OnLayoutStyleChanged(bool displayChanged)
        {
            m_Panel?.MarkLayoutDirty();
        }

        /// <summary>
        /// Empty in this stub, which draws nothing; in Unity it asks for the element to be
        /// repainted.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // ---- enabled state ----

        public bool enabledSelf => m_EnabledSelf;

        public bool enabledInHierarchy
        {
            get
            {
                for (var e = this; e != null; e = e.m_Parent)
                    if (!e.m_EnabledSelf) return false;
                return true;
            }
        }

        public void SetEnabled(bool value)
        {
            if (m_EnabledSelf == value) return;
            m_EnabledSelf = value;
            // Only this element gets the disabled class here; Unity also adds it to descendants
            // whose own enabledSelf is still true.
            EnableInClassList(disabledUssClassName, !value);
            if (!value && m_Panel != null && focusController.focusedElement is VisualElement f && (f == this || Contains(f)))
                f.Blur();
        }

        // ---- focus ----

        public override bool canGrabFocus => focusable && m_Panel != null && enabledInHierarchy && IsDisplayed();

        public override void Focus()
        {
            // delegatesFocus is not consulted here, so the element itself takes focus; in Unity a
            // delegatesFocus element passes focus on to its first focusable descendant.
            if (!canGrabFocus) return;
            m_Panel.focusController.SwitchFocus(this);
        }

        public override void Blur()
        {
            if (m_Panel != null && ReferenceEquals(m_Panel.focusController.focusedElement, this))
                m_Panel.focusController.SwitchFocus(null);
        }

        internal virtual void OnLosingFocus() { }

        // ---- hierarchy ----

        public struct Hierarchy
        {
            private readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner) { m_Owner = owner; }

            public VisualElement parent => m_Owner.m_Parent;
            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int index] => m_Owner.m_Children[index];

            public void Add(VisualElement child) => m_Owner.PhysicalInsert(m_Owner.m_Children.Count, child);
            public void Insert(int index, VisualElement child) => m_Owner.PhysicalInsert(index, child);
            public void Remove(VisualElement child) => m_Owner.PhysicalRemove(child);
            public void RemoveAt(int index) => m_Owner.PhysicalRemove(m_Owner.m_Children[index]);

            public void Clear()
            {
                foreach (var c in m_Owner.m_Children.ToArray())
                    m_Owner.PhysicalRemove(c);
            }

            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);
            public VisualElement ElementAt(int index) => m_Owner.m_Children[index];
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();
        }

        public Hierarchy hierarchy => new Hierarchy(this);

        // Where Add/Insert/Children act; controls with inner containers (ScrollView, Foldout) return that container.
        public virtual VisualElement contentContainer => this;

        public VisualElement parent => m_Parent;

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer.childCount;

        public VisualElement this[int key] => ElementAt(key);

        public void Add(VisualElement child)
        {
            var c = contentContainer;
            if (c == this) PhysicalInsert(m_Children.Count, child);
            else c.Add(child);
        }

        public void Insert(int index, VisualElement element)
        {
            var c = contentContainer;
            if (c == this) PhysicalInsert(index, element);
            else c.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            var c = contentContainer;
            if (c == this) PhysicalRemove(element);
            else c.Remove(element);
        }

        public void RemoveAt(int index)
        {
            var c = contentContainer;
            if (c == this) PhysicalRemove(m_Children[index]);
            else c.RemoveAt(index);
        }

        public void Clear()
        {
            var c = contentContainer;
            if (c == this) hierarchy.Clear();
            else c.Clear();
        }

        public int IndexOf(VisualElement element) => contentContainer == this ? m_Children.IndexOf(element) : contentContainer.IndexOf(element);

        public VisualElement ElementAt(int index) => contentContainer == this ? m_Children[index] : contentContainer.ElementAt(index);

        public IEnumerable<VisualElement> Children() => contentContainer == this ? m_Children.ToArray() : contentContainer.Children();

        public void RemoveFromHierarchy() => m_Parent?.PhysicalRemove(this);

        // True when child is this element or one of its descendants.
        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.m_Parent)
                if (e == this) return true;
            return false;
        }

        public void BringToFront()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        public void SendToBack()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }

        public void PlaceBehind(VisualElement sibling)
        {
            // A null sibling, a missing parent or a sibling under another parent makes this a
            // no-op here; Unity's PlaceBehind and PlaceInFront throw in those cases.
            if (sibling == null || m_Parent == null || sibling.m_Parent != m_Parent) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(m_Parent.m_Children.IndexOf(sibling), this);
        }

        public void PlaceInFront(VisualElement sibling)
        {
            if (sibling == null || m_Parent == null || sibling.m_Parent != m_Parent) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(m_Parent.m_Children.IndexOf(sibling) + 1, this);
        }

        private void PhysicalInsert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentException("Cannot add null child");
            if (child.Contains(this)) throw new InvalidOperationException("Cannot add an element to itself or to one of its descendants");
            if (child.m_Parent == this)
            {
                int cur = m_Children.IndexOf(child);
                m_Children.RemoveAt(cur);
                if (index > cur) index--;
                m_Children.Insert(Math.Clamp(index, 0, m_Children.Count), child);
                return;
            }
            child.m_Parent?.m_Children.Remove(child);
            if (index < 0 || index > m_Children.Count) throw new ArgumentOutOfRangeException(nameof(index));
            m_Children.Insert(index, child);
            child.m_Parent = this;
            child.SetPanel(m_Panel);
            m_Panel?.MarkLayoutDirty();
        }

        private void PhysicalRemove(VisualElement child)
        {
            if (child == null || child.m_Parent != this) throw new ArgumentException("This VisualElement is not my child");
            m_Children.Remove(child);
            child.m_Parent = null;
            child.SetPanel(null);
            m_Panel?.MarkLayoutDirty();
        }

        // Moves a subtree to another panel (or none), with DetachFromPanelEvent and AttachToPanelEvent.
        internal void SetPanel(Panel newPanel)
        {
            var old = m_Panel;
            if (old == newPanel) return;
            var all = new List<VisualElement>();
            CollectSubtree(all);
            if (old != null)
            {
                foreach (var e in all)
                {
                    old.OnElementLeaving(e);
                    var d = DetachFromPanelEvent.GetPooled();
                    d.originPanel = old;
                    d.destinationPanel = newPanel;
                    EventDispatch.Dispatch(d, e);
                }
            }
            foreach (var e in all)
            {
                e.m_Panel = newPanel;
                e.hasLayout = false;
            }
            if (newPanel != null)
            {
                newPanel.MarkLayoutDirty();
                foreach (var e in all)
                {
                    var a = AttachToPanelEvent.GetPooled();
                    a.originPanel = old;
                    a.destinationPanel = newPanel;
                    EventDispatch.Dispatch(a, e);
                }
            }
        }

        internal void CollectSubtree(List<VisualElement> into)
        {
            into.Add(this);
            foreach (var c in m_Children) c.CollectSubtree(into);
        }

        internal List<VisualElement> physicalChildren => m_Children;

        // ---- layout (no layout engine: offsets and sizes come from the inline style) ----

        public Rect layout
        {
            get
            {
                if (m_Panel != null && m_Panel.visualTree == this) return new Rect(Vector2.zero, m_Panel.size);
                var parentSize = m_Parent != null ? m_Parent.layout.size : Vector2.zero;
                return ComputeLayout(parentSize);
            }
        }

        /// <summary>
        /// Siblings are not stacked: each child in normal flow starts at its parent's content
        /// corner (inside border and padding), plus its own margin and offsets. An unset height is
        /// 0, and an unset width is also 0 under a row parent. Unity's flex layout places children
        /// one after another and sizes them to their content.
        /// </summary>
        internal Rect ComputeLayout(Vector2 parentSize)
        {
            if (m_Panel != null && m_Panel.visualTree == this) return new Rect(Vector2.zero, m_Panel.size);
            var s = m_Style;
            var p = m_Parent;
            bool absolute = s != null && s.position.keyword == StyleKeyword.Undefined && s.position.value == Position.Absolute;
            bool hidden = DisplayOf() == DisplayStyle.None;
            float pw = parentSize.x, ph = parentSize.y;

            float L(StyleLength v, float basis) => v.keyword == StyleKeyword.Undefined ? v.value.Resolve(basis) : 0f;
            float F(StyleFloat v) => v.keyword == StyleKeyword.Undefined ? v.value : 0f;
            bool Set(StyleLength v) => v.keyword == StyleKeyword.Undefined;

            IStyle ps = p?.m_Style;
            float insetL = 0, insetT = 0, insetR = 0, insetB = 0;
            if (ps != null)
            {
                insetL = F(ps.borderLeftWidth) + (absolute ? 0 : L(ps.paddingLeft, pw));
                insetT = F(ps.borderTopWidth) + (absolute ? 0 : L(ps.paddingTop, pw));
                insetR = F(ps.borderRightWidth) + (absolute ? 0 : L(ps.paddingRight, pw));
                insetB = F(ps.borderBottomWidth) + (absolute ? 0 : L(ps.paddingBottom, pw));
            }

            if (s == null)
            {
                bool column = ps == null || ps.flexDirection.keyword != StyleKeyword.Undefined
                    || ps.flexDirection.value == FlexDirection.Column || ps.flexDirection.value == FlexDirection.ColumnReverse;
                float sw = isDocumentRoot ? pw : column ? Math.Max(0, pw - insetL - insetR) : 0f;
                float sh = isDocumentRoot ? ph : 0f;
                return hidden ? new Rect(insetL + extraOffset.x, insetT + extraOffset.y, 0, 0) : new Rect(insetL + extraOffset.x, insetT + extraOffset.y, sw, sh);
            }

            float mL = L(s.marginLeft, pw), mR = L(s.marginRight, pw), mT = L(s.marginTop, pw), mB = L(s.marginBottom, pw);
            bool leftSet = Set(s.left), rightSet = Set(s.right), topSet = Set(s.top), bottomSet = Set(s.bottom);
            float left = L(s.left, pw), right = L(s.right, pw), top = L(s.top, ph), bottom = L(s.bottom, ph);

            float w;
            if (Set(s.width)) w = L(s.width, pw);
            else if (isDocumentRoot && !absolute) w = pw;
            else if (absolute && leftSet && rightSet) w = pw - insetL - insetR - left - right - mL - mR;
            else if (absolute) w = 0f;
            else
            {
                bool column = ps == null || ps.flexDirection.keyword != StyleKeyword.Undefined
                    || ps.flexDirection.value == FlexDirection.Column || ps.flexDirection.value == FlexDirection.ColumnReverse;
                w = column ? pw - insetL - insetR - mL - mR : 0f;
            }
            float h;
            if (Set(s.height)) h = L(s.height, ph);
            else if (isDocumentRoot && !absolute) h = ph;
            else if (absolute && topSet && bottomSet) h = ph - insetT - insetB - top - bottom - mT - mB;
            else h = 0f;
            if (Set(s.minWidth)) w = Math.Max(w, L(s.minWidth, pw));
            if (Set(s.minHeight)) h = Math.Max(h, L(s.minHeight, ph));
            w = Math.Max(0, w);
            h = Math.Max(0, h);

            float x, y;
            if (absolute)
            {
                x = leftSet ? insetL + left + mL : rightSet ? pw - insetR - right - mR - w : insetL + mL;
                y = topSet ? insetT + top + mT : bottomSet ? ph - insetB - bottom - mB - h : insetT + mT;
            }
            else
            {
                x = insetL + mL + (leftSet ? left : rightSet ? -right : 0f);
                y = insetT + mT + (topSet ? top : bottomSet ? -bottom : 0f);
            }
            x += extraOffset.x;
            y += extraOffset.y;
            return hidden ? new Rect(x, y, 0, 0) : new Rect(x, y, w, h);
        }

        public Rect worldBound
        {
            get
            {
                var l = layout;
                if (m_Parent == null) return l;
                var pw = m_Parent.worldBound;
                return new Rect(pw.x + l.x, pw.y + l.y, l.width, l.height);
            }
        }

        public Rect localBound => layout;

        public Rect contentRect
        {
            get
            {
                var l = layout;
                if (m_Style == null) return new Rect(0, 0, l.width, l.height);
                float P(StyleLength v) => v.keyword == StyleKeyword.Undefined ? v.value.Resolve(l.width) : 0f;
                float B(StyleFloat v) => v.keyword == StyleKeyword.Undefined ? v.value : 0f;
                float left = P(m_Style.paddingLeft) + B(m_Style.borderLeftWidth);
                float top = P(m_Style.paddingTop) + B(m_Style.borderTopWidth);
                float right = P(m_Style.paddingRight) + B(m_Style.borderRightWidth);
                float bottom = P(m_Style.paddingBottom) + B(m_Style.borderBottomWidth);
                return new Rect(left, top, Math.Max(0, l.width - left - right), Math.Max(0, l.height - top - bottom));
            }
        }

        public Vector2 WorldToLocal(Vector2 p)
        {
            var w = worldBound;
            return new Vector2(p.x - w.x, p.y - w.y);
        }

        public Vector2 LocalToWorld(Vector2 p)
        {
            var w = worldBound;
            return new Vector2(p.x + w.x, p.y + w.y);
        }

        public Rect WorldToLocal(Rect r) => new Rect(WorldToLocal(r.position), r.size);
        public Rect LocalToWorld(Rect r) => new Rect(LocalToWorld(r.position), r.size);

        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point) => dest.WorldToLocal(LocalToWorld(point));

        public virtual bool ContainsPoint(Vector2 localPoint)
        {
            var l = layout;
            return localPoint.x >= 0 && localPoint.y >= 0 && localPoint.x < l.width && localPoint.y < l.height;
        }

        // ---- scheduling ----

        public IVisualElementScheduler schedule => m_Scheduler ??= new Scheduler(this);

        private sealed class Scheduler : IVisualElementScheduler
        {
            private readonly VisualElement m_Owner;

            public Scheduler(VisualElement owner) { m_Owner = owner; }

            public IVisualElementScheduledItem Execute(Action timerUpdateEvent) => ScheduledItem.Create(m_Owner, timerUpdateEvent);
        }

        public override string ToString() => $"{GetType().Name} {m_Name} ({worldBound.x}, {worldBound.y}, {worldBound.width}, {worldBound.height})";
    }

    // A scheduled action; Panel ticks every item once per frame (Player.FrameStart) on game time, only while its element is in a panel.
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal static readonly List<ScheduledItem> s_Active = new List<ScheduledItem>();

        private Action m_Action;
        private long m_Start;
        private long m_Delay;
        private long m_Interval = -1;
        private long m_LastRun;
        private bool m_HasRun;
        private Func<bool> m_Until;

        public VisualElement element { get; private set; }
        public bool isActive { get; private set; }

        internal static long Now => (long)Math.Round(Time.unscaledTime * 1000.0);

        internal static ScheduledItem Create(VisualElement owner, Action action)
        {
            var item = new ScheduledItem { element = owner, m_Action = action, m_Start = Now };
            item.Resume();
            return item;
        }

        public void Resume()
        {
            if (isActive) return;
            isActive = true;
            s_Active.Add(this);
        }

        public void Pause()
        {
            if (!isActive) return;
            isActive = false;
            s_Active.Remove(this);
        }

        public void ExecuteLater(long delayMs)
        {
            m_Start = Now;
            m_Delay = delayMs;
            m_HasRun = false;
            Resume();
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            m_Delay = delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            m_Interval = Math.Max(0, intervalMs);
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            m_Until = stopCondition;
            return this;
        }

        internal static void TickAll()
        {
            if (s_Active.Count == 0) return;
            long now = Now;
            foreach (var item in s_Active.ToArray())
            {
                var p = item.element?.elementPanel;
                if (p != null && !p.hasSettings) item.Pause();
                if (!item.isActive || p == null || !p.isLive) continue;
                item.Tick(now);
            }
        }

        private void Tick(long now)
        {
            if (m_Until != null && m_Until())
            {
                Pause();
                return;
            }
            long due = m_HasRun ? m_LastRun + m_Interval : m_Start + m_Delay;
            if (now < due) return;
            m_HasRun = true;
            m_LastRun = now;
            if (m_Interval < 0) Pause();
            try
            {
                m_Action?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
