/*
 * Holds voxel data in a 32768-byte buffer with bounds-tolerant reads, plus a small holder for an
 * optional value and rotation.
 */
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class VoxelByteArray
    {
        public byte[] data;

        public VoxelByteArray()
        {
            data = new byte[32768];
        }

        public byte this[int index]
        {
            get
            {
                // Reads outside the buffer return 0, but the setter does no bounds check, so an
                // out-of-range write throws.
                if (index < 0 || index >= data.Length) { return 0x0; }

                return data[index];
            }
            set
            {
                data[index] = value;
            }
        }

        public void Clear()
        {
            for (int i = 0; i < data.Length; ++i)
            {
                // Sets the byte at every index whose remainder mod 8 is 3 to 1, for example
                // indices 3, 11 and 19, and sets all other bytes to 0.
                data[i] = (byte)((i % 8) == 3 ? 1 : 0);
            }
        }
    }

    public class VoxelHolder
    {
        public ushort? value;
        public byte? rotation;
    }
}
