/*
 * Builds a chunk's render mesh as the final stage. CollectData succeeds only when the renderer
 * accepts the chunk, and Perform renders it when needed, then marks the chunk Completed either
 * way.
 */
using TelnoFen.Infrastructure;

namespace TelnoFen.VoxelEngine
{
    public class RenderChunkTask : VoxelChunkTask
    {
        private VoxelChunkRenderer renderer;

        public override int ReadyState { get { return (int)VoxelChunk.ChunkState.ReadyToBuildRender; } }

        protected override void Perform() {
            Chunk.UpdateState(VoxelChunk.ChunkState.PerformingRender);
            if (NeedToCalc) {
                voxelManager_.Renderer.Render(renderer);
            }
            Chunk.UpdateState(VoxelChunk.ChunkState.Completed);
        }

        public override bool CollectData() {
            if (NeedToCalc)
                base.CollectData();

            // The result of base.CollectData is not used; readiness rests only on TryAddRenderer.
            return voxelManager_.Renderer.TryAddRenderer(Chunk, out renderer, false);
        }

        public override void ReleaseData() {
            renderer = null;
        }
    }
}
