// Stand-in for 2D Toolkit's tk2dUIItem and tk2dUITouch (global namespace): a touchable item keeps the
// handlers the game subscribes. Touches come from the console player as messages sent straight to the
// game's methods, so nothing here raises these events.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public string SendMessageOnClickMethodName = "";

    private tk2dUITouch _touch;
    private bool _isPressed;

    public event Action OnDown;
    public event Action OnRelease;
    public event Action OnClick;

    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnUpUIItem;
    public event Action<tk2dUIItem> OnReleaseUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;

    /// <summary>The touch pressing this item (the last one, once released).</summary>
    public tk2dUITouch Touch => _touch;

    public bool IsPressed => _isPressed;
}

public struct tk2dUITouch
{
    public Vector2 position;
    public Vector2 deltaPosition;
}
