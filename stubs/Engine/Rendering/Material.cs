// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: shaders are names; material properties, keywords, tags and render queue are kept in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        private static readonly string[] s_UrpProperties =
        {
            "_BaseMap", "_BaseColor", "_MainTex", "_Color", "_Cutoff", "_Surface", "_Blend", "_AlphaClip", "_SrcBlend", "_DstBlend",
            "_SrcBlendAlpha", "_DstBlendAlpha", "_ZWrite", "_Cull", "_QueueOffset", "_Smoothness", "_Metallic", "_BumpMap",
            "_EmissionColor", "_EmissionMap", "_ReceiveShadows",
        };
        private static readonly string[] s_LegacyProperties = { "_MainTex", "_Color" };

        private Shader(string name)
        {
            this.name = name;
        }

        // Unity's built-in transparent shaders draw in the transparent queue; all others in geometry.
        public int renderQueue
        {
            get
            {
                switch (name)
                {
                    case "Sprites/Default":
                    case "Unlit/Transparent":
                    case "UI/Default":
                        return 3000;
                    default:
                        return 2000;
                }
            }
        }

        internal bool IsUniversal => name.StartsWith("Universal Render Pipeline/", StringComparison.Ordinal);

        // The properties the named shader declares, as far as the code asks about them.
        internal bool Declares(string property)
        {
            if (IsUniversal)
            {
                return Array.IndexOf(s_UrpProperties, property) >= 0;
            }
            if (name.StartsWith("Custom/", StringComparison.Ordinal) || name.StartsWith("UIOverhaul/", StringComparison.Ordinal))
            {
                return false;
            }
            return Array.IndexOf(s_LegacyProperties, property) >= 0;
        }

        // Every name gives a shader (the project's shaders are not built here); null only for no name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader(name);
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    id = s_Names.Count + 1;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Ids)
            {
                return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "";
            }
        }
    }

    // The property values a Material or MaterialPropertyBlock holds, keyed by Shader.PropertyToID.
    internal sealed class PropertySheet
    {
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Vector4> TextureST = new Dictionary<int, Vector4>();

        public bool IsEmpty => Colors.Count == 0 && Floats.Count == 0 && Textures.Count == 0 && TextureST.Count == 0;

        public bool Has(int id) => Colors.ContainsKey(id) || Floats.ContainsKey(id) || Textures.ContainsKey(id);

        public void Clear()
        {
            Colors.Clear();
            Floats.Clear();
            Textures.Clear();
            TextureST.Clear();
        }

        public void CopyFrom(PropertySheet other)
        {
            Clear();
            foreach (var kv in other.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
            foreach (var kv in other.TextureST) TextureST[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private int m_RenderQueue = -1;
        private PropertySheet m_Props = new PropertySheet();
        private HashSet<string> m_Keywords = new HashSet<string>();
        private Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        // The renderer whose `material` made this instance (Unity's per-renderer instance).
        internal Renderer InstanceOwner;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            m_Shader = source.m_Shader;
            name = source.name;
            hideFlags = source.hideFlags;
            CopyState(source);
        }

        internal override Object CoreClone() => new Material(this);

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000);
            set => m_RenderQueue = value;
        }

        private bool Universal => m_Shader != null && m_Shader.IsUniversal;
        private string MainColor => Universal ? "_BaseColor" : "_Color";
        private string OtherColor => Universal ? "_Color" : "_BaseColor";
        private string MainTex => Universal ? "_BaseMap" : "_MainTex";
        private string OtherTex => Universal ? "_MainTex" : "_BaseMap";

        // Material.color reads the shader's main colour (_BaseColor on URP shaders, _Color otherwise);
        // when only the other name was set, that one answers.
        public Color color
        {
            get
            {
                if (m_Props.Colors.TryGetValue(Shader.PropertyToID(MainColor), out Color c) || m_Props.Colors.TryGetValue(Shader.PropertyToID(OtherColor), out c))
                {
                    return c;
                }
                return Color.white;
            }
            set
            {
                SetColor(MainColor, value);
                if (m_Props.Colors.ContainsKey(Shader.PropertyToID(OtherColor)))
                {
                    SetColor(OtherColor, value);
                }
            }
        }

        public Texture mainTexture
        {
            get
            {
                if (m_Props.Textures.TryGetValue(Shader.PropertyToID(MainTex), out Texture t) || m_Props.Textures.TryGetValue(Shader.PropertyToID(OtherTex), out t))
                {
                    return t;
                }
                return null;
            }
            set
            {
                SetTexture(MainTex, value);
                if (m_Props.Textures.ContainsKey(Shader.PropertyToID(OtherTex)))
                {
                    SetTexture(OtherTex, value);
                }
            }
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale(MainTex);
            set => SetTextureScale(MainTex, value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset(MainTex);
            set => SetTextureOffset(MainTex, value);
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        /// <summary>
        /// A property counts as present here once a colour, float or texture has been set under its
        /// name on this material, or when the name is in the stub's fixed list for the shader's
        /// name. Unity instead answers from the properties that the assigned shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => m_Props.Has(nameID) || (m_Shader != null && m_Shader.Declares(Shader.IDToName(nameID)));

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props.Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Props.Colors.TryGetValue(nameID, out Color c) ? c : DefaultColor(nameID);

        public void SetVector(string name, Vector4 value) => SetColor(name, new Color(value.x, value.y, value.z, value.w));
        public void SetVector(int nameID, Vector4 value) => SetColor(nameID, new Color(value.x, value.y, value.z, value.w));

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Props.Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Props.Floats.TryGetValue(nameID, out float f) ? f : 0f;

        // Like Unity, SetInt stores a float property.
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Props.Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Props.Textures.TryGetValue(nameID, out Texture t) ? t : null;

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            m_Props.TextureST[Shader.PropertyToID(name)] = new Vector4(value.x, value.y, st.z, st.w);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            m_Props.TextureST[Shader.PropertyToID(name)] = new Vector4(st.x, st.y, value.x, value.y);
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = GetST(name);
            return new Vector2(st.x, st.y);
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = GetST(name);
            return new Vector2(st.z, st.w);
        }

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                m_Tags.Remove(tag);
            }
            else
            {
                m_Tags[tag] = val;
            }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                throw new ArgumentNullException(nameof(mat));
            }
            CopyState(mat);
        }

        private void CopyState(Material source)
        {
            m_Props = new PropertySheet();
            m_Props.CopyFrom(source.m_Props);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_Tags = new Dictionary<string, string>(source.m_Tags);
            m_RenderQueue = source.m_RenderQueue;
        }

        private Vector4 GetST(string name) => m_Props.TextureST.TryGetValue(Shader.PropertyToID(name), out Vector4 st) ? st : new Vector4(1f, 1f, 0f, 0f);

        private Color DefaultColor(int nameID)
        {
            string n = Shader.IDToName(nameID);
            return n == "_Color" || n == "_BaseColor" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertySheet Sheet = new PropertySheet();

        public bool isEmpty => Sheet.IsEmpty;

        public void Clear() => Sheet.Clear();

        public void SetColor(string name, Color value) => Sheet.Colors[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => Sheet.Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Sheet.Colors.TryGetValue(nameID, out Color c) ? c : new Color(0f, 0f, 0f, 0f);

        public void SetVector(string name, Vector4 value) => Sheet.Colors[Shader.PropertyToID(name)] = new Color(value.x, value.y, value.z, value.w);
        public void SetFloat(string name, float value) => Sheet.Floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => Sheet.Floats[nameID] = value;
        public float GetFloat(string name) => Sheet.Floats.TryGetValue(Shader.PropertyToID(name), out float f) ? f : 0f;
        public void SetTexture(string name, Texture value) => Sheet.Textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Sheet.Textures[nameID] = value;
        public Texture GetTexture(string name) => Sheet.Textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
    }
}
