// Stand-in for TextMeshPro (TMPro) written for this project; it is not the TextMeshPro package.
// No text rendering: text and its settings are stored. Font assets stand in plainly for the engine's font code.
// Setting TMP_InputField.text to a new value fires onValueChanged.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
        public List<TMP_FontAsset> fallbackFontAssetTable;

        public Font sourceFontFile { get; set; }

        // A new asset named after the font, with an empty fallback table; null for no font.
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null)
            {
                return null;
            }
            return new TMP_FontAsset
            {
                name = font.name,
                sourceFontFile = font,
                fallbackFontAssetTable = new List<TMP_FontAsset>(),
            };
        }

        // Plain: an asset with a source font has every character; one without has none of them.
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures = false)
        {
            if (sourceFontFile != null)
            {
                missingCharacters = "";
                return true;
            }
            missingCharacters = characters ?? "";
            return false;
        }
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        TopJustified,
        TopFlush,
        TopGeoAligned,
        Left,
        Center,
        Right,
        Justified,
        Flush,
        CenterGeoAligned,
        BottomLeft,
        Bottom,
        BottomRight,
        BottomJustified,
        BottomFlush,
        BottomGeoAligned,
        BaselineLeft,
        Baseline,
        BaselineRight,
        BaselineJustified,
        BaselineFlush,
        BaselineGeoAligned,
        MidlineLeft,
        Midline,
        MidlineRight,
        MidlineJustified,
        MidlineFlush,
        MidlineGeoAligned,
        CaplineLeft,
        Capline,
        CaplineRight,
        CaplineJustified,
        CaplineFlush,
        CaplineGeoAligned,
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal,
        PreserveWhitespace,
        PreserveWhitespaceNoWrap,
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public bool richText { get; set; } = true;

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline,
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private TMP_FontAsset m_FontAsset;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // A new value is shown by the text component (when there is one) and fires onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                value ??= "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                if (textComponent != null)
                {
                    textComponent.text = value;
                }
                onValueChanged?.Invoke(value);
            }
        }

        public RectTransform textViewport { get; set; }

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        // Also given to the text component and to a text placeholder, as the input field does.
        public TMP_FontAsset fontAsset
        {
            get { return m_FontAsset; }
            set
            {
                m_FontAsset = value;
                if (textComponent != null)
                {
                    textComponent.font = value;
                }
                if (placeholder is TMP_Text placeholderText)
                {
                    placeholderText.font = value;
                }
            }
        }

        public LineType lineType { get; set; } = LineType.SingleLine;

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public bool customCaretColor { get; set; }
    }
}
