// Stand-in for TMPro (TextMesh Pro package): text components that keep their text and lay out one quad per character; nothing is drawn.
using System.Text;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        TopRight,
        Left,
        Right,
        BottomLeft,
        BottomRight,
        BaselineLeft,
        BaselineRight,
        MidlineLeft,
        MidlineRight,
        Capline,
        CaplineLeft,
        CaplineRight
    }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [UnityEngine.SerializeField]
        private string m_text = string.Empty;

        [UnityEngine.SerializeField]
        private TextAlignmentOptions m_textAlignment;

        [UnityEngine.SerializeField]
        private bool m_isRightToLeft;

        [System.NonSerialized]
        private TMP_TextInfo m_TextInfo;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText.ToString();
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public bool isRightToLeftText
        {
            get { return m_isRightToLeft; }
            set { m_isRightToLeft = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                UnityEngine.Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>Rebuilt from the text when it has changed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_TextInfo.text != m_text)
                {
                    m_TextInfo = new TMP_TextInfo(m_text);
                }
                return m_TextInfo;
            }
        }

        /// <summary>
        /// Does nothing in this stub; textInfo is rebuilt when read instead. TextMesh Pro
        /// regenerates the mesh and the text info here.
        /// </summary>
        public void ForceMeshUpdate()
        {
        }

        public virtual void ClearMesh()
        {
        }

        public virtual void UpdateGeometry(UnityEngine.Mesh mesh, int index)
        {
        }

        public virtual void UpdateVertexData()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Nothing is laid out on screen, so no link is ever under a point.</summary>
        public static int FindIntersectingLink(TMP_Text text, UnityEngine.Vector3 position, UnityEngine.Camera camera)
        {
            return -1;
        }
    }
}
