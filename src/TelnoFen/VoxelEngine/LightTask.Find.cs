/*
 * Finds a chunk's light sources as one stage of the chunk pipeline. CollectData waits until every
 * loaded chunk in the same vertical column has reached Initialized, and Perform runs FindLight
 * between the PerformingFindLight and FindLightReady states.
 */
using UnityEngine;
using TelnoFen.VoxelEngine.Lighting;
using TelnoFen.Infrastructure;
using TelnoFen.VoxelEngine.MapFile;

using UnityEngine.Profiling;
using System.Diagnostics.CodeAnalysis;

namespace TelnoFen.VoxelEngine {
    public class FindLightTask : LightTask {

        public override int ReadyState { get { return (int)VoxelChunk.ChunkState.ReadyToFindLight; } }

        public override bool CollectData() {
            if (!NeedToCalc) {
                return true;
            }

            // Only the vertical column is checked here, not the flat neighbours.
            return CheckNeighbours((int)VoxelChunk.ChunkState.Initialized, false, true);
        }

        protected override void Perform() {
            Chunk.UpdateState(VoxelChunk.ChunkState.PerformingFindLight);
            if (NeedToCalc) {
                VoxelChunkLit chunk = (VoxelChunkLit)Chunk;
                chunk.FindLight();
            }
            Chunk.UpdateState(VoxelChunk.ChunkState.FindLightReady);
        }
    }

}
