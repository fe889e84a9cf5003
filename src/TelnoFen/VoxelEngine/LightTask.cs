/*
 * Base for the light tasks, which gate a chunk on the progress of other chunks. CheckNeighbours
 * fails as soon as any existing chunk it inspects has a State numerically below the one asked for,
 * and passes when all of them are at or above it.
 */
using TelnoFen.VoxelEngine.Lighting;

namespace TelnoFen.VoxelEngine {
    public abstract class LightTask : VoxelChunkTask {

        /// <summary>
        /// When false, CheckNeighbours passes at once, so the task runs without waiting for any
        /// other chunk.
        /// </summary>
        public bool checkNeighbours;

        public LightTask() : base() {
            checkNeighbours = true;
        }

        /// <summary>
        /// Chunks the map returns as null are skipped rather than blocking. The vertical pass
        /// covers the whole column, including the chunk itself.
        /// </summary>
        protected bool CheckNeighbours(int neighbourState, bool checkAround, bool checkVertical) {
            if(!checkNeighbours) {
                return true;
            }

            // check all chanks vertically
            if (checkVertical) {
                for (int y = 0; y < voxelManager_.Settings.LevelSizeY; y++) {
                    VoxelKey key = new VoxelKey(Chunk.ChunkKey.x, y, Chunk.ChunkKey.z);

                    VoxelChunk nextChunk = voxelManager_.map.Get(key.x, key.y, key.z);
                    if (nextChunk == null)
                        continue;

                    if (nextChunk.State < neighbourState)
                        return false;
                }
            }

            // check all chanks around flat
            if (checkAround) {
                for(int neibIndex = 0; neibIndex < VoxelKey.Neighbours.Length; neibIndex++) {
                    VoxelKey key = Chunk.ChunkKey + VoxelKey.Neighbours[neibIndex];
                    VoxelChunk nextChunk = voxelManager_.map.Get(key.x, key.y, key.z);
                    if (nextChunk == null)
                        continue;

                    if (nextChunk.State < neighbourState)
                        return false;                
                }
            }

            return true;
        }

	}

}
