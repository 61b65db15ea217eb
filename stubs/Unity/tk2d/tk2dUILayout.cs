// Stand-in for 2D Toolkit's UI layouts (tk2dUILayout, tk2dUILayoutItem, tk2dUILayoutContainer,
// tk2dUILayoutContainerSizer; global namespace, the project's modified tk2d): a layout keeps its
// bounds (origin at its upper left) and items; a sizer stacks the active items' layouts one after
// another inside its margin and measures the size they take.
using System.Collections.Generic;
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
    public Vector3 bMin = new Vector3(0f, -1f, 0f);
    public Vector3 bMax = new Vector3(1f, 0f, 0f);
    public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();

    /// <summary>Moves the lower-left corner by dMin and the upper-right by dMax; the transform moves so
    /// the upper-left corner stays the origin.</summary>
    public void Reshape(Vector3 dMin, Vector3 dMax, bool updateChildLayouts)
    {
        bMin += dMin;
        bMax += dMax;
        Vector3 origin = new Vector3(bMin.x, bMax.y, 0f);
        transform.localPosition += origin;
        bMin -= origin;
        bMax -= origin;
    }
}

[System.Serializable]
public class tk2dUILayoutItem
{
    public GameObject gameObj;
    public tk2dUILayout layout;

    public static tk2dUILayoutItem FixedSizeLayoutItem()
    {
        return new tk2dUILayoutItem();
    }
}

public abstract class tk2dUILayoutContainer : tk2dUILayout
{
    protected Vector2 innerSize = new Vector2(0f, 0f);

    /// <summary>The size the items take, margins included.</summary>
    public Vector2 GetInnerSize()
    {
        DoChildLayout();
        return innerSize;
    }

    public int ItemCount => layoutItems.Count;

    /// <summary>Adds the layout as the last item and makes its object a child of the container.</summary>
    public void AddLayout(tk2dUILayout layout, tk2dUILayoutItem item)
    {
        AddLayoutAtIndex(layout, item, layoutItems.Count);
    }

    public void AddLayoutAtIndex(tk2dUILayout layout, tk2dUILayoutItem item, int index)
    {
        item.gameObj = layout.gameObject;
        item.layout = layout;
        layoutItems.Insert(index, item);
        layout.transform.parent = transform;
        DoChildLayout();
    }

    /// <summary>Takes the layout's item out; its object leaves the container.</summary>
    public void RemoveLayout(tk2dUILayout layout)
    {
        int index = layoutItems.FindIndex(item => item.layout == layout);
        if (index >= 0)
        {
            layoutItems.RemoveAt(index);
            layout.transform.parent = null;
        }
        DoChildLayout();
    }

    /// <summary>Destroys every item's object and empties the container.</summary>
    public void Clear()
    {
        foreach (tk2dUILayoutItem item in layoutItems)
        {
            if (item.gameObj != null)
            {
                Destroy(item.gameObj);
            }
        }
        layoutItems.Clear();
        DoChildLayout();
    }

    public void ForceRefresh()
    {
        DoChildLayout();
    }

    protected abstract void DoChildLayout();
}

public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
    public Vector2 margin = new Vector2(0f, 0f);

    [SerializeField] private bool horizontal;
    [SerializeField] private float spacing;

    protected override void DoChildLayout()
    {
        float along = horizontal ? margin.x : margin.y;
        float across = 0f;
        bool first = true;
        foreach (tk2dUILayoutItem item in layoutItems)
        {
            if (item.gameObj == null || !item.gameObj.activeSelf || item.layout == null)
            {
                continue;
            }
            if (!first)
            {
                along += spacing;
            }
            first = false;
            tk2dUILayout child = item.layout;
            float w = child.bMax.x - child.bMin.x;
            float h = child.bMax.y - child.bMin.y;
            float z = child.transform.localPosition.z;
            if (horizontal)
            {
                child.transform.localPosition = new Vector3(along - child.bMin.x, -margin.y - child.bMax.y, z);
                along += w;
                across = Mathf.Max(across, h);
            }
            else
            {
                child.transform.localPosition = new Vector3(margin.x - child.bMin.x, -along - child.bMax.y, z);
                along += h;
                across = Mathf.Max(across, w);
            }
        }
        innerSize = horizontal
            ? new Vector2(along + margin.x, across + 2f * margin.y)
            : new Vector2(across + 2f * margin.x, along + margin.y);
    }
}
