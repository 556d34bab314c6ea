// Stand-in for UnityEngine.Physics (Unity engine): ray casts against the colliders of active objects, nearest first.

namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (ray.direction == Vector3.zero) return false;
            float best = float.MaxValue;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? d = c.Intersect(ray);
                if (d == null || d > maxDistance || d >= best) continue;
                best = d.Value;
                // Only the collider is recorded, so the hit's point, normal and distance stay at
                // their defaults, unlike Unity, which fills them in.
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
