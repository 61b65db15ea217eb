// Stand-in for TextMesh Pro's TMP_Text, TMP_TextInfo, TMP_LineInfo and Extents (TMPro, old TMP
// ~1.2-1.3): a text keeps its string, font, margin, alignment and colour; nothing is drawn. Its
// textInfo is laid out plainly from the string: one line per '\n', each character of the same width.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        // Plain metrics of the layout, in units: roughly a size-4 font.
        private const float CharWidth = 0.2f;
        private const float LineHeight = 0.4f;

        private static TMP_FontAsset s_defaultFont;

        private string m_text = "";
        private TMP_FontAsset m_fontAsset;
        private Vector4 m_margin;
        private TextAlignmentOptions m_alignment = TextAlignmentOptions.Left;
        private TMP_TextInfo m_textInfo;
        private string m_laidOutText;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>The font; a text given none has TMP's default font.</summary>
        public TMP_FontAsset font
        {
            get
            {
                if (m_fontAsset == null)
                {
                    if (s_defaultFont == null)
                    {
                        s_defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                        s_defaultFont.name = "LiberationSans SDF";
                    }
                    m_fontAsset = s_defaultFont;
                }
                return m_fontAsset;
            }
            set { m_fontAsset = value; }
        }

        public Material fontSharedMaterial => font.material;

        /// <summary>Left, top, right, bottom margins.</summary>
        public virtual Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        /// <summary>The layout of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_laidOutText != m_text)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        /// <summary>The box around the laid-out lines.</summary>
        public Bounds bounds
        {
            get
            {
                TMP_TextInfo info = textInfo;
                if (info.lineCount == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector2 min = info.lineInfo[0].lineExtents.min, max = info.lineInfo[0].lineExtents.max;
                for (int i = 1; i < info.lineCount; i++)
                {
                    min = new Vector2(Mathf.Min(min.x, info.lineInfo[i].lineExtents.min.x), Mathf.Min(min.y, info.lineInfo[i].lineExtents.min.y));
                    max = new Vector2(Mathf.Max(max.x, info.lineInfo[i].lineExtents.max.x), Mathf.Max(max.y, info.lineInfo[i].lineExtents.max.y));
                }
                return new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, 0), new Vector3(max.x - min.x, max.y - min.y, 0));
            }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        /// <summary>Sets the text with {0} replaced by the number, {0:n} with n decimals.</summary>
        public void SetText(string text, float arg0)
        {
            this.text = Regex.Replace(text, @"\{0(?::(\d))?\}",
                m => arg0.ToString("F" + (m.Groups[1].Success ? m.Groups[1].Value : "0"), CultureInfo.InvariantCulture));
        }

        /// <summary>Lays the text out now: one line per '\n' (rich-text tags take no room), lines
        /// downwards from y 0, each character CharWidth wide.</summary>
        public virtual void ForceMeshUpdate()
        {
            m_laidOutText = m_text;
            string[] lines = string.IsNullOrEmpty(m_text) ? new string[0] : m_text.Split('\n');
            m_textInfo = new TMP_TextInfo
            {
                lineCount = lines.Length,
                lineInfo = new TMP_LineInfo[Mathf.Max(lines.Length, 1)],
            };
            for (int i = 0; i < lines.Length; i++)
            {
                float length = Regex.Replace(lines[i], "<[^>]*>", "").TrimEnd('\r').Length * CharWidth;
                m_textInfo.lineInfo[i].length = length;
                m_textInfo.lineInfo[i].lineExtents.min = new Vector2(0f, -(i + 1) * LineHeight);
                m_textInfo.lineInfo[i].lineExtents.max = new Vector2(length, -i * LineHeight);
            }
        }
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LineInfo[] lineInfo;
    }

    public struct TMP_LineInfo
    {
        public float length;
        public Extents lineExtents;
    }

    public struct Extents
    {
        public Vector2 min;
        public Vector2 max;
    }
}
