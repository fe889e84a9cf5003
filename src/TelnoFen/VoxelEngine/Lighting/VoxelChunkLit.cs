namespace TelnoFen.VoxelEngine.Lighting
{
    /// <summary>
    /// A chunk that keeps light in its voxels: the day-light flag (sky seen straight up) and the
    /// spread light levels r, g, b (light sources) and a (sky light reaching in from the side).
    /// </summary>
    public class VoxelChunkLit : VoxelChunk
    {
        public VoxelChunkLit(VoxelManagerSettings settings, int index3D) : base(settings, index3D)
        {
        }

        /// <summary>
        /// Day light of this chunk; needs the chunks above it in the column loaded.
        /// </summary>
        public void FindLight()
        {
            CalculateDayLight(true);
        }

        public void SpreadLight(LightWorker worker)
        {
            worker.Spread(this);
        }

        /// <summary>
        /// Sets the day-light flag of every voxel: on down to the first block that stops light. With
        /// fromColumn the blocks of the chunks above count too; without, open sky is assumed above.
        /// </summary>
        public void CalculateDayLight(bool fromColumn)
        {
            var wrap = VoxelWrap.Get();
            var above = VoxelWrap.Get();
            VoxelKey key = ChunkKey;
            for (int x = 0; x < chunkSize_; x++)
            {
                for (int z = 0; z < chunkSize_; z++)
                {
                    bool sky = true;
                    for (int cy = settings.LevelSizeY - 1; fromColumn && sky && cy > key.y; cy--)
                    {
                        VoxelChunk chunk = voxelManager_.GetChunk(key.x, cy, key.z);
                        for (int y = chunkSize_ - 1; chunk != null && sky && y >= 0; y--)
                        {
                            chunk.GetVoxelAt(above, x, y, z);
                            sky = settings.IsTransparent(above.Value);
                        }
                    }
                    for (int y = chunkSize_ - 1; y >= 0; y--)
                    {
                        GetVoxelAt(wrap, x, y, z);
                        sky = sky && settings.IsTransparent(wrap.Value);
                        wrap.LightDay = sky;
                    }
                }
            }
            VoxelWrap.Release(above);
            VoxelWrap.Release(wrap);
        }

        public void CalculateLightsSpread()
        {
            LightWorker worker = voxelManager_.LightCalculationPool.Get();
            SpreadLight(worker);
            voxelManager_.LightCalculationPool.Release(worker);
        }
    }
}
