using TelnoFen.CloudEngine;
using TelnoFen.VoxelEngine.Lighting;
using TelnoFen.VoxelEngine.Logic;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Owns the voxel world: its settings, the 16 x 16 x 16 chunks (made in Init, once the manager
    /// is registered), the renderers, the light workers, block logic, clouds and lookups by key.
    /// </summary>
    public partial class VoxelManager : Singleton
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
    }
}
