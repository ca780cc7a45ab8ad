// Stand-in for Unity's Renderer, MeshRenderer, MeshFilter and LineRenderer: real data (materials with per-renderer instances, world bounds, line positions); nothing is drawn.
using System;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1,
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
        DistributePerSegment = 2,
        RepeatPerSegment = 3,
    }

    public class Renderer : Component
    {
        private static readonly Material[] s_None = new Material[0];

        private bool m_Enabled = true;
        // Replaced, never changed in place, so cloned renderers don't share it.
        private Material[] m_Materials = s_None;
        private PropertySheet m_Block;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        /// <summary>
        /// True whenever the renderer is enabled and its object is active in the hierarchy; Unity's
        /// isVisible is true only while some camera actually sees the renderer, and no camera check
        /// is made here.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var mats = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                mats[0] = value;
                m_Materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? s_None : (Material[])value.Clone();
        }

        // Like Unity: the first access gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    return null;
                }
                Material first = Instance(m_Materials[0]);
                if (!ReferenceEquals(first, m_Materials[0]))
                {
                    var mats = (Material[])m_Materials.Clone();
                    mats[0] = first;
                    m_Materials = mats;
                }
                return first;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                var mats = (Material[])m_Materials.Clone();
                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i] = Instance(mats[i]);
                }
                m_Materials = mats;
                return (Material[])mats.Clone();
            }
            set => sharedMaterials = value;
        }

        // World-space axis-aligned bounds of what the renderer draws.
        public Bounds bounds => WorldBounds();

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty)
            {
                m_Block = null;
                return;
            }
            m_Block = new PropertySheet();
            m_Block.CopyFrom(properties.Sheet);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_Block != null)
            {
                dest.Sheet.CopyFrom(m_Block);
            }
        }

        internal override void CoreCopyFrom(Component source, Func<Object, Object> remap)
        {
            base.CoreCopyFrom(source, remap);
            EngineFields.Copy(source, this, remap);
        }

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ext = new Vector3(
                Mathf.Abs(m.m00 * e.x) + Mathf.Abs(m.m01 * e.y) + Mathf.Abs(m.m02 * e.z),
                Mathf.Abs(m.m10 * e.x) + Mathf.Abs(m.m11 * e.y) + Mathf.Abs(m.m12 * e.z),
                Mathf.Abs(m.m20 * e.x) + Mathf.Abs(m.m21 * e.y) + Mathf.Abs(m.m22 * e.z));
            return new Bounds(c, ext * 2f);
        }

        private Material Instance(Material shared)
        {
            if (shared == null || ReferenceEquals(shared.InstanceOwner, this))
            {
                return shared;
            }
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            copy.InstanceOwner = this;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            return TransformBounds(transform.localToWorldMatrix, filter.sharedMesh.bounds);
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        internal override void CoreCopyFrom(Component source, Func<Object, Object> remap)
        {
            base.CoreCopyFrom(source, remap);
            EngineFields.Copy(source, this, remap);
        }

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        // Like Unity: the first access gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh { InstanceOwner = this };
                }
                else if (!ReferenceEquals(m_Mesh.InstanceOwner, this))
                {
                    m_Mesh = m_Mesh.Duplicate(m_Mesh.name + " Instance");
                    m_Mesh.InstanceOwner = this;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null)
                {
                    value.InstanceOwner = this;
                }
            }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var positions = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, positions, Math.Min(positions.Length, m_Positions.Length));
                m_Positions = positions;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds! (index {index}, positionCount {m_Positions.Length})");
                return;
            }
            var positions = (Vector3[])m_Positions.Clone();
            positions[index] = position;
            m_Positions = positions;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError($"LineRenderer.GetPosition index out of bounds! (index {index}, positionCount {m_Positions.Length})");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        // Sets as many positions as both the array and positionCount allow (positionCount is unchanged).
        public void SetPositions(Vector3[] positions)
        {
            var copy = (Vector3[])m_Positions.Clone();
            Array.Copy(positions, copy, Math.Min(copy.Length, positions.Length));
            m_Positions = copy;
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        internal override Bounds WorldBounds() => PointBounds(useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix);

        private Bounds PointBounds(Matrix4x4 m)
        {
            if (m_Positions.Length == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            var b = new Bounds(m.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
            foreach (Vector3 p in m_Positions)
            {
                b.Encapsulate(m.MultiplyPoint3x4(p));
            }
            b.Expand(Mathf.Max(startWidth, endWidth) * widthMultiplier);
            return b;
        }
    }

    // Instantiate support for the engine's own components: copies every field the stand-in
    // declares (Unity copies a built-in component's whole state), arrays as copies.
    internal static class EngineFields
    {
        public static void Copy(Component source, Component target, Func<Object, Object> remap)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.Assembly != typeof(Component).Assembly)
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly)
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (value is Object o && remap != null)
                    {
                        value = remap(o);
                    }
                    else if (value is Array array)
                    {
                        value = array.Clone();
                    }
                    f.SetValue(target, value);
                }
            }
        }
    }
}
