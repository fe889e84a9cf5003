/*
 * Gives the chunk pipeline a second set of state names, each an alias of a VoxelChunkState value,
 * and a typed UpdateState that casts the chosen name to its number and passes it to the integer
 * overload.
 */
namespace TelnoFen.VoxelEngine
{
    public partial class VoxelChunk
    {
        /// <summary>
        /// The pipeline states the chunk tasks move through. A task's ready state is twice the state
        /// it waits for (LoadInitialChunksTask).
        /// </summary>
        public enum ChunkState
        {
            Uninitialized = VoxelChunkState.Null,
            /// <summary>
            /// Same value as Uninitialized, so the two compare equal and cannot be told apart once
            /// stored.
            /// </summary>
            NoMap = VoxelChunkState.Null,
            CanLoad = VoxelChunkState.ReadyToLoad,
            Parsing = VoxelChunkState.Loading,
            Initialized = VoxelChunkState.Loaded,
            ReadyToFindLight = VoxelChunkState.ReadyToApplyLogic,
            PerformingFindLight = VoxelChunkState.FindingLight,
            FindLightReady = VoxelChunkState.LightFound,
            ReadyToBuildLight = VoxelChunkState.ReadyToSpreadLight,
            PerformingLight = VoxelChunkState.SpreadingLight,
            Light = VoxelChunkState.LightSpread,
            ReadyToBuildRender = VoxelChunkState.ReadyToRender,
            PerformingRender = VoxelChunkState.Rendering,
            /// <summary>
            /// Completed means the mesh still waits to be flushed; Rendered is a separate value.
            /// </summary>
            Completed = VoxelChunkState.ReadyToFlushMesh,
            Rendered = VoxelChunkState.Rendered
        }

        public void UpdateState(ChunkState newState)
        {
            UpdateState((int)newState);
        }
    }
}
