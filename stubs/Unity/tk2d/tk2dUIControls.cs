// Stand-in for 2D Toolkit's smaller UI controls (tk2dUIUpDownButton, tk2dUITextInput, tk2dUIDragItem,
// tk2dUISoundItem, tk2dUIMask; global namespace, the project's modified tk2d): each keeps the state
// objects and values the game sets and reads. A tap on a text input's tk2dUIItem (on its object) focuses
// it: the device keyboard types into the focused field.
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
    private tk2dUIItem _uiItem;

    public string Text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }

    public bool IsFocus { get; private set; }

    private void OnEnable()
    {
        _uiItem = GetComponent<tk2dUIItem>();
        if (_uiItem != null) _uiItem.OnClick += SetFocus;
    }

    private void OnDisable()
    {
        if (_uiItem != null) _uiItem.OnClick -= SetFocus;
        IsFocus = false;
    }

    /// <summary>The field takes the keyboard from the one that had it.</summary>
    private void SetFocus()
    {
        foreach (tk2dUITextInput field in FindObjectsOfType<tk2dUITextInput>()) field.IsFocus = false;
        IsFocus = true;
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
