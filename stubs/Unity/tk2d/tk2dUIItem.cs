// Stand-in for 2D Toolkit's tk2dUIItem and tk2dUITouch (global namespace): a touchable item keeps the
// handlers the game subscribes. Touches come from the console player as messages sent straight to the
// game's methods; "NAME SimulateClick" raises an item's events as a tap does in one go, "tap NAME" as a
// finger's tap held some frames, "drag NAME > TARGET" as a drag.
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

    /// <summary>The screen point of a world position, as the main camera sees it.</summary>
    public static Vector2 ScreenPoint(Vector3 world)
    {
        return Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(world) : default(Vector2);
    }

    /// <summary>A tap where the item lies.</summary>
    public void SimulateClick()
    {
        SimulateClick(ScreenPoint(transform.position));
    }

    /// <summary>A tap at the screen point (the finger's Touch position) in one go: down, up, click and release, in tk2d's order.</summary>
    public void SimulateClick(Vector2 at)
    {
        foreach (int frame in SimulateTap(at, 0)) { }
    }

    /// <summary>Frames a finger's tap holds it down.</summary>
    private const int TapFrames = 4;

    /// <summary>
    /// A tap at the screen point as a finger does it: down, the finger held there some frames (each one for
    /// the caller to run), then up, click and release, in tk2d's order.
    /// </summary>
    public System.Collections.Generic.IEnumerable<int> SimulateTap(Vector2 at, int frames = TapFrames)
    {
        _touch = new tk2dUITouch { position = at };
        _isPressed = true;
        OnDown?.Invoke();
        OnDownUIItem?.Invoke(this);
        for (int i = 1; i <= frames; i++) yield return i;
        _isPressed = false;
        OnUpUIItem?.Invoke(this);
        OnClick?.Invoke();
        OnClickUIItem?.Invoke(this);
        OnRelease?.Invoke();
        OnReleaseUIItem?.Invoke(this);
        if (SendMessageOnClickMethodName != "") (sendMessageTarget ?? gameObject).SendMessage(SendMessageOnClickMethodName, this);
    }

    /// <summary>Frames a drag's finger takes for each leg of its path.</summary>
    private const int DragFrames = 8;

    /// <summary>
    /// A drag as a finger does it, from one screen point to another: down at the first, the finger moving a
    /// step each frame (first up or down to the end's height, then across), then up and release at the end (no
    /// click). Touch holds the finger's position and last move, which tk2dUIManager's input update lets the
    /// game read each frame; the enabled drag items (tk2dUIDragItem) on the item or under it follow the
    /// finger where it is, keeping the offset each had from it when pressed (or, enabled later, when first
    /// moved), so a tween of the card since the press does not shift where it ends. Each step is one frame for
    /// the caller to run.
    /// </summary>
    public System.Collections.Generic.IEnumerable<int> SimulateDrag(Vector2 from, Vector2 to)
    {
        _touch = new tk2dUITouch { position = from };
        _isPressed = true;
        OnDown?.Invoke();
        OnDownUIItem?.Invoke(this);
        var offsets = new System.Collections.Generic.Dictionary<tk2dUIDragItem, Vector3>();
        foreach (tk2dUIDragItem drag in GetComponentsInChildren<tk2dUIDragItem>())
            if (drag.enabled) offsets[drag] = drag.transform.position - Camera.main.ScreenToWorldPoint(from);
        yield return 0;
        var corner = new Vector2(from.x, to.y);
        foreach (var leg in new[] { new[] { from, corner }, new[] { corner, to } })
        {
            if (leg[0] == leg[1]) continue;
            for (int i = 1; i <= DragFrames; i++)
            {
                Vector2 last = _touch.position;
                _touch = new tk2dUITouch { position = (Vector3)leg[0] + ((Vector3)leg[1] - (Vector3)leg[0]) * ((float)i / DragFrames) };
                _touch.deltaPosition = _touch.position - last;
                Vector3 at = Camera.main.ScreenToWorldPoint(_touch.position);
                foreach (tk2dUIDragItem drag in GetComponentsInChildren<tk2dUIDragItem>())
                {
                    if (!drag.enabled) continue;
                    offsets.TryAdd(drag, drag.transform.position - Camera.main.ScreenToWorldPoint(last));
                    drag.transform.position = new Vector3(at.x + offsets[drag].x, at.y + offsets[drag].y, drag.transform.position.z);
                }
                yield return i;
            }
        }
        _touch.deltaPosition = default(Vector2);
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
