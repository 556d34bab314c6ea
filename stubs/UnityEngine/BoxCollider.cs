// Stand-in for UnityEngine.BoxCollider (Unity engine): a box (center, size) in its transform's space, hit by rays.
using System;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The ray is taken into the box's local space (position, rotation and scale of the transform chain), then slab-tested.
        internal override float? Intersect(Ray ray)
        {
            Transform t = transform;
            Vector3 scale = Vector3.one;
            for (Transform p = t; p != null; p = p.parent) scale = Vector3.Scale(scale, p.localScale);
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = inv * (ray.origin - t.position), d = inv * ray.direction;
            float tMin = 0f, tMax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float s = i == 0 ? scale.x : i == 1 ? scale.y : scale.z;
                if (s == 0f) return null;
                float oi = (i == 0 ? o.x : i == 1 ? o.y : o.z) / s, di = (i == 0 ? d.x : i == 1 ? d.y : d.z) / s;
                float c = i == 0 ? center.x : i == 1 ? center.y : center.z, h = Math.Abs(i == 0 ? size.x : i == 1 ? size.y : size.z) * 0.5f;
                if (Math.Abs(di) < 1e-12f) { if (oi < c - h || oi > c + h) return null; continue; }
                float t1 = (c - h - oi) / di, t2 = (c + h - oi) / di;
                tMin = Math.Max(tMin, Math.Min(t1, t2)); tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return null;
            }
            return tMin;
        }
    }
}
