using TelnoFen.VoxelEngine;

namespace TelnoFen.VoxelGenerator
{
    /// <summary>
    /// A box of voxel keys, min and max both inside: (0,0,0)..(2,1,3) holds 3x2x4 keys.
    /// </summary>
    public class Region
    {
        public VoxelKey min;
        public VoxelKey max;

        public Region(VoxelKey min, VoxelKey max)
        {
            this.min = min;
            this.max = max;
        }

        public bool Test(VoxelKey key)
        {
            return key.x >= min.x && key.x <= max.x
                && key.y >= min.y && key.y <= max.y
                && key.z >= min.z && key.z <= max.z;
        }
    }
}
