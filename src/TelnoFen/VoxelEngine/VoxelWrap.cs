/*
 * Reads and writes the fields of one voxel's 8-byte record in a chunk's byte map, in place: every
 * property goes through Read or Write at byte Index3D * 8 plus its field offset. Instances come
 * from a shared pool through Get, are aimed at a record with set, and go back through Release. A
 * wrap gives correct values only while its map and index still describe the voxel meant.
 */
namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Points at one voxel record of a chunk map: 8 bytes, 0-1 value, 2 rotation, 3 flags (bit 0
    /// day light), 4-7 light r, g, b and a (sky). With no map every read is 0 and writes are dropped.
    /// </summary>
    public class VoxelWrap
    {
        private static readonly ThreadObjectPool<VoxelWrap> pool_ = new ThreadObjectPool<VoxelWrap>();

        public VoxelChunk parent;
        internal VoxelByteArray map;
        public int Index3D;

        public VoxelWrap()
        {
        }

        public VoxelWrap(VoxelChunk parent, VoxelByteArray map, int index3D)
        {
            set(parent, map, index3D);
        }

        public static VoxelWrap Get()
        {
            return pool_.Get();
        }

        public static void Release(VoxelWrap wrap)
        {
            // Clearing first drops the references to the chunk and its map, so a pooled wrap keeps
            // neither alive and writes nothing into it; a wrap taken from Get needs set before
            // use.
            wrap.set(null, null, 0);
            pool_.Release(wrap);
        }

        public void set(VoxelChunk parent, VoxelByteArray map, int index3D)
        {
            this.parent = parent;
            this.map = map;
            Index3D = index3D;
        }

        public bool isNull
        {
            get { return map == null; }
        }

        /// <summary>
        /// A block is there (not air).
        /// </summary>
        public bool Visible
        {
            get { return Value != 0; }
        }

        public ushort Value
        {
            // Low byte first. Bytes 0x34 then 0x12 give 0x1234 (4660). The shift binds tighter
            // than the or.
            get { return (ushort)(Read(0) | Read(1) << 8); }
            set
            {
                Write(0, (byte)value);
                Write(1, (byte)(value >> 8));
            }
        }

        public byte Rotation
        {
            get { return Read(2); }
            set { Write(2, value); }
        }

        public bool LightDay
        {
            get { return (Read(3) & 1) != 0; }
            // Only bit 0 changes, and the other flag bits are read back and kept. With flags
            // 0b0110, true writes 0b0111 and false writes 0b0110.
            set { Write(3, (byte)(value ? Read(3) | 1 : Read(3) & ~1)); }
        }

        public byte r
        {
            get { return Read(4); }
            set { Write(4, value); }
        }

        public byte g
        {
            get { return Read(5); }
            set { Write(5, value); }
        }

        public byte b
        {
            get { return Read(6); }
            set { Write(6, value); }
        }

        public byte a
        {
            get { return Read(7); }
            set { Write(7, value); }
        }

        private byte Read(int field)
        {
            // Record i starts at byte i * 8, so field 4 (r) of voxel 10 is byte 84.
            return map == null ? (byte)0 : map[Index3D * 8 + field];
        }

        private void Write(int field, byte value)
        {
            if (map != null) map[Index3D * 8 + field] = value;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool verbose)
        {
            if (isNull) return string.Format("Voxel {0} (no map) in {1}", Index3D, parent);
            string text = string.Format("Voxel {0} {1} value {2} rotation {3}", Index3D, VoxelMath.IndexToKeyHex(Index3D), Value, Rotation);
            if (verbose)
            {
                text += string.Format(" day {0} light ({1}, {2}, {3}, {4}) in {5}", LightDay, r, g, b, a, parent);
            }
            return text;
        }
    }
}
