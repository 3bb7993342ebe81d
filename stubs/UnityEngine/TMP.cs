// Stand-in for TextMesh Pro (TMPro): texts with link parsing, a fixed-grid link hit test, and the input field.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        // The text with its rich-text tags removed.
        internal string m_visible = "";

        public string text
        {
            get => m_text;
            set
            {
                // Links are parsed here on every set, so textInfo.linkInfo is current at once;
                // TextMesh Pro fills textInfo only when it generates the text mesh.
                m_text = value ?? "";
                var links = new List<TMP_LinkInfo>();
                var visible = new StringBuilder();
                for (int i = 0; i < m_text.Length; i++)
                {
                    // Every <...> pair is dropped from m_visible whatever its name, whereas
                    // TextMesh Pro shows a tag it does not recognise as plain text; a '<' with no
                    // later '>' stays visible here.
                    int end = m_text[i] == '<' ? m_text.IndexOf('>', i) : -1;
                    if (end < 0)
                    {
                        visible.Append(m_text[i]);
                        continue;
                    }
                    string tag = m_text.Substring(i + 1, end - i - 1);
                    if (tag.StartsWith("link="))
                        links.Add(new TMP_LinkInfo { m_id = tag.Substring(5).Trim('"', '\''), linkTextfirstCharacterIndex = visible.Length });
                    else if (tag == "/link" && links.Count > 0)
                    {
                        TMP_LinkInfo last = links[links.Count - 1];
                        last.linkTextLength = visible.Length - last.linkTextfirstCharacterIndex;
                        links[links.Count - 1] = last;
                    }
                    i = end;
                }
                m_visible = visible.ToString();
                textInfo.linkInfo = links.ToArray();
            }
        }

        public TMP_TextInfo textInfo { get; } = new();
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18;
        public float fontSizeMax { get; set; } = 72;
    }

    public class TextMeshProUGUI : TMP_Text { }

    [System.Serializable]
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_LinkInfo
    {
        internal string m_id;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => m_id;
    }

    public static class TMP_TextUtilities
    {
        internal const float CellWidth = 10, CellHeight = 20;

        // The visible characters sit in fixed cells from the rect's top-left corner, wrapping at its
        // width and at '\n'; the camera is not needed for that.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var corners = new Vector3[4];
            text.rectTransform.GetWorldCorners(corners);
            int columns = Mathf.Max(1, Mathf.FloorToInt((corners[2].x - corners[1].x) / CellWidth));
            int col = Mathf.FloorToInt((position.x - corners[1].x) / CellWidth);
            int row = Mathf.FloorToInt((corners[1].y - position.y) / CellHeight);
            if (col < 0 || col >= columns || row < 0) return -1;
            int c = 0, r = 0;
            for (int i = 0; i < text.m_visible.Length; i++)
            {
                if (text.m_visible[i] == '\n')
                {
                    r++;
                    c = 0;
                    continue;
                }
                if (c == columns)
                {
                    r++;
                    c = 0;
                }
                if (r == row && c == col)
                {
                    TMP_LinkInfo[] links = text.textInfo.linkInfo;
                    for (int l = 0; l < links.Length; l++)
                        if (i >= links[l].linkTextfirstCharacterIndex && i < links[l].linkTextfirstCharacterIndex + links[l].linkTextLength)
                            return l;
                    return -1;
                }
                c++;
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine }

        public class OnChangeEvent : UnityEvent<string> { }

        public class SubmitEvent : UnityEvent<string> { }

        public class SelectionEvent : UnityEvent<string> { }

        string m_text = "";

        public string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == m_text) return;
                m_text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused { get; private set; }
        public Graphic placeholder { get; set; }
        public RectTransform textViewport { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new();
        public SubmitEvent onEndEdit { get; set; } = new();
        public SubmitEvent onSubmit { get; set; } = new();
        public SelectionEvent onSelect { get; set; } = new();
        public SelectionEvent onDeselect { get; set; } = new();
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool restoreOriginalTextOnEscape { get; set; } = true;

        public void SetTextWithoutNotify(string input) => m_text = input ?? "";

        public void ActivateInputField()
        {
            isFocused = true;
            onSelect.Invoke(m_text);
        }

        // An unfocused field has no edit to end.
        public void DeactivateInputField(bool clearSelection)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_text);
            onDeselect.Invoke(m_text);
        }
    }

    public class TMP_FontAsset : Object { }

    public enum TextAlignmentOptions { TopLeft = 257, Center = 4098 }

    public enum TextOverflowModes { Overflow }

    public enum TextWrappingModes { NoWrap, Normal }
}
