using System.Collections.Generic;
using TelnoFen.CloudEngine;
using TelnoFen.VoxelEngine.Lighting;
using TelnoFen.VoxelEngine.Logic;
using TelnoFen.VoxelGenerator;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Owns the voxel world: its settings, the 16 x 16 x 16 chunks (made in Init, once the manager
    /// is registered), the renderers, the light workers, block logic, clouds and lookups by key.
    /// </summary>
    public class VoxelManager : Singleton
    {
        public VoxelManagerSettings Settings = new VoxelManagerSettings();
        public Array3D<VoxelChunk> map = new Array3D<VoxelChunk>();
        public VoxelChunkRenderManager Renderer = new VoxelChunkRenderManager();
        public ThreadObjectPool<LightWorker> LightCalculationPool = new ThreadObjectPool<LightWorker>();
        public BlockLogic BlockLogic = new BlockLogic();
        public VoxelRaycaster worker = new VoxelRaycaster();
        public CloudManager Clouds;
        /// <summary>
        /// While set, the player may not change blocks.
        /// </summary>
        public bool lockChanges;

        public override void Init()
        {
            if (Settings.parent == null)
            {
                Settings.parent = new GameObject("VoxelWorld");
            }
            for (int i = 0; i < map.Length; i++)
            {
                map[i] = new VoxelChunkLit(Settings, i);
            }
            Clouds = new CloudManager(Settings);
        }

        public override void Dispose()
        {
            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] != null) map[i].Dispose();
            }
            Clouds?.Clear();
            Settings.mapFile = null;
        }

        public VoxelChunk GetChunk(int x, int y, int z)
        {
            return map.Get(x, y, z);
        }

        public VoxelChunk GetChunk(VoxelKey chunkKey)
        {
            return map.Get(chunkKey.x, chunkKey.y, chunkKey.z);
        }

        /// <summary>
        /// The chunk next to chunkKey on side (0 +x, 1 -x, 2 +y, 3 -y, 4 +z, 5 -z), or null at the
        /// world border.
        /// </summary>
        public VoxelChunk GetNeighbour(VoxelKey chunkKey, byte side)
        {
            return GetChunk(chunkKey + VoxelKey.Directions[side]);
        }

        /// <summary>
        /// Points wrap at the voxel with the world key; outside the world the wrap has no chunk and
        /// no map.
        /// </summary>
        public void GetVoxel(VoxelWrap wrap, VoxelKey globalKey)
        {
            VoxelChunk chunk = GetChunk(globalKey.x >> 4, globalKey.y >> 4, globalKey.z >> 4);
            if (chunk == null)
            {
                wrap.set(null, null, 0);
                return;
            }
            chunk.GetVoxelAt(wrap, globalKey.x & 15, globalKey.y & 15, globalKey.z & 15);
        }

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
