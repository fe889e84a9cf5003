namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// The six side codes: 0 +x, 1 -x, 2 +y, 3 -y, 4 +z, 5 -z.
    /// </summary>
    public static class BoxSide
    {
        public static byte[] sides = { 0, 1, 2, 3, 4, 5 };
    }
}
