// Stand-in for 2D Toolkit's tk2dUIItem and tk2dUITouch (global namespace): a touchable item keeps the
// handlers the game subscribes. Touches come from the console player as messages sent straight to the
// game's methods; "NAME SimulateClick" raises an item's events as a tap does, "drag NAME > TARGET" as a drag.
// A tap sends SendMessageOnClickMethodName with the item to sendMessageTarget (set by the scene's wiring),
// else to the item's own object.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public string SendMessageOnClickMethodName = "";
    public GameObject sendMessageTarget { get; set; }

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

    /// <summary>A tap: down, up, click and release, in tk2d's order.</summary>
    public void SimulateClick()
    {
        OnDown?.Invoke();
        OnDownUIItem?.Invoke(this);
        OnUpUIItem?.Invoke(this);
        OnClick?.Invoke();
        OnClickUIItem?.Invoke(this);
        OnRelease?.Invoke();
        OnReleaseUIItem?.Invoke(this);
        if (SendMessageOnClickMethodName != "") (sendMessageTarget ?? gameObject).SendMessage(SendMessageOnClickMethodName, this);
    }

    /// <summary>A drag: down, the item carried to the point, then up and release (no click).</summary>
    public void SimulateDrag(Vector3 to)
    {
        _isPressed = true;
        OnDown?.Invoke();
        OnDownUIItem?.Invoke(this);
        transform.position = to;
        _isPressed = false;
        OnUpUIItem?.Invoke(this);
        OnRelease?.Invoke();
        OnReleaseUIItem?.Invoke(this);
    }
}

public struct tk2dUITouch
{
    public Vector2 position;
    public Vector2 deltaPosition;
}
