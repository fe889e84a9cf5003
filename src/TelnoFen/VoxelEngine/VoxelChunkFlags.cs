/*
 * Names the states the streaming runtime checks, each a constant copied from VoxelChunkState, so
 * comparisons with chunk states need no cast.
 */
namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Chunk states the streaming runtime uses, as VoxelChunkState numbers.
    /// </summary>
    public static class VoxelChunkFlags
    {
        public const int Unloaded = VoxelChunkState.Null;
        public const int Loading = VoxelChunkState.Loading;
        /// <summary>
        /// Decoded equals Loading, so a check for either also matches the other.
        /// </summary>
        public const int Decoded = VoxelChunkState.Loading;
        public const int Loaded = VoxelChunkState.Loaded;
        public const int LightFinding = VoxelChunkState.FindingLight;
        public const int Full = VoxelChunkState.LightSpread;
        public const int PrepareToUnload = VoxelChunkState.Rendered;
        public const int Clearing = VoxelChunkState.ReadyToClear;
        public const int QuickUpdate = VoxelChunkState.ReadyToUpdate;
    }
}
