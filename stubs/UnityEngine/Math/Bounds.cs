// Stand-in for UnityEngine.Bounds: an axis-aligned box kept as centre and extents.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 center_, extents_;

        public Bounds(Vector3 center, Vector3 size) { center_ = center; extents_ = size * 0.5f; }

        public Vector3 center { get => center_; set => center_ = value; }
        public Vector3 size { get => extents_ * 2f; set => extents_ = value * 0.5f; }
        public Vector3 extents { get => extents_; set => extents_ = value; }
        public Vector3 min { get => center_ - extents_; set => SetMinMax(value, max); }
        public Vector3 max { get => center_ + extents_; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents_ = (max - min) * 0.5f;
            center_ = min + extents_;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            SetMinMax(new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        // Slab test. distance is where the ray enters the box; negative when the origin is inside.
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(o, i), di = Axis(d, i), l = Axis(lo, i), h = Axis(hi, i);
                if (di == 0f)
                {
                    if (oi < l || oi > h) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (l - oi) / di, t2 = (h - oi) / di;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            bool hit = near <= far && far >= 0f;
            distance = hit ? near : 0f;
            return hit;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        public override string ToString() => $"Center: {center_}, Extents: {extents_}";
    }
}
