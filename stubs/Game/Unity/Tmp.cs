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
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            return font == null ? null : new TMP_FontAsset { name = font.name };
        }

        // Plain: an asset has every character.
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures)
        {
            missingCharacters = "";
            return true;
        }
    }

    public enum TextAlignmentOptions
    {
        Center,
        MidlineLeft,
    }

    public enum TextWrappingModes
    {
        Normal,
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; }

        public bool richText { get; set; } = true;

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; }

        public TextAlignmentOptions alignment { get; set; }

        public TextWrappingModes textWrappingMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
        }

        private string m_Text = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text != value)
                {
                    m_Text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public RectTransform textViewport { get; set; }

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public TMP_FontAsset fontAsset { get; set; }

        public LineType lineType { get; set; }

        public Color caretColor { get; set; }

        public bool customCaretColor { get; set; }
    }
}
