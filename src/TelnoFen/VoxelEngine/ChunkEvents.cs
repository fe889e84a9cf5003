namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Chunk states of the render step, as VoxelChunkState numbers.
    /// </summary>
    public enum ChunkEvents
    {
        BeginBuildRender = VoxelChunkState.ReadyToRender,
        RenderComplete = VoxelChunkState.Rendering,
        RenderCompleteOnMainThread = VoxelChunkState.ReadyToFlushMesh
    }
}
