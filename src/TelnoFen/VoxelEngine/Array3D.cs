namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// 16 x 16 x 16 slots addressed by packed index (VoxelMath.KeyToIndexHex) or by coordinates.
    /// </summary>
    public class Array3D<T>
    {
        private readonly T[] items_ = new T[4096];

        public int Length
        {
            get { return items_.Length; }
        }

        public T this[int index]
        {
            get { return items_[index]; }
            set { items_[index] = value; }
        }

        /// <summary>
        /// The element at x, y, z, or default when a coordinate is outside 0..15.
        /// </summary>
        public T Get(int x, int y, int z)
        {
            int index = VoxelMath.KeyToIndexHex(x, y, z);
            return index < 0 ? default(T) : items_[index];
        }
    }
}
