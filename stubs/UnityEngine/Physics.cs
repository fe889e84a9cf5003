// Stand-in for UnityEngine.Physics and RaycastHit (headless): rays against the world boxes of active colliders.
using System;

namespace UnityEngine;

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
    public Transform transform => collider?.transform;
}

public class Physics
{
    // The nearest enabled, active collider whose world box the ray enters within maxDistance (a box that holds the ray's origin is not hit).
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        float best = float.MaxValue;
        Collider.all_.RemoveAll(c => c.destroyed_);
        foreach (var c in Collider.all_)
        {
            if (!c.enabled || c.go_.asset_ || !c.go_.activeInHierarchy) continue;
            Bounds b = c.bounds;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance || d >= best) continue;
            best = d;
            Vector3 p = ray.GetPoint(d), n = Vector3.zero, lo = p - b.min, hi = b.max - p;
            float m = float.MaxValue;
            void Face(float gap, Vector3 dir) { if (gap < m) { m = gap; n = dir; } }
            Face(lo.x, Vector3.left); Face(hi.x, Vector3.right); Face(lo.y, Vector3.down);
            Face(hi.y, Vector3.up); Face(lo.z, Vector3.back); Face(hi.z, Vector3.forward);
            hitInfo = new RaycastHit { point = p, normal = n, distance = d, collider = c };
        }
        return hitInfo.collider != null;
    }
}
