// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text / TextMeshProUGUI with text, color and
// alignment, and a preferred size computed from the text (lines and characters at the font size);
// TMP_InputField (setting text fires onValueChanged, SetTextWithoutNotify does not; its label shows
// the text, or asterisks for a password); TMP_Dropdown (options, value, caption).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        /// <summary>Average glyph width and line height, as fractions of the font size.</summary>
        public const float CharWidth = 0.5f, LineHeight = 1.2f;

        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float fontSize { get; set; } = 36f;

        /// <summary>Width of the longest line, unwrapped.</summary>
        public float preferredWidth => Lines(float.PositiveInfinity).Select(l => l.Length).DefaultIfEmpty(0).Max() * CharWidth * fontSize;

        /// <summary>Height of the lines, wrapped at the rect's width.</summary>
        public float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : float.PositiveInfinity;
                return Lines(width).Count * LineHeight * fontSize;
            }
        }

        /// <summary>The preferred width and height of the current text (see preferredWidth, preferredHeight).</summary>
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        /// <summary>The mesh is not built in this stand-in: sizes are computed on demand.</summary>
        public void ForceMeshUpdate() { }

        /// <summary>The visible lines: rich-text tags removed, split at line breaks, then wrapped by words at maxWidth.</summary>
        List<string> Lines(float maxWidth)
        {
            var result = new List<string>();
            string visible = Regex.Replace(m_text, "<[^<>]+>", "");
            if (visible.Length == 0) return result;
            int maxChars = float.IsInfinity(maxWidth) ? int.MaxValue : Math.Max(1, (int)(maxWidth / (CharWidth * fontSize)));
            foreach (string hard in visible.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in hard.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= maxChars) { line = candidate; continue; }
                    if (line.Length > 0) result.Add(line);
                    line = word;
                    while (line.Length > maxChars) { result.Add(line.Substring(0, maxChars)); line = line.Substring(maxChars); }
                }
                result.Add(line);
            }
            return result;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>The label showing the text.</summary>
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }

        /// <summary>Password and Pin show asterisks once the label is updated (ForceLabelUpdate).</summary>
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }

        /// <summary>Setting a different text fires onValueChanged and updates the label.</summary>
        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (value == m_Text) return;
            m_Text = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        public void ForceLabelUpdate() => UpdateLabel();

        protected void UpdateLabel()
        {
            if (m_TextComponent == null) return;
            bool hidden = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
            m_TextComponent.text = hidden ? new string('*', m_Text.Length) : m_Text;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Setting the list keeps value as it is and refreshes the caption.</summary>
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }

        /// <summary>The chosen index, clamped to the options; a change fires onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
    }
}
