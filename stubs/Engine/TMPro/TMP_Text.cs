// Stand-in for TextMeshPro's text components (TMPro TMP_Text, TextMeshProUGUI, TextMeshPro), TMP_FontAsset, TMP_Settings and the text enums: text and settings kept, sizes estimated, nothing drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200
    }

    // Horizontal part | vertical part, as TextMeshPro numbers them.
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Top = 0x102,
        TopRight = 0x104,
        TopJustified = 0x108,
        Left = 0x201,
        Center = 0x202,
        Right = 0x204,
        Justified = 0x208,
        BottomLeft = 0x401,
        Bottom = 0x402,
        BottomRight = 0x404,
        BottomJustified = 0x408,
        BaselineLeft = 0x801,
        Baseline = 0x802,
        BaselineRight = 0x804,
        MidlineLeft = 0x1001,
        Midline = 0x1002,
        MidlineRight = 0x1004,
        CaplineLeft = 0x2001,
        Capline = 0x2002,
        CaplineRight = 0x2004
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    // No font assets ship with the stand-in: the default font asset is null and text falls back to it.
    public class TMP_Settings : ScriptableObject
    {
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// This pattern removes anything between angle brackets. TextMeshPro removes only the tags
        /// it recognises and shows unknown ones as text.
        /// </summary>
        private static readonly Regex RichTextTag = new Regex("<[^<>]*>", RegexOptions.Compiled);

        [SerializeField] protected string m_text = string.Empty;
        private Material m_FontMaterial;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool richText { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);

        public bool enableWordWrapping
        {
            get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        // The material instance TextMeshPro makes for this text on first use.
        public virtual Material fontMaterial
        {
            get
            {
                if (m_FontMaterial == null)
                {
                    m_FontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                    m_FontMaterial.name = "TMP Font Material (Instance)";
                }
                return m_FontMaterial;
            }
            set => m_FontMaterial = value;
        }

        // The text as shown: rich-text tags removed.
        internal string DisplayedText => richText ? RichTextTag.Replace(m_text ?? string.Empty, string.Empty) : m_text ?? string.Empty;

        // Estimates: a character is about half the font size wide, a line 1.2 font sizes high.
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;

        public Vector2 GetPreferredValues()
        {
            return Measure(DisplayedText);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return Measure(richText ? RichTextTag.Replace(text ?? string.Empty, string.Empty) : text ?? string.Empty);
        }

        /// <summary>
        /// This estimate ignores word wrapping and the rect width. TextMeshPro's preferred height
        /// counts the lines as wrapped at the text's width.
        /// </summary>
        private Vector2 Measure(string shown)
        {
            if (shown.Length == 0)
            {
                return Vector2.zero;
            }
            string[] lines = shown.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>
        /// This does nothing here. TextMeshPro regenerates the text mesh and its text info at once.
        /// </summary>
        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The 3D text: like Unity's, it comes with a MeshRenderer.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        internal override void CoreAwake()
        {
            base.CoreAwake();
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }
        }
    }
}
