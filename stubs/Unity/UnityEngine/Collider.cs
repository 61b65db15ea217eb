// Stand-in for Unity's Collider and BoxCollider (UnityEngine): no physics; a box collider's bounds are its box
// (center, size) in world space, from its Transform, as Unity gives them.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The world-space box around the collider; empty when it is disabled or its object inactive.</summary>
        public Bounds bounds =>
            enabled && gameObject != null && gameObject.activeInHierarchy ? WorldBounds() : default;

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            // The box's eight corners in world space, and the axis-aligned box around them.
            Vector3 half = size * 0.5f;
            Vector3 lo = default, hi = default;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    center.x + ((i & 1) == 0 ? -half.x : half.x),
                    center.y + ((i & 2) == 0 ? -half.y : half.y),
                    center.z + ((i & 4) == 0 ? -half.z : half.z));
                Vector3 p = transform.TransformPoint(corner);
                if (i == 0)
                {
                    lo = p;
                    hi = p;
                    continue;
                }
                lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }
}
