using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Index packing and rotation helpers. A chunk holds 16 x 16 x 16 voxels and the world 16 x 16
    /// x 16 chunks; both use the same packing x | y &lt;&lt; 4 | z &lt;&lt; 8.
    /// </summary>
    public static class VoxelMath
    {
        private static readonly Vector3[] normals_ =
        {
            Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
        };

        private static readonly Quaternion[] rotations_ = MakeRotations();

        /// <summary>
        /// -1 when a coordinate is outside 0..15, so no key aliases a real index.
        /// </summary>
        public static int KeyToIndexHex(int x, int y, int z)
        {
            if ((x | y | z) < 0 || x > 15 || y > 15 || z > 15) return -1;
            return x | y << 4 | z << 8;
        }

        public static int KeyToIndexHex(VoxelKey key)
        {
            return KeyToIndexHex(key.x, key.y, key.z);
        }

        public static VoxelKey IndexToKeyHex(int index)
        {
            return new VoxelKey(index & 15, index >> 4 & 15, index >> 8 & 15);
        }

        public static VoxelKey Index3DToGlobalKey(int chunkIndex, int voxelIndex)
        {
            return IndexToKeyHex(chunkIndex) * 16 + IndexToKeyHex(voxelIndex);
        }

        public static void GlobalKeyToIndex3D(VoxelKey globalKey, out int chunkIndex, out int voxelIndex)
        {
            chunkIndex = KeyToIndexHex(globalKey.x >> 4, globalKey.y >> 4, globalKey.z >> 4);
            voxelIndex = KeyToIndexHex(globalKey.x & 15, globalKey.y & 15, globalKey.z & 15);
        }

        public static bool GetBit(byte value, int bit)
        {
            return (value >> bit & 1) != 0;
        }

        /// <summary>
        /// Rotations come in groups of four that share where the model's +Y points: 0 up, 1 -X,
        /// 2 +Z, 3 +X, 4 -Z, 5 down.
        /// </summary>
        public static byte DirectionFromRotation(byte rotation)
        {
            return (byte)(rotation < 24 ? rotation / 4 : 0);
        }

        /// <summary>
        /// The rotation that turns side i's normal into side indexes[rotation][i]'s normal, so the
        /// builders' faces land where ArrayRotator moved their visibility and colour.
        /// </summary>
        public static Quaternion GetRotation(byte rotation)
        {
            return rotation < 24 ? rotations_[rotation] : Quaternion.identity;
        }

        private static Quaternion[] MakeRotations()
        {
            var result = new Quaternion[24];
            for (int r = 0; r < 24; r++)
            {
                byte[] row = ArrayRotator<bool>.indexes[r];
                result[r] = r == 0 ? Quaternion.identity : Quaternion.LookRotation(normals_[row[4]], normals_[row[2]]);
            }
            return result;
        }

        /// <summary>
        /// The block rotation among the first count that is closest to the turn.
        /// </summary>
        public static byte NearestRotation(Quaternion turn, int count)
        {
            byte best = 0;
            float bestDot = -1;
            for (byte r = 0; r < count; r++)
            {
                float dot = Mathf.Abs(Quaternion.Dot(turn, GetRotation(r)));
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = r;
                }
            }
            return best;
        }
    }
}
