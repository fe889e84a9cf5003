using UnityEngine;

using System.IO;
using TelnoFen.VoxelEngine.MapFile;
using TelnoFen.Infrastructure;

namespace TelnoFen.VoxelEngine {

    public class LoadChunkTask : VoxelChunkTask {

        private class BinaryReaderHolder {
            public BinaryReader reader = null;
            public byte[] data = null;
        }

        private class BinaryReaderPool : ThreadObjectPool<BinaryReaderHolder> { }
        private static BinaryReaderPool pool = new BinaryReaderPool();

        private VoxelMapFile mapFile_;
        private BinaryReaderHolder holder_;

        public override int ReadyState { get { return (int)VoxelChunk.ChunkState.CanLoad; } }

        /// <summary>
        /// Returns false when the pool gives no holder, so the caller leaves the task in the queue
        /// and tries again later.
        /// </summary>
        public override bool CollectData() {
            mapFile_ = voxelManager_.Settings.mapFile;

            holder_ = pool.Get();
            if (holder_ == null) {
                return false;
            }

            // The reader is created once per pooled holder and map and kept for reuse, so every load
            // after the first reuses the same stream over the map data; another map gets a new one.
            if (holder_.reader == null || holder_.data != mapFile_.Data) {
                holder_.reader = new BinaryReader(new MemoryStream(mapFile_.Data));
                holder_.data = mapFile_.Data;
            }

            return true;
        }

        protected override void Perform() {
            Chunk.UpdateState(VoxelChunk.ChunkState.Parsing);
            Chunk.Init(false);
            mapFile_.LoadChunk(holder_.reader, Chunk);
            // Stored changes are applied over the map file's voxels, so they win over the loaded
            // contents.
            if (Chunk.dif != null) {
                for (int i = 0; i < Chunk.dif.Length; i++) {
                    VoxelHolder holder = Chunk.dif[i];
                    if (holder != null) {
                        Chunk.SetVoxel(i, holder.value, false, false, holder.rotation);
                    }
                   
                }
            }
            Chunk.UpdateState(VoxelChunk.ChunkState.Initialized);
        }

        public override void ReleaseData() {
            pool.Release(holder_);
        }

        /// <summary>
        /// Runs the whole life of the task on the calling thread, and the holder goes back to the
        /// pool. When CollectData gets no holder, nothing runs and the chunk is left as it is.
        /// </summary>
        internal void FullProcess(VoxelChunk chunk) {
            Assign(chunk);
            if (CollectData()) {
                Start();
                ReleaseData();
            }
        }
    }

}
