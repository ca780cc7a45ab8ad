// Stand-in for Unity's UI Toolkit style values (Length, StyleLength/Float/Color/Enum/Background, IStyle, IResolvedStyle): inline values kept per element.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Mimics UI Toolkit style values. Each Style* struct pairs a value with a StyleKeyword, and
    /// its value getter gives the type's default (Color.clear for colours) whenever a keyword is
    /// set. InlineStyle keeps only the properties that code has set, in a dictionary keyed by
    /// property name, and drops an entry when it is set to StyleKeyword.Null. When a layout
    /// property changes, InlineStyle tells its owner so geometry is recomputed, passing whether the
    /// property was display. ResolvedStyle reads that inline store, falls back to fixed defaults,
    /// and takes size and position from the owner's layout. Length.Resolve turns percentages into
    /// pixels against a parent size, so 50% of 400 gives 200.
    /// </summary>
    public struct Length : IEquatable<Length>
    {
        private float m_Value;
        private LengthUnit m_Unit;
        private StyleKeyword m_Keyword;

        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            m_Value = value;
            m_Unit = unit;
            m_Keyword = StyleKeyword.Undefined;
        }

        public float value { get => m_Value; set => m_Value = value; }
        public LengthUnit unit { get => m_Unit; set => m_Unit = value; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static Length Auto() => new Length { m_Keyword = StyleKeyword.Auto };
        public static Length None() => new Length { m_Keyword = StyleKeyword.None };
        public bool IsAuto() => m_Keyword == StyleKeyword.Auto;
        public bool IsNone() => m_Keyword == StyleKeyword.None;

        internal float Resolve(float parentSize) => m_Unit == LengthUnit.Percent ? parentSize * m_Value / 100f : m_Value;

        public static implicit operator Length(float value) => new Length(value);
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public bool Equals(Length other) => other.m_Value == m_Value && other.m_Unit == m_Unit && other.m_Keyword == m_Keyword;
        public override bool Equals(object obj) => obj is Length l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Unit, m_Keyword);

        public override string ToString()
        {
            if (IsAuto()) return "auto";
            if (IsNone()) return "none";
            return m_Value.ToString(CultureInfo.InvariantCulture) + (m_Unit == LengthUnit.Percent ? "%" : "px");
        }
    }

    /// <summary>
    /// Unity's Background can also hold a RenderTexture or a VectorImage. This stub holds only a
    /// texture and a sprite.
    /// </summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };

        public static bool operator ==(Background a, Background b) => a.Equals(b);
        public static bool operator !=(Background a, Background b) => !a.Equals(b);
        public bool Equals(Background other) => ReferenceEquals(texture, other.texture) && ReferenceEquals(sprite, other.sprite);
        public override bool Equals(object obj) => obj is Background b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(texture, sprite);
    }

    public interface IStyleValue<T>
    {
        T value { get; set; }
        StyleKeyword keyword { get; set; }
    }

    public struct StyleLength : IStyleValue<Length>, IEquatable<StyleLength>
    {
        private Length m_Value;
        private StyleKeyword m_Keyword;

        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { m_Value = v; m_Keyword = v.IsAuto() ? StyleKeyword.Auto : v.IsNone() ? StyleKeyword.None : StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }

        public Length value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : default; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }

        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
        public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
        public bool Equals(StyleLength other) => other.m_Keyword == m_Keyword && other.m_Value == m_Value;
        public override bool Equals(object obj) => obj is StyleLength s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }

    public struct StyleFloat : IStyleValue<float>, IEquatable<StyleFloat>
    {
        private float m_Value;
        private StyleKeyword m_Keyword;

        public StyleFloat(float v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { m_Value = 0f; m_Keyword = keyword; }

        public float value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : 0f; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }

        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
        public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
        public bool Equals(StyleFloat other) => other.m_Keyword == m_Keyword && other.m_Value == m_Value;
        public override bool Equals(object obj) => obj is StyleFloat s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString(CultureInfo.InvariantCulture) : m_Keyword.ToString();
    }

    public struct StyleColor : IStyleValue<Color>, IEquatable<StyleColor>
    {
        private Color m_Value;
        private StyleKeyword m_Keyword;

        public StyleColor(Color v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }

        public Color value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : Color.clear; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }

        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
        public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
        public static bool operator ==(StyleColor a, Color b) => a.m_Keyword == StyleKeyword.Undefined && a.m_Value == b;
        public static bool operator !=(StyleColor a, Color b) => !(a == b);
        public bool Equals(StyleColor other) => other.m_Keyword == m_Keyword && other.m_Value == m_Value;
        public override bool Equals(object obj) => obj is StyleColor s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }

    public struct StyleEnum<T> : IStyleValue<T>, IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        private T m_Value;
        private StyleKeyword m_Keyword;

        public StyleEnum(T v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }

        public T value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : default; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> other) => other.m_Keyword == m_Keyword && EqualityComparer<T>.Default.Equals(other.m_Value, m_Value);
        public override bool Equals(object obj) => obj is StyleEnum<T> s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }

    public struct StyleBackground : IStyleValue<Background>, IEquatable<StyleBackground>
    {
        private Background m_Value;
        private StyleKeyword m_Keyword;

        public StyleBackground(Background v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }

        public Background value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : default; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static bool operator ==(StyleBackground a, StyleBackground b) => a.Equals(b);
        public static bool operator !=(StyleBackground a, StyleBackground b) => !a.Equals(b);
        public bool Equals(StyleBackground other) => other.m_Keyword == m_Keyword && other.m_Value == m_Value;
        public override bool Equals(object obj) => obj is StyleBackground s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
    }

    /// <summary>
    /// A subset of Unity's IStyle: properties such as flexShrink, flexBasis, maxWidth and maxHeight
    /// are absent, so code that uses them won't compile against this stub.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleLength bottom { get; set; }
        StyleColor color { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength height { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength left { get; set; }
        StyleLength letterSpacing { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength minWidth { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength right { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleLength top { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength width { get; set; }
    }

    // The element's inline style: only what code sets is stored; unset properties read as StyleKeyword.Null.
    internal sealed class InlineStyle : IStyle
    {
        private readonly VisualElement m_Owner;
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        // Properties whose change moves or resizes the element (GeometryChangedEvent).
        private static readonly HashSet<string> s_Layout = new HashSet<string>
        {
            "bottom", "display", "height", "left", "marginBottom", "marginLeft", "marginRight", "marginTop", "minHeight", "minWidth",
            "paddingBottom", "paddingLeft", "paddingRight", "paddingTop", "position", "right", "top", "width",
            "borderBottomWidth", "borderLeftWidth", "borderRightWidth", "borderTopWidth",
        };

        public InlineStyle(VisualElement owner) { m_Owner = owner; }

        private T Get<T>(string prop, Func<StyleKeyword, T> unset) where T : struct
            => m_Values.TryGetValue(prop, out var v) ? (T)v : unset(StyleKeyword.Null);

        private void Set<T>(string prop, T value, StyleKeyword keyword) where T : struct
        {
            if (keyword == StyleKeyword.Null) m_Values.Remove(prop);
            else m_Values[prop] = value;
            if (s_Layout.Contains(prop)) m_Owner.OnLayoutStyleChanged(prop == "display");
        }

        internal bool IsSet(string prop) => m_Values.ContainsKey(prop);

        public StyleEnum<Align> alignItems { get => Get("alignItems", k => new StyleEnum<Align>(k)); set => Set("alignItems", value, value.keyword); }
        public StyleEnum<Align> alignSelf { get => Get("alignSelf", k => new StyleEnum<Align>(k)); set => Set("alignSelf", value, value.keyword); }
        public StyleColor backgroundColor { get => Get("backgroundColor", k => new StyleColor(k)); set => Set("backgroundColor", value, value.keyword); }
        public StyleBackground backgroundImage { get => Get("backgroundImage", k => new StyleBackground(k)); set => Set("backgroundImage", value, value.keyword); }
        public StyleColor borderBottomColor { get => Get("borderBottomColor", k => new StyleColor(k)); set => Set("borderBottomColor", value, value.keyword); }
        public StyleLength borderBottomLeftRadius { get => Get("borderBottomLeftRadius", k => new StyleLength(k)); set => Set("borderBottomLeftRadius", value, value.keyword); }
        public StyleLength borderBottomRightRadius { get => Get("borderBottomRightRadius", k => new StyleLength(k)); set => Set("borderBottomRightRadius", value, value.keyword); }
        public StyleFloat borderBottomWidth { get => Get("borderBottomWidth", k => new StyleFloat(k)); set => Set("borderBottomWidth", value, value.keyword); }
        public StyleColor borderLeftColor { get => Get("borderLeftColor", k => new StyleColor(k)); set => Set("borderLeftColor", value, value.keyword); }
        public StyleFloat borderLeftWidth { get => Get("borderLeftWidth", k => new StyleFloat(k)); set => Set("borderLeftWidth", value, value.keyword); }
        public StyleColor borderRightColor { get => Get("borderRightColor", k => new StyleColor(k)); set => Set("borderRightColor", value, value.keyword); }
        public StyleFloat borderRightWidth { get => Get("borderRightWidth", k => new StyleFloat(k)); set => Set("borderRightWidth", value, value.keyword); }
        public StyleColor borderTopColor { get => Get("borderTopColor", k => new StyleColor(k)); set => Set("borderTopColor", value, value.keyword); }
        public StyleLength borderTopLeftRadius { get => Get("borderTopLeftRadius", k => new StyleLength(k)); set => Set("borderTopLeftRadius", value, value.keyword); }
        public StyleLength borderTopRightRadius { get => Get("borderTopRightRadius", k => new StyleLength(k)); set => Set("borderTopRightRadius", value, value.keyword); }
        public StyleFloat borderTopWidth { get => Get("borderTopWidth", k => new StyleFloat(k)); set => Set("borderTopWidth", value, value.keyword); }
        public StyleLength bottom { get => Get("bottom", k => new StyleLength(k)); set => Set("bottom", value, value.keyword); }
        public StyleColor color { get => Get("color", k => new StyleColor(k)); set => Set("color", value, value.keyword); }
        public StyleEnum<DisplayStyle> display { get => Get("display", k => new StyleEnum<DisplayStyle>(k)); set => Set("display", value, value.keyword); }
        public StyleEnum<FlexDirection> flexDirection { get => Get("flexDirection", k => new StyleEnum<FlexDirection>(k)); set => Set("flexDirection", value, value.keyword); }
        public StyleFloat flexGrow { get => Get("flexGrow", k => new StyleFloat(k)); set => Set("flexGrow", value, value.keyword); }
        public StyleEnum<Wrap> flexWrap { get => Get("flexWrap", k => new StyleEnum<Wrap>(k)); set => Set("flexWrap", value, value.keyword); }
        public StyleLength fontSize { get => Get("fontSize", k => new StyleLength(k)); set => Set("fontSize", value, value.keyword); }
        public StyleLength height { get => Get("height", k => new StyleLength(k)); set => Set("height", value, value.keyword); }
        public StyleEnum<Justify> justifyContent { get => Get("justifyContent", k => new StyleEnum<Justify>(k)); set => Set("justifyContent", value, value.keyword); }
        public StyleLength left { get => Get("left", k => new StyleLength(k)); set => Set("left", value, value.keyword); }
        public StyleLength letterSpacing { get => Get("letterSpacing", k => new StyleLength(k)); set => Set("letterSpacing", value, value.keyword); }
        public StyleLength marginBottom { get => Get("marginBottom", k => new StyleLength(k)); set => Set("marginBottom", value, value.keyword); }
        public StyleLength marginLeft { get => Get("marginLeft", k => new StyleLength(k)); set => Set("marginLeft", value, value.keyword); }
        public StyleLength marginRight { get => Get("marginRight", k => new StyleLength(k)); set => Set("marginRight", value, value.keyword); }
        public StyleLength marginTop { get => Get("marginTop", k => new StyleLength(k)); set => Set("marginTop", value, value.keyword); }
        public StyleLength minHeight { get => Get("minHeight", k => new StyleLength(k)); set => Set("minHeight", value, value.keyword); }
        public StyleLength minWidth { get => Get("minWidth", k => new StyleLength(k)); set => Set("minWidth", value, value.keyword); }
        public StyleFloat opacity { get => Get("opacity", k => new StyleFloat(k)); set => Set("opacity", value, value.keyword); }
        public StyleEnum<Overflow> overflow { get => Get("overflow", k => new StyleEnum<Overflow>(k)); set => Set("overflow", value, value.keyword); }
        public StyleLength paddingBottom { get => Get("paddingBottom", k => new StyleLength(k)); set => Set("paddingBottom", value, value.keyword); }
        public StyleLength paddingLeft { get => Get("paddingLeft", k => new StyleLength(k)); set => Set("paddingLeft", value, value.keyword); }
        public StyleLength paddingRight { get => Get("paddingRight", k => new StyleLength(k)); set => Set("paddingRight", value, value.keyword); }
        public StyleLength paddingTop { get => Get("paddingTop", k => new StyleLength(k)); set => Set("paddingTop", value, value.keyword); }
        public StyleEnum<Position> position { get => Get("position", k => new StyleEnum<Position>(k)); set => Set("position", value, value.keyword); }
        public StyleLength right { get => Get("right", k => new StyleLength(k)); set => Set("right", value, value.keyword); }
        public StyleEnum<TextOverflow> textOverflow { get => Get("textOverflow", k => new StyleEnum<TextOverflow>(k)); set => Set("textOverflow", value, value.keyword); }
        public StyleLength top { get => Get("top", k => new StyleLength(k)); set => Set("top", value, value.keyword); }
        public StyleColor unityBackgroundImageTintColor { get => Get("unityBackgroundImageTintColor", k => new StyleColor(k)); set => Set("unityBackgroundImageTintColor", value, value.keyword); }
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get => Get("unityBackgroundScaleMode", k => new StyleEnum<ScaleMode>(k)); set => Set("unityBackgroundScaleMode", value, value.keyword); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get("unityFontStyleAndWeight", k => new StyleEnum<FontStyle>(k)); set => Set("unityFontStyleAndWeight", value, value.keyword); }
        public StyleEnum<TextAnchor> unityTextAlign { get => Get("unityTextAlign", k => new StyleEnum<TextAnchor>(k)); set => Set("unityTextAlign", value, value.keyword); }
        public StyleEnum<Visibility> visibility { get => Get("visibility", k => new StyleEnum<Visibility>(k)); set => Set("visibility", value, value.keyword); }
        public StyleEnum<WhiteSpace> whiteSpace { get => Get("whiteSpace", k => new StyleEnum<WhiteSpace>(k)); set => Set("whiteSpace", value, value.keyword); }
        public StyleLength width { get => Get("width", k => new StyleLength(k)); set => Set("width", value, value.keyword); }
    }

    /// <summary>
    /// Far fewer members than Unity's IResolvedStyle, which also exposes margins, paddings, borders
    /// and flex values.
    /// </summary>
    public interface IResolvedStyle
    {
        Color backgroundColor { get; }
        Color color { get; }
        DisplayStyle display { get; }
        float fontSize { get; }
        float height { get; }
        float left { get; }
        float opacity { get; }
        Position position { get; }
        float top { get; }
        Visibility visibility { get; }
        float width { get; }
    }

    // Resolved values: the inline style where set, otherwise Unity's defaults; sizes and offsets from the stand-in layout.
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement m_Owner;

        public ResolvedStyle(VisualElement owner) { m_Owner = owner; }

        private IStyle S => m_Owner.style;

        /// <summary>
        /// Unlike in Unity, values from USS stylesheets never reach the resolved style here. Only
        /// the inline backgroundColor counts, and an element without one reads clear.
        /// </summary>
        public Color backgroundColor => S.backgroundColor.keyword == StyleKeyword.Undefined ? S.backgroundColor.value : Color.clear;
        /// <summary>
        /// Unity resolves colour through stylesheet rules and inheritance from the parent. Here
        /// only the element's own inline colour counts, else black, so a parent's colour never
        /// reaches its children.
        /// </summary>
        public Color color => S.color.keyword == StyleKeyword.Undefined ? S.color.value : Color.black;
        public DisplayStyle display => m_Owner.DisplayOf();
        /// <summary>
        /// fontSize is also inherited in Unity. Here an element without an inline size reads 12
        /// whatever its parent uses.
        /// </summary>
        public float fontSize => S.fontSize.keyword == StyleKeyword.Undefined ? S.fontSize.value.value : 12f;
        public float height => m_Owner.layout.height;
        public float left => m_Owner.layout.x;
        public float opacity => S.opacity.keyword == StyleKeyword.Undefined ? S.opacity.value : 1f;
        public Position position => S.position.keyword == StyleKeyword.Undefined ? S.position.value : Position.Relative;
        public float top => m_Owner.layout.y;
        public Visibility visibility => m_Owner.VisibilityOf();
        public float width => m_Owner.layout.width;
    }
}
