// Stand-in for Unity's Physics and RaycastHit (UnityEngine): there is no physics scene, so a ray hits nothing.
using System;

namespace UnityEngine
{
    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) => Array.Empty<RaycastHit>();
    }

    public struct RaycastHit
    {
        public Collider collider { get; }
        public float distance { get; }
    }
}
