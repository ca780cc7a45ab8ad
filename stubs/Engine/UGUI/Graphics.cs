// Stand-in for Unity's uGUI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, VertexHelper, UIVertex) and
// EventSystems.UIBehaviour: a graphic builds its vertices when made dirty; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    // The engine's UI components take their lifecycle through the core's hooks (CoreAwake, CoreEnable, CoreDisable).
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    internal static class StandInRect
    {
        // UI components bring a RectTransform, as their [RequireComponent(typeof(RectTransform))] does in Unity.
        internal static RectTransform Ensure(Component c)
        {
            if (c.gameObject == null)
            {
                return null;
            }
            return c.transform as RectTransform ?? c.gameObject.AddComponent<RectTransform>();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => StandInRect.Ensure(this);

        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual Texture mainTexture => null;

        internal override void CoreAwake()
        {
            base.CoreAwake();
            StandInRect.Ensure(this);
        }

        /// <summary>
        /// Unity's SetAllDirty also marks layout and material dirty; here only the vertices are
        /// rebuilt.
        /// </summary>
        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        // Unity rebuilds the mesh at the next canvas update; here it is built at once (and dropped: nothing draws it).
        public virtual void SetVerticesDirty()
        {
            if (isActiveAndEnabled)
            {
                using (var vh = new VertexHelper())
                {
                    OnPopulateMesh(vh);
                }
            }
        }

        // The default mesh: one quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return;
            }
            Rect r = rt.rect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255)
        };
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Vertices.Count;
        public int currentIndexCount => m_Indices.Count;

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        /// <summary>
        /// Only positions, colours, normals and the x and y of uv0 reach the mesh; Unity also fills
        /// tangents and uv1 to uv3.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.SetVertices(m_Vertices.ConvertAll(v => v.position));
            mesh.SetColors(m_Vertices.ConvertAll(v => v.color));
            mesh.SetUVs(0, m_Vertices.ConvertAll(v => new Vector2(v.uv0.x, v.uv0.y)));
            mesh.SetNormals(m_Vertices.ConvertAll(v => v.normal));
            mesh.SetTriangles(m_Indices, 0);
            mesh.RecalculateBounds();
        }

        public void Dispose()
        {
            Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;

        /// <summary>
        /// Setting sprite, overrideSprite, type, fillMethod, preserveAspect or fillAmount marks
        /// nothing dirty here, whereas Unity's Image rebuilds the graphic when one of them changes.
        /// </summary>
        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set => m_OverrideSprite = value;
        }

        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        /// <summary>
        /// Unity divides the sprite rect size by the image's pixelsPerUnit and first sets anchorMax
        /// to anchorMin; here the sprite rect's pixel size goes into sizeDelta as it is and the
        /// anchors stay.
        /// </summary>
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        /// <summary>
        /// Setting texture or uvRect marks nothing dirty here, unlike Unity's RawImage.
        /// </summary>
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => texture;

        /// <summary>
        /// Unlike Unity, anchorMax is not set to anchorMin before sizeDelta, so under stretched
        /// anchors the rect is larger than the texture.
        /// </summary>
        public override void SetNativeSize()
        {
            Texture tex = texture;
            if (tex != null && rectTransform != null)
            {
                Rect uv = uvRect;
                rectTransform.sizeDelta = new Vector2(Mathf.Round(tex.width * uv.width), Mathf.Round(tex.height * uv.height));
            }
        }
    }
}
