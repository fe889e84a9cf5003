using TelnoFen.VoxelGenerator;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// The editor's selection: a box of blocks drawn around region (both corners inside).
    /// SetPosition sets the corners in turn: the first call selects one block, the next spans from
    /// it to the new key. Expand and Constrict move the face that was aimed at outwards or
    /// inwards; once a copy is held (RegionHolded), Pull and Push move the whole box one block out
    /// of or into that face.
    /// </summary>
    public class VoxelSelector
    {
        private static readonly Color normalColor_ = new Color(1f, 1f, 1f, 0.3f);
        private static readonly Color hilightColor_ = new Color(1f, 0.9f, 0.2f, 0.5f);

        public Region region = new Region(new VoxelKey(), new VoxelKey());
        public bool RegionHolded;

        private readonly GameObject box_;
        private readonly MeshRenderer renderer_;
        private readonly VoxelManagerSettings settings_;
        private VoxelKey firstCorner_;
        private bool secondCorner_;

        public VoxelSelector()
        {
            box_ = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box_.name = "VoxelSelector";
            Object.Destroy(box_.GetComponent<Collider>());
            box_.SetActive(false);
            settings_ = SingletonManager.Get<VoxelManager>().Settings;
            renderer_ = box_.GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Side code (0 +x, 1 -x, 2 +y, 3 -y, 4 +z, 5 -z) of the axis the normal points along most.
        /// </summary>
        public static int GetSideByNormal(Vector3 normal)
        {
            Vector3 a = new Vector3(Mathf.Abs(normal.x), Mathf.Abs(normal.y), Mathf.Abs(normal.z));
            if (a.x >= a.y && a.x >= a.z)
                return normal.x >= 0 ? 0 : 1;
            if (a.y >= a.z)
                return normal.y >= 0 ? 2 : 3;
            return normal.z >= 0 ? 4 : 5;
        }

        /// <summary>
        /// Where the ray enters the selection box (its outward face normal), or null when it
        /// misses, there is no selection yet, or the ray starts inside the box.
        /// </summary>
        public RaycastHit? Raycast(Vector3 origin, Vector3 direction)
        {
            if (!box_.activeSelf)
                return null;
            var bounds = new Bounds(box_.transform.position, box_.transform.localScale);
            var ray = new Ray(origin, direction);
            float distance;
            if (bounds.Contains(origin) || !bounds.IntersectRay(ray, out distance))
                return null;
            Vector3 point = ray.GetPoint(distance);
            Vector3 offset = point - bounds.center;
            Vector3 extents = bounds.extents;
            Vector3 normal = new Vector3(offset.x / extents.x, offset.y / extents.y, offset.z / extents.z);
            normal = Normal(GetSideByNormal(normal));
            return new RaycastHit { point = point, normal = normal, distance = distance };
        }

        public void HiLight(bool on)
        {
            if (renderer_.sharedMaterial == null && settings_.CursorMaterial != null)
                renderer_.sharedMaterial = new Material(settings_.CursorMaterial);
            if (renderer_.sharedMaterial != null)
                renderer_.sharedMaterial.color = on ? hilightColor_ : normalColor_;
        }

        public void SetPosition(VoxelKey key)
        {
            if (!secondCorner_)
            {
                firstCorner_ = key;
                region.min = key;
                region.max = key;
            }
            else
            {
                region.min = new VoxelKey(Mathf.Min(firstCorner_.x, key.x), Mathf.Min(firstCorner_.y, key.y), Mathf.Min(firstCorner_.z, key.z));
                region.max = new VoxelKey(Mathf.Max(firstCorner_.x, key.x), Mathf.Max(firstCorner_.y, key.y), Mathf.Max(firstCorner_.z, key.z));
            }
            secondCorner_ = !secondCorner_;
            UpdateBox();
        }

        /// <summary>
        /// The box keeps its min corner and spans size more blocks on each axis.
        /// </summary>
        public void SetScale(VoxelKey size)
        {
            region.max = region.min + size;
            UpdateBox();
        }

        public void Expand(RaycastHit hit)
        {
            MoveFace(GetSideByNormal(hit.normal), 1);
        }

        public void Constrict(RaycastHit hit)
        {
            MoveFace(GetSideByNormal(hit.normal), -1);
        }

        public void Pull(RaycastHit hit)
        {
            Move(Step(GetSideByNormal(hit.normal)));
        }

        public void Push(RaycastHit hit)
        {
            Move(Step(GetSideByNormal(hit.normal)) * -1);
        }

        private static VoxelKey Step(int side)
        {
            return VoxelKey.Directions[side];
        }

        private static Vector3 Normal(int side)
        {
            return VoxelKey.Directions[side].ToVector3();
        }

        private void Move(VoxelKey step)
        {
            region.min = region.min + step;
            region.max = region.max + step;
            UpdateBox();
        }

        /// <summary>
        /// Moves the face on that side by amount blocks outwards (negative: inwards); the box
        /// keeps at least one block.
        /// </summary>
        private void MoveFace(int side, int amount)
        {
            VoxelKey step = Step(side) * amount;
            bool positive = side % 2 == 0;
            VoxelKey min = positive ? region.min : region.min + step;
            VoxelKey max = positive ? region.max + step : region.max;
            if (max.x >= min.x && max.y >= min.y && max.z >= min.z)
            {
                region.min = min;
                region.max = max;
            }
            UpdateBox();
        }

        private void UpdateBox()
        {
            Vector3 size = (region.max - region.min).ToVector3() + Vector3.one;
            box_.transform.localScale = size + Vector3.one * 0.01f;
            box_.transform.position = region.min.ToVector3() + size * 0.5f;
            box_.SetActive(true);
        }
    }
}
