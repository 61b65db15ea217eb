// Stand-in for TextMesh Pro's TextMeshPro, TextMeshProUGUI, TextContainer and TextContainerAnchors
// (TMPro, old TMP ~1.2-1.3): the 3D text keeps its sorting layer and order, and its text container
// (a component on the same object) keeps width, height, margins and anchor.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        private TextContainer m_textContainer;

        public int sortingLayerID { get; set; }

        public int sortingOrder { get; set; }

        /// <summary>The object's TextContainer, added when missing.</summary>
        public TextContainer textContainer
        {
            get
            {
                if (m_textContainer == null)
                {
                    m_textContainer = GetComponent<TextContainer>();
                    if (m_textContainer == null)
                    {
                        m_textContainer = gameObject.AddComponent<TextContainer>();
                    }
                }
                return m_textContainer;
            }
        }

        /// <summary>The margins are the text container's.</summary>
        public override Vector4 margin
        {
            get { return textContainer.margins; }
            set { textContainer.margins = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextContainer : MonoBehaviour
    {
        private float m_width = 20f;
        private float m_height = 5f;
        private Vector4 m_margins;
        private TextContainerAnchors m_anchorPosition = TextContainerAnchors.Middle;

        public float width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public float height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>Left, top, right, bottom.</summary>
        public Vector4 margins
        {
            get { return m_margins; }
            set { m_margins = value; }
        }

        public TextContainerAnchors anchorPosition
        {
            get { return m_anchorPosition; }
            set { m_anchorPosition = value; }
        }
    }

    public enum TextContainerAnchors
    {
        Middle = 4,
        BottomLeft = 6,
        BottomRight = 8,
    }
}
