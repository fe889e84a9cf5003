namespace TelnoFen.VoxelEngine.Logic
{
    /// <summary>
    /// Rules of how blocks depend on each other.
    /// </summary>
    public partial class BlockLogic
    {
        /// <summary>
        /// Told of every edit with update (VoxelChunk.SetVoxel): when a voxel becomes air, a plant
        /// or a carpet standing on it goes too.
        /// </summary>
        public void NotifyNeibours(VoxelChunk chunk, int voxelIndex3D)
        {
            var wrap = VoxelWrap.Get();
            chunk.GetVoxel(voxelIndex3D, wrap);
            VoxelChunk above = null;
            if (wrap.Value == 0)
            {
                chunk.GetNeighbour(wrap, VoxelMath.IndexToKeyHex(voxelIndex3D), 2);
                VoxelData data;
                MeshBuilder builder;
                chunk.settings.GetMeshData(wrap.Value, out data, out builder);
                if (wrap.Value != 0 && (builder is CrossBuilder || builder is CarpetBuilder)) above = wrap.parent;
            }
            int index = wrap.Index3D;
            VoxelWrap.Release(wrap);
            if (above != null)
            {
                above.SetVoxel(index, 0, true, true);
            }
        }
    }
}
