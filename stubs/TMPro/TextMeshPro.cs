// Stand-in for TextMesh Pro's text components: text and settings, with textInfo from a fixed-width layout.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public Vector3 bottomLeft;
        public float origin;
    }

    public struct TMP_LineInfo
    {
        public int visibleCharacterCount;
        public int spaceCount;
        public int firstCharacterIndex;
        public int firstVisibleCharacterIndex;
        public float length;
        public float width;
    }

    public class TMP_TextInfo
    {
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public int pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        readonly TMP_TextInfo m_textInfo;

        public float fontSize = 36f;
        public float fontSizeMax = 72f;
        /// <summary>
        /// Neither enableAutoSizing nor fontSizeMax affects Layout here, which always uses
        /// fontSize; TMP picks a size between its limits when auto-sizing is on.
        /// </summary>
        public bool enableAutoSizing;
        public float characterSpacing;
        public float lineSpacing;
        public bool richText = true;
        public bool parseCtrlCharacters = true;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public Vector4 margin;

        protected TMP_Text()
        {
            m_textInfo = new TMP_TextInfo();
        }

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Recomputed from the current text on every read, whereas in TMP textInfo holds
                // the result of the last mesh update and can lag a text change until
                // ForceMeshUpdate.
                Layout(m_text, m_textInfo);
                return m_textInfo;
            }
        }

        float Advance()
        {
            return fontSize * 0.5f + characterSpacing * fontSize * 0.01f;
        }

        float LineHeight()
        {
            return fontSize + lineSpacing * fontSize * 0.01f;
        }

        // The characters that are laid out: rich-text tags dropped, escaped "\n" turned into line feeds.
        string Parse(string source, out int[] sourceIndex)
        {
            StringBuilder sb = new StringBuilder();
            System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '\r')
                {
                    continue;
                }
                if (parseCtrlCharacters && c == '\\' && i + 1 < source.Length && source[i + 1] == 'n')
                {
                    sb.Append('\n');
                    indices.Add(i);
                    i++;
                    continue;
                }
                if (richText && c == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    int nextOpen = source.IndexOf('<', i + 1);
                    // Any such bracketed run is dropped whether or not it is a known tag, whereas
                    // TMP shows unrecognised tags as plain text.
                    if (close > i + 1 && (nextOpen < 0 || nextOpen > close)
                        && (char.IsLetter(source[i + 1]) || source[i + 1] == '/' || source[i + 1] == '#'))
                    {
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
                indices.Add(i);
            }
            sourceIndex = indices.ToArray();
            return sb.ToString();
        }

        // Lines split at '\n', each character fontSize * 0.5 wide, the block placed in the rect by the alignment.
        void Layout(string source, TMP_TextInfo info)
        {
            int[] sourceIndex;
            string chars = Parse(source ?? "", out sourceIndex);
            string[] lines = chars.Split('\n');
            int lineCount = chars.Length == 0 ? 0 : (chars.EndsWith("\n") ? lines.Length - 1 : lines.Length);

            RectTransform rt = rectTransform;
            Rect rect = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            float left = rect.xMin + margin.x;
            float right = rect.xMax - margin.z;
            float top = rect.yMax - margin.y;
            float bottom = rect.yMin + margin.w;
            float advance = Advance();
            float lineHeight = LineHeight();
            int horizontal = (int)alignment & 0xFF;
            int vertical = (int)alignment & 0xFF00;
            float blockHeight = lineCount * lineHeight;
            // Baseline, Geometry (midline) and Capline are all centred like Middle here, with no
            // font baseline or capline taken into account.
            float firstTop = vertical == (int)VerticalAlignmentOptions.Top ? top
                : vertical == (int)VerticalAlignmentOptions.Bottom ? bottom + blockHeight
                : (top + bottom) * 0.5f + blockHeight * 0.5f;

            info.lineCount = lineCount;
            info.pageCount = lineCount > 0 ? 1 : 0;
            info.spaceCount = 0;
            info.wordCount = 0;
            if (info.characterInfo.Length < chars.Length)
            {
                info.characterInfo = new TMP_CharacterInfo[chars.Length];
            }
            if (info.lineInfo.Length < lineCount)
            {
                info.lineInfo = new TMP_LineInfo[lineCount];
            }

            int index = 0;
            for (int line = 0; line < lineCount; line++)
            {
                string content = lines[line];
                float length = content.Length * advance;
                // Justified and Flush lines start at the left edge with normal spacing here, where
                // TMP stretches them across the width.
                float startX = horizontal == (int)HorizontalAlignmentOptions.Right ? right - length
                    : horizontal == (int)HorizontalAlignmentOptions.Center || horizontal == (int)HorizontalAlignmentOptions.Geometry
                        ? (left + right) * 0.5f - length * 0.5f
                        : left;
                float ascender = firstTop - line * lineHeight;
                float descender = ascender - fontSize;
                bool hasFeed = line < lines.Length - 1;
                int count = content.Length + (hasFeed ? 1 : 0);
                TMP_LineInfo lineInfo = new TMP_LineInfo
                {
                    firstCharacterIndex = index,
                    firstVisibleCharacterIndex = -1,
                    length = length,
                    width = right - left
                };
                bool inWord = false;
                for (int c = 0; c < count; c++, index++)
                {
                    char ch = c < content.Length ? content[c] : '\n';
                    bool visible = !char.IsWhiteSpace(ch);
                    float x = startX + c * advance;
                    info.characterInfo[index] = new TMP_CharacterInfo
                    {
                        character = ch,
                        index = sourceIndex[index],
                        bottomLeft = new Vector3(x, descender, 0f),
                        origin = x
                    };
                    if (ch == ' ')
                    {
                        lineInfo.spaceCount++;
                        info.spaceCount++;
                    }
                    if (visible)
                    {
                        lineInfo.visibleCharacterCount++;
                        if (lineInfo.firstVisibleCharacterIndex < 0)
                        {
                            lineInfo.firstVisibleCharacterIndex = index;
                        }
                        if (!inWord && char.IsLetterOrDigit(ch))
                        {
                            info.wordCount++;
                        }
                    }
                    inWord = char.IsLetterOrDigit(ch);
                }
                info.lineInfo[line] = lineInfo;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
