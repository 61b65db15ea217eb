// Stand-in for 2D Toolkit's tk2dTextMesh (global namespace): keeps the colour and scale it is given;
// Commit would rebuild the mesh, and there is none.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    private Color _color = Color.white;
    private Vector3 _scale = Vector3.one;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    public void Commit()
    {
    }
}
