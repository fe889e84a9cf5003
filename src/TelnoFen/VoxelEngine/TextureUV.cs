using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// An atlas cell (its lower left corner in UV units) and the variations a face may get: flags
    /// bit 0 flip X, bit 1 flip Y, bit 2 rotate.
    /// </summary>
    public struct TextureUV
    {
        public Vector2 uv;
        public bool FlipX;
        public bool FlipY;
        public bool Rotate;

        public TextureUV(Vector2 uv, int flags)
        {
            this.uv = uv;
            FlipX = VoxelMath.GetBit((byte)flags, 0);
            FlipY = VoxelMath.GetBit((byte)flags, 1);
            Rotate = VoxelMath.GetBit((byte)flags, 2);
        }
    }
}
