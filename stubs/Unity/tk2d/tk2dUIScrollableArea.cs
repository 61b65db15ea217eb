// Stand-in for 2D Toolkit's tk2dUIScrollableArea (global namespace): keeps the content and visible
// lengths and the scroll Value (0..1, raising OnScroll when it changes); MeasureContentLength measures
// the sprites under contentContainer along the scroll axis.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
    private enum Axes { XAxis, YAxis }

    /// <summary>The object holding the scrolled content.</summary>
    public GameObject contentContainer;
    public bool allowSwipeScrolling = true;

    [SerializeField] private Axes scrollAxes = Axes.YAxis;

    private float _contentLength;
    private float _visibleAreaLength = 1f;
    private float _value;

    public event Action<tk2dUIScrollableArea> OnScroll;

    public float ContentLength
    {
        get { return _contentLength; }
        set { _contentLength = value; }
    }

    public float VisibleAreaLength
    {
        get { return _visibleAreaLength; }
        set { _visibleAreaLength = value; }
    }

    /// <summary>Scroll position from 0 (start) to 1 (end).</summary>
    public float Value
    {
        get { return _value; }
        set
        {
            float v = Mathf.Clamp(value, 0f, 1f);
            if (v != _value)
            {
                _value = v;
                OnScroll?.Invoke(this);
            }
        }
    }

    /// <summary>Length of the sprites under contentContainer along the scroll axis, counted from the
    /// container's origin; without any, 0.9 of the visible length as tk2d answers.</summary>
    public float MeasureContentLength()
    {
        Transform container = contentContainer.transform;
        bool found = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (tk2dBaseSprite sprite in contentContainer.GetComponentsInChildren<tk2dBaseSprite>())
        {
            Bounds b = sprite.GetBounds();
            Vector3 at = container.InverseTransformPoint(sprite.transform.position);
            Vector3 lo = at + b.min, hi = at + b.max;
            min = new Vector3(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y), 0f);
            max = new Vector3(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y), 0f);
            found = true;
        }
        if (!found)
        {
            return _visibleAreaLength * 0.9f;
        }
        return scrollAxes == Axes.YAxis ? max.y - min.y : max.x - min.x;
    }
}
