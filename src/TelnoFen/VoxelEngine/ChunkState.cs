namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Chunk states the interaction code tests and sets.
    /// </summary>
    public static class ChunkState
    {
        public const int Rendered = VoxelChunkState.Rendered;
        /// <summary>
        /// Re-rendered on the main thread by the runtime's quick update.
        /// </summary>
        public const int Remesh = VoxelChunkState.ReadyToUpdate;
    }
}
