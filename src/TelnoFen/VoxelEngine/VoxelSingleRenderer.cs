using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Shows one block on its own, e.g. the block held in hand.
    /// </summary>
    public static class VoxelSingleRenderer
    {
        /// <summary>
        /// A new object under parent whose mesh is the block of the artikul, built from (0,0,0) to
        /// (1,1,1); a plain cube when the block has no builder.
        /// </summary>
        public static GameObject RenderVoxel(int artikulId, Transform parent)
        {
            VoxelManager voxelManager = SingletonManager.Get<VoxelManager>();
            ArtikulsEntries artikul;
            ushort voxelId = ContentMap.Artikuls.TryGetValue(artikulId, out artikul) ? (ushort)artikul.voxel_id : (ushort)0;
            VoxelData data;
            MeshBuilder builder;
            voxelManager.Settings.GetMeshData(voxelId, out data, out builder);
            GameObject view;
            if (builder == null || data == null)
            {
                view = GameObject.CreatePrimitive(PrimitiveType.Cube);
                view.transform.SetParent(parent, false);
                return view;
            }
            view = new GameObject("voxel " + voxelId);
            var filter = view.AddComponent<MeshFilter>();
            var renderer = view.AddComponent<MeshRenderer>();
            filter.sharedMesh = new Mesh();
            builder.BuildSingleVoxel(data, filter.sharedMesh);
            renderer.sharedMaterial = voxelManager.Settings.VoxelMaterial;
            view.transform.SetParent(parent, false);
            return view;
        }
    }
}
