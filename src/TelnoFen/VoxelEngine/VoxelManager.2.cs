using System.Collections.Generic;
using TelnoFen.VoxelGenerator;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Edits of many blocks at once (the voxel-box editor): each block is written without a
    /// redraw, and the chunks touched (and those beside a changed block) are remeshed once after.
    /// </summary>
    public partial class VoxelManager
    {
        /// <summary>
        /// Every block of the region (both corners inside) becomes value, unturned.
        /// </summary>
        public void FillRegion(Region region, ushort value)
        {
            EditRegion(region, null, value);
        }

        /// <summary>
        /// The blocks of the region that are from become to, keeping their rotation.
        /// </summary>
        public void ReplaceRegion(Region region, ushort from, ushort to)
        {
            EditRegion(region, from, to);
        }

        /// <summary>
        /// Writes value (and rotation, if given) at the world key, or nothing outside the world,
        /// and notes the chunks to remesh.
        /// </summary>
        internal void SetVoxelQuietly(VoxelKey key, ushort value, byte? rotation, HashSet<VoxelChunk> touched)
        {
            VoxelChunk chunk = GetChunk(key.x >> 4, key.y >> 4, key.z >> 4);
            if (chunk == null)
                return;
            chunk.SetVoxel(VoxelMath.KeyToIndexHex(key.x & 15, key.y & 15, key.z & 15), value, true, false, rotation);
            touched.Add(chunk);
            foreach (VoxelKey side in VoxelKey.Directions)
            {
                VoxelKey next = key + side;
                VoxelChunk neighbour = GetChunk(next.x >> 4, next.y >> 4, next.z >> 4);
                if (neighbour != null)
                    touched.Add(neighbour);
            }
        }

        /// <summary>
        /// Drawn chunks among touched are drawn again.
        /// </summary>
        internal void Remesh(HashSet<VoxelChunk> touched)
        {
            foreach (VoxelChunk chunk in touched)
                if (chunk.Is(ChunkState.Rendered))
                    chunk.UpdateState(ChunkState.Remesh);
        }

        private void EditRegion(Region region, ushort? from, ushort to)
        {
            var touched = new HashSet<VoxelChunk>();
            VoxelWrap wrap = VoxelWrap.Get();
            for (int y = region.min.y; y <= region.max.y; y++)
                for (int z = region.min.z; z <= region.max.z; z++)
                    for (int x = region.min.x; x <= region.max.x; x++)
                    {
                        var key = new VoxelKey(x, y, z);
                        GetVoxel(wrap, key);
                        if (wrap.parent == null)
                            continue;
                        bool known = !wrap.isNull;
                        if (from.HasValue ? known && wrap.Value == from.Value : !known || wrap.Value != to || wrap.Rotation != 0)
                            SetVoxelQuietly(key, to, from.HasValue ? (byte?)null : 0, touched);
                    }
            VoxelWrap.Release(wrap);
            Remesh(touched);
        }
    }
}
