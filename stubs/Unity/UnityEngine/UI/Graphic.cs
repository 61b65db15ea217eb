// Stand-in for Unity UI's Graphic and MaskableGraphic (UnityEngine.UI): nothing is drawn; a graphic keeps its colour.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
