using System;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Integer coordinates of a voxel or a chunk. A value type: copies are independent.
    /// </summary>
    public struct VoxelKey : IEquatable<VoxelKey>
    {
        public int x, y, z;

        /// <summary>
        /// One step per side code: 0 +x, 1 -x, 2 +y, 3 -y, 4 +z, 5 -z.
        /// </summary>
        public static VoxelKey[] Directions =
        {
            new VoxelKey(1, 0, 0), new VoxelKey(-1, 0, 0),
            new VoxelKey(0, 1, 0), new VoxelKey(0, -1, 0),
            new VoxelKey(0, 0, 1), new VoxelKey(0, 0, -1)
        };

        /// <summary>
        /// The eight horizontal neighbours of a chunk column.
        /// </summary>
        public static VoxelKey[] Neighbours =
        {
            new VoxelKey(-1, 0, -1), new VoxelKey(-1, 0, 0), new VoxelKey(-1, 0, 1), new VoxelKey(0, 0, -1),
            new VoxelKey(0, 0, 1), new VoxelKey(1, 0, -1), new VoxelKey(1, 0, 0), new VoxelKey(1, 0, 1)
        };

        public VoxelKey(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public void Set(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Identifier of a block position, e.g. "12_40_7".
        /// </summary>
        public string ToPositionId()
        {
            return string.Format("{0}_{1}_{2}", x, y, z);
        }

        public static VoxelKey operator +(VoxelKey a, VoxelKey b)
        {
            return new VoxelKey(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static VoxelKey operator -(VoxelKey a, VoxelKey b)
        {
            return new VoxelKey(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static VoxelKey operator *(VoxelKey a, int b)
        {
            return new VoxelKey(a.x * b, a.y * b, a.z * b);
        }

        /// <summary>
        /// A world position (floored to whole voxels) moved by a key.
        /// </summary>
        public static VoxelKey operator +(Vector3 a, VoxelKey b)
        {
            return new VoxelKey(Mathf.FloorToInt(a.x) + b.x, Mathf.FloorToInt(a.y) + b.y, Mathf.FloorToInt(a.z) + b.z);
        }

        public bool Equals(VoxelKey other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj)
        {
            return obj is VoxelKey && Equals((VoxelKey)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        /// <summary>
        /// "XxYxZ", the form the chunk objects are named with.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}x{1}x{2}", x, y, z);
        }
    }
}
