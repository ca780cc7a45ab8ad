// Stand-in for Unity's RectTransform, RectTransformUtility, Canvas and CanvasGroup (real rect maths; root screen-space canvases are screen pixels).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // localPosition (the Transform's) is the stored truth; anchoredPosition is derived from it and the
    // parent's rect. Changing a rect keeps the anchoredPosition of it and of every RectTransform below it,
    // as Unity does, so children follow their anchors. A change of parent that left localPosition as it was
    // (SetParent(p, false), Instantiate under a parent) keeps the anchoredPosition instead, as in Unity.
    public class RectTransform : Transform
    {
        private Transform m_SnapParent;
        private Vector3 m_SnapLocal;
        private Vector2 m_SnapAnchored;
        private bool m_HasSnap;

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { DriveCanvas(); return m_AnchorMin; }
            set => Change(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get { DriveCanvas(); return m_AnchorMax; }
            set => Change(() => m_AnchorMax = value);
        }

        public Vector2 sizeDelta
        {
            get { DriveCanvas(); return m_SizeDelta; }
            set => Change(() => m_SizeDelta = value);
        }

        public Vector2 pivot
        {
            get { DriveCanvas(); return m_Pivot; }
            set => Change(() => m_Pivot = value);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                DriveCanvas();
                Vector2 reference = AnchorReference();
                Vector3 local = localPosition;
                var result = new Vector2(local.x - reference.x, local.y - reference.y);
                Snapshot(result);
                return result;
            }
            set
            {
                Vector2 reference = AnchorReference();
                Vector3 local = localPosition;
                Vector3 wanted = new Vector3(reference.x + value.x, reference.y + value.y, local.z);
                if (wanted != local)
                {
                    localPosition = wanted;
                }
                Snapshot(value);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 ap = anchoredPosition;
                Vector2 size = sizeDelta;
                Vector2 p = pivot;
                return new Vector2(ap.x - size.x * p.x, ap.y - size.y * p.y);
            }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 p = pivot;
                Vector2 ap = anchoredPosition;
                Change(() => m_SizeDelta -= offset);
                anchoredPosition = new Vector2(ap.x + offset.x * (1f - p.x), ap.y + offset.y * (1f - p.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 ap = anchoredPosition;
                Vector2 size = sizeDelta;
                Vector2 p = pivot;
                return new Vector2(ap.x + size.x * (1f - p.x), ap.y + size.y * (1f - p.y));
            }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 p = pivot;
                Vector2 ap = anchoredPosition;
                Change(() => m_SizeDelta += offset);
                anchoredPosition = new Vector2(ap.x + offset.x * p.x, ap.y + offset.y * p.y);
            }
        }

        public Rect rect
        {
            get
            {
                DriveCanvas();
                Vector2 parentSize = ParentRect().size;
                float w = parentSize.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = parentSize.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        private void Snapshot(Vector2 anchored)
        {
            m_SnapParent = parent;
            m_SnapLocal = localPosition;
            m_SnapAnchored = anchored;
            m_HasSnap = true;
        }

        internal override void CoreAwake()
        {
            base.CoreAwake();
            if (!m_HasSnap)
            {
                _ = anchoredPosition;
            }
        }

        internal override void CoreParentChanged()
        {
            base.CoreParentChanged();
            if (m_HasSnap && (object)m_SnapParent != parent && localPosition == m_SnapLocal)
            {
                anchoredPosition = m_SnapAnchored;
            }
            else
            {
                _ = anchoredPosition;
            }
        }

        private Rect ParentRect()
        {
            return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // The point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.xMin + pr.width * ax, pr.yMin + pr.height * ay);
        }

        private void Change(Action apply)
        {
            var saved = new List<KeyValuePair<RectTransform, Vector2>>();
            Collect(this, saved);
            apply();
            foreach (var entry in saved)
            {
                entry.Key.anchoredPosition = entry.Value;
            }
        }

        private static void Collect(RectTransform rt, List<KeyValuePair<RectTransform, Vector2>> list)
        {
            list.Add(new KeyValuePair<RectTransform, Vector2>(rt, rt.anchoredPosition));
            for (int i = 0; i < rt.childCount; i++)
            {
                if (rt.GetChild(i) is RectTransform child)
                {
                    Collect(child, list);
                }
            }
        }

        private bool m_Driving;

        // A root screen-space canvas covers the screen: its rect is the screen in pixels, centred at
        // (width/2, height/2), so world space under it is screen pixels (at scale factor 1).
        private void DriveCanvas()
        {
            if (m_Driving)
            {
                return;
            }
            Canvas canvas = GetComponent<Canvas>();
            // A ScreenSpaceCamera root canvas is driven like an overlay, centred in screen pixels,
            // whereas Unity places it in front of its worldCamera at planeDistance.
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.isRootCanvas)
            {
                return;
            }
            m_Driving = true;
            try
            {
                float scale = canvas.scaleFactor;
                Vector2 size = new Vector2(Screen.width / scale, Screen.height / scale);
                if (m_AnchorMin != Vector2.zero || m_AnchorMax != Vector2.zero || m_SizeDelta != size || m_Pivot != new Vector2(0.5f, 0.5f))
                {
                    Change(() =>
                    {
                        m_AnchorMin = Vector2.zero;
                        m_AnchorMax = Vector2.zero;
                        m_SizeDelta = size;
                        m_Pivot = new Vector2(0.5f, 0.5f);
                    });
                }
                Vector3 centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                if (position != centre)
                {
                    position = centre;
                }
                if (rotation != Quaternion.identity)
                {
                    rotation = Quaternion.identity;
                }
                if (localScale != new Vector3(scale, scale, scale))
                {
                    localScale = new Vector3(scale, scale, scale);
                }
            }
            finally
            {
                m_Driving = false;
            }
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float dist;
            if (!plane.Raycast(ray, out dist))
            {
                return false;
            }
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null)
            {
                return cam.ScreenPointToRay(screenPos);
            }
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        internal override void CoreAwake()
        {
            base.CoreAwake();
            UI.StandInRect.Ensure(this);
        }

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = Mathf.Max(0.0001f, value);
        }

        public bool isRootCanvas => ParentCanvas() == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas c = ParentCanvas(); c != null; c = c.ParentCanvas())
                {
                    root = c;
                }
                return root;
            }
        }

        // The camera that screen points go through for this canvas (null: screen pixels).
        internal Camera EventCamera
        {
            // A ScreenSpaceCamera canvas gives null here even when worldCamera is set, whereas
            // Unity's GraphicRaycaster sends its points through that camera.
            get
            {
                Canvas root = rootCanvas;
                if (root.renderMode == RenderMode.WorldSpace)
                {
                    return root.worldCamera != null ? root.worldCamera : Camera.main;
                }
                return null;
            }
        }

        internal int EffectiveSortingOrder => overrideSorting || isRootCanvas ? sortingOrder : rootCanvas.EffectiveSortingOrder;

        private Canvas ParentCanvas()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }
    }

    public class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
