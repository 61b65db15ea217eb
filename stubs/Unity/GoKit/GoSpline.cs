// Stand-in for GoKit's GoSpline and GoLookAtType (prime31 GoKit, global namespace): the path a
// PositionPathTweenProperty follows. As in GoKit, three nodes make a quadratic Bézier curve (start, control point,
// end) and two a straight line; longer node lists are followed here as straight segments.
using System;
using UnityEngine;

public enum GoLookAtType
{
    None,
    NextPathNode
}

public class GoSpline
{
    private readonly Vector3[] _nodes;

    public GoSpline(Vector3[] nodes)
    {
        _nodes = nodes;
    }

    /// <summary>The point at t (0 = first node, 1 = last node).</summary>
    internal Vector3 getPointOnPath(float t)
    {
        if (_nodes.Length == 1)
            return _nodes[0];
        if (_nodes.Length == 3)
        {
            float u = 1f - t;
            return mix(_nodes[0], u * u, _nodes[1], 2f * u * t, _nodes[2], t * t);
        }
        float position = Math.Clamp(t, 0f, 1f) * (_nodes.Length - 1);
        int segment = Math.Min((int)position, _nodes.Length - 2);
        float s = position - segment;
        return mix(_nodes[segment], 1f - s, _nodes[segment + 1], s, default, 0f);
    }

    private static Vector3 mix(Vector3 a, float wa, Vector3 b, float wb, Vector3 c, float wc)
    {
        return new Vector3(a.x * wa + b.x * wb + c.x * wc, a.y * wa + b.y * wb + c.y * wc, a.z * wa + b.z * wb + c.z * wc);
    }
}
