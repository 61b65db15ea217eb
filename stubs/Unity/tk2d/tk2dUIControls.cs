// Stand-in for 2D Toolkit's smaller UI controls (tk2dUIUpDownButton, tk2dUITextInput, tk2dUIDragItem,
// tk2dUISoundItem, tk2dUIMask; global namespace, the project's modified tk2d): each keeps the state
// objects and values the game sets and reads.
using UnityEngine;

public class tk2dUIUpDownButton : MonoBehaviour
{
    public GameObject upStateGO;
    public GameObject downStateGO;
}

public class tk2dUITextInput : MonoBehaviour
{
    /// <summary>Shown while the text is empty.</summary>
    public string emptyDisplayText;

    private string _text = "";

    public string Text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }
}

public class tk2dUIDragItem : MonoBehaviour
{
    /// <summary>Screen movement of the last drag (modified tk2d).</summary>
    public Vector2 swipeVector;
}

public class tk2dUISoundItem : MonoBehaviour
{
}

public class tk2dUIMask : MonoBehaviour
{
}
