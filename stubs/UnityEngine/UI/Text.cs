// Stand-in for UnityEngine.UI.Text: a holder of the string and font settings, sized by a fixed-width layout.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";
        int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public bool supportRichText { get; set; } = true;

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in VisibleText().Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * m_FontSize * 0.5f;
            }
        }

        // The text without rich-text tags (b, i, size, color, material, quad) when rich text is on.
        string VisibleText()
        {
            if (!supportRichText)
            {
                return m_Text;
            }
            return System.Text.RegularExpressions.Regex.Replace(m_Text,
                "</?(b|i|size|color|material|quad)(=[^<>]*)?>", "");
        }
    }
}
