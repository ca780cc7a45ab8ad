// Stand-in for Unity's UI Toolkit runtime panels: UIDocument, PanelSettings (real scale maths), StyleSheet, IPanel,
// RuntimePanelUtils, PointerCaptureHelper and the UXML factory base types.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's runtime panels. Each PanelSettings lazily creates one Panel, and each
    /// enabled UIDocument inserts its root element into that panel's visualTree by sortingOrder,
    /// then removes it again on disable or destroy. PanelSettings turns its scale mode into screen
    /// pixels per panel unit, which sets the panel size and converts screen positions. Picking
    /// walks children from last to first, so later elements win. UpdateLayout recomputes every rect
    /// after the screen size or a scale setting changes and sends GeometryChangedEvent for each
    /// rect that moved. IPanel here has only four members, far fewer than Unity's.
    /// </summary>
    public enum ContextType { Player, Editor }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        ContextType contextType { get; }
        FocusController focusController { get; }
        VisualElement Pick(Vector2 point);
    }

    // One panel per PanelSettings asset: its visualTree holds the roots of the UIDocuments that use it, ordered by UIDocument.sortingOrder.
    internal sealed class Panel : IPanel
    {
        internal static readonly List<Panel> s_All = new List<Panel>();
        internal static Panel focusedPanel;

        private bool m_LayoutDirty = true;
        private Vector2 m_LastSize;

        internal Panel(PanelSettings settings)
        {
            this.settings = settings;
            focusController = new FocusController(this);
            visualTree = new VisualElement { name = "unity-panel-root", pickingMode = PickingMode.Ignore, isInternalPart = true };
            visualTree.SetPanel(this);
            s_All.Add(this);
        }

        internal PanelSettings settings { get; }
        public VisualElement visualTree { get; }
        public ContextType contextType => ContextType.Player;
        public FocusController focusController { get; }

        internal float sortingOrder => settings != null ? settings.sortingOrder : 0f;
        internal bool hasSettings => settings != null;

        // Shown while the settings asset lives and at least one enabled document is attached.
        internal bool isLive
        {
            get
            {
                if (settings == null) return false;
                foreach (var c in visualTree.physicalChildren)
                    if (c.isDocumentRoot) return true;
                return false;
            }
        }

        internal float scale => settings != null ? settings.ComputeScaleFactor() : 1f;

        internal Vector2 size
        {
            get
            {
                float s = scale;
                if (s <= 0f) s = 1f;
                return new Vector2(Screen.width / s, Screen.height / s);
            }
        }

        // Screen pixels (origin bottom-left) to panel coordinates (origin top-left, divided by the panel scale).
        internal Vector2 ScreenToPanel(Vector2 screenBottomLeft)
        {
            float s = scale;
            if (s <= 0f) s = 1f;
            return new Vector2(screenBottomLeft.x / s, (Screen.height - screenBottomLeft.y) / s);
        }

        internal void MarkLayoutDirty() => m_LayoutDirty = true;

        // Topmost pickable, displayed element whose worldBound holds the point (later siblings and children are on top).
        public VisualElement Pick(Vector2 point) => PickFrom(visualTree, point, Vector2.zero, size);

        private static VisualElement PickFrom(VisualElement e, Vector2 point, Vector2 parentOrigin, Vector2 parentSize)
        {
            if (e.DisplayOf() == DisplayStyle.None) return null;
            var l = e.ComputeLayout(parentSize);
            var origin = new Vector2(parentOrigin.x + l.x, parentOrigin.y + l.y);
            var kids = e.physicalChildren;
            for (int i = kids.Count - 1; i >= 0; i--)
            {
                var hit = PickFrom(kids[i], point, origin, l.size);
                if (hit != null) return hit;
            }
            if (e.pickingMode == PickingMode.Ignore || e.VisibilityOf() != Visibility.Visible) return null;
            var wb = new Rect(origin, l.size);
            return wb.Contains(point) ? e : null;
        }

        internal void AttachDocument(UIDocument doc, VisualElement root)
        {
            if (root.hierarchy.parent != null) root.RemoveFromHierarchy();
            var kids = visualTree.physicalChildren;
            int index = 0;
            for (int i = 0; i < kids.Count; i++)
            {
                if (kids[i].isDocumentRoot && kids[i].document != null && kids[i].document.sortingOrder <= doc.sortingOrder)
                    index = i + 1;
            }
            visualTree.hierarchy.Insert(index, root);
        }

        // Called for each element of a subtree that leaves this panel.
        internal void OnElementLeaving(VisualElement e)
        {
            focusController.Forget(e);
            UIToolkitInput.OnElementLeaving(this, e);
        }

        // Sends GeometryChangedEvent to every element whose layout rect changed since the last pass (new elements included).
        internal void UpdateLayout()
        {
            var sz = size;
            if (sz != m_LastSize)
            {
                m_LastSize = sz;
                m_LayoutDirty = true;
            }
            if (!m_LayoutDirty) return;
            m_LayoutDirty = false;
            var changed = new List<(VisualElement, Rect, Rect)>();
            Walk(visualTree, sz, changed);
            foreach (var (e, oldRect, newRect) in changed)
                EventDispatch.Dispatch(GeometryChangedEvent.GetPooled(oldRect, newRect), e);
        }

        private static void Walk(VisualElement e, Vector2 parentSize, List<(VisualElement, Rect, Rect)> changed)
        {
            var l = e.ComputeLayout(parentSize);
            if (!e.hasLayout || e.lastLayout != l)
            {
                changed.Add((e, e.hasLayout ? e.lastLayout : Rect.zero, l));
                e.lastLayout = l;
                e.hasLayout = true;
            }
            foreach (var c in e.physicalChildren)
                Walk(c, l.size, changed);
        }

        internal static IEnumerable<Panel> LivePanelsTopFirst()
        {
            s_All.RemoveAll(p => !p.hasSettings);
            var list = new List<Panel>();
            foreach (var p in s_All)
                if (p.isLive) list.Add(p);
            list.Sort((a, b) => b.sortingOrder.CompareTo(a.sortingOrder));
            return list;
        }
    }

    // A USS asset: Resources.Load gives one per .uss file (its text); only its display and visibility rules apply (UssRules).
    public class StyleSheet : ScriptableObject
    {
        [SerializeField] private string text;
        private List<UssRule> m_Rules;

        internal List<UssRule> rules => m_Rules ??= UssRules.Parse(text);
    }

    public class PanelSettings : ScriptableObject
    {
        [SerializeField] private PanelScaleMode m_ScaleMode = PanelScaleMode.ConstantPixelSize;
        [SerializeField] private float m_Scale = 1f;
        [SerializeField] private float m_ReferenceDpi = 96f;
        [SerializeField] private float m_FallbackDpi = 96f;
        [SerializeField] private Vector2Int m_ReferenceResolution = new Vector2Int(1200, 800);
        [SerializeField] private float m_Match;
        [SerializeField] private float m_SortingOrder;

        private Panel m_Panel;

        internal Panel panel => m_Panel ??= new Panel(this);

        public PanelScaleMode scaleMode { get => m_ScaleMode; set { m_ScaleMode = value; m_Panel?.MarkLayoutDirty(); } }
        public float scale { get => m_Scale; set { m_Scale = value; m_Panel?.MarkLayoutDirty(); } }
        public float referenceDpi { get => m_ReferenceDpi; set => m_ReferenceDpi = value; }
        public float fallbackDpi { get => m_FallbackDpi; set => m_FallbackDpi = value; }
        public Vector2Int referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; m_Panel?.MarkLayoutDirty(); } }
        public float match { get => m_Match; set => m_Match = value; }
        public float sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        // Screen pixels per panel unit.
        internal float ComputeScaleFactor()
        {
            float s;
            switch (m_ScaleMode)
            {
                case PanelScaleMode.ScaleWithScreenSize:
                    float rw = m_ReferenceResolution.x, rh = m_ReferenceResolution.y;
                    if (rw <= 0 || rh <= 0)
                    {
                        s = 1f;
                        break;
                    }
                    // Match width or height: a log-space blend of the two ratios (0 = width, 1 = height).
                    float sw = Screen.width / rw, sh = Screen.height / rh;
                    float m = Math.Clamp(m_Match, 0f, 1f);
                    double logW = Math.Log(sw, 2), logH = Math.Log(sh, 2);
                    s = (float)Math.Pow(2, logW + (logH - logW) * m);
                    break;
                case PanelScaleMode.ConstantPhysicalSize:
                    // Unity divides the screen's own DPI by referenceDpi and uses fallbackDpi only
                    // when that DPI is unknown. This stub never reads the screen DPI, so the
                    // factor is always fallbackDpi / referenceDpi (96 / 96 gives 1).
                    s = m_ReferenceDpi > 0 ? m_FallbackDpi / m_ReferenceDpi : 1f;
                    break;
                default:
                    s = 1f;
                    break;
            }
            s *= m_Scale;
            return s > 0f && !float.IsNaN(s) && !float.IsInfinity(s) ? s : 1f;
        }
    }

    // A MonoBehaviour whose root element joins its PanelSettings' panel while enabled.
    public sealed class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> s_Enabled = new List<UIDocument>();

        [SerializeField] private PanelSettings m_PanelSettings;
        [SerializeField] private float m_SortingOrder;

        private VisualElement m_Root;
        private bool m_IsEnabled;
        private Panel m_AttachedPanel;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set
            {
                m_PanelSettings = value;
                if (m_IsEnabled) Attach();
            }
        }

        public float sortingOrder
        {
            get => m_SortingOrder;
            set
            {
                m_SortingOrder = value;
                if (m_IsEnabled && m_AttachedPanel != null) Attach();
            }
        }

        /// <summary>
        /// Unity clones the document's visual tree asset into this root. The stub has no such
        /// asset, so the root starts empty and only code adds children to it.
        /// </summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new VisualElement
                    {
                        name = (gameObject != null ? gameObject.name : "UIDocument") + "-container",
                        pickingMode = PickingMode.Ignore,
                        isDocumentRoot = true,
                        document = this,
                    };
                }
                return m_Root;
            }
        }

        private void OnEnable()
        {
            m_IsEnabled = true;
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
            Attach();
        }

        private void OnDisable()
        {
            m_IsEnabled = false;
            s_Enabled.Remove(this);
            Detach();
        }

        private void OnDestroy()
        {
            m_IsEnabled = false;
            s_Enabled.Remove(this);
            Detach();
        }

        private void Attach()
        {
            if (m_PanelSettings == null)
            {
                Detach();
                return;
            }
            var p = m_PanelSettings.panel;
            m_AttachedPanel = p;
            p.AttachDocument(this, rootVisualElement);
        }

        private void Detach()
        {
            m_AttachedPanel = null;
            if (m_Root != null && m_Root.hierarchy.parent != null) m_Root.RemoveFromHierarchy();
        }
    }

    public static class RuntimePanelUtils
    {
        // screenPosition has its origin at the top left (Y flipped from Input.mousePosition).
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition)
        {
            float s = panel is Panel p ? p.scale : 1f;
            if (s <= 0f) s = 1f;
            return new Vector2(screenPosition.x / s, screenPosition.y / s);
        }
    }

    public static class PointerCaptureHelper
    {
        public static bool HasPointerCapture(this IEventHandler handler, int pointerId)
            => handler != null && ReferenceEquals(UIToolkitInput.GetCapturingElement(pointerId), handler);

        public static void CapturePointer(this IEventHandler handler, int pointerId)
        {
            if (handler is VisualElement ve) UIToolkitInput.Capture(ve, pointerId);
        }

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (handler is VisualElement ve) UIToolkitInput.Release(ve, pointerId);
        }
    }

    public abstract class UxmlTraits
    {
        public bool canHaveAnyChild { get; protected set; }
    }

    // Lets UXML name a custom element (no UXML is loaded here).
    public class UxmlFactory<TCreatedType, TTraits>
        where TCreatedType : VisualElement, new()
        where TTraits : UxmlTraits, new()
    {
        /// <summary>
        /// Unity's factory creates the element from a UXML attribute bag and a creation context and
        /// lets the traits initialise it. Here Create takes no arguments and TTraits is never used.
        /// </summary>
        public VisualElement Create() => new TCreatedType();
    }
}
