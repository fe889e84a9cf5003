// Stand-in for UnityEngine.Ray: an origin and a normalized direction.
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 origin_, direction_;

        public Ray(Vector3 origin, Vector3 direction) { origin_ = origin; direction_ = direction.normalized; }

        public Vector3 origin { get => origin_; set => origin_ = value; }
        public Vector3 direction { get => direction_; set => direction_ = value.normalized; }

        public Vector3 GetPoint(float distance) => origin_ + direction_ * distance;

        public override string ToString() => $"Origin: {origin_}, Dir: {direction_}";
    }
}
