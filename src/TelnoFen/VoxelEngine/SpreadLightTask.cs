/*
 * Spreads a chunk's light as the stage after light finding. CollectData waits until every existing
 * chunk in the column and around it has reached FindLightReady, then takes a LightWorker from the
 * pool, which ReleaseData returns. Perform runs SpreadLight with that worker and leaves the chunk
 * in the Light state.
 */
using TelnoFen.VoxelEngine.Lighting;
using TelnoFen.Infrastructure;

namespace TelnoFen.VoxelEngine {

    public class SpreadLightTask : LightTask {

        private bool hasPreloadedMesh_;
        private LightWorker worker_;

        public override int ReadyState { get { return (int)VoxelChunk.ChunkState.ReadyToBuildLight; } }

        public override bool CollectData() {
            if (!NeedToCalc) {
                return true;
            }

            if (CheckNeighbours((int)VoxelChunk.ChunkState.FindLightReady, true, true)) {
                worker_ = voxelManager_.LightCalculationPool.Get();
                return true;
            } else {
                return false;
            }
        }

        public override void ReleaseData() {
            // worker_ stays null when no calculation was needed, so there is nothing to return to
            // the pool.
            if (worker_ != null) {
                voxelManager_.LightCalculationPool.Release(worker_);
            }
            worker_ = null;
        }

        protected override void Perform() {
            Chunk.UpdateState(VoxelChunk.ChunkState.PerformingLight);
            if (NeedToCalc) {
                VoxelChunkLit chunk = (VoxelChunkLit)Chunk;
                chunk.SpreadLight(worker_);
            }
            Chunk.UpdateState(VoxelChunk.ChunkState.Light);
        }
    }

}
