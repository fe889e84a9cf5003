using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Builds the mesh of one chunk: Render (any thread) runs every block through its builder into
    /// pooled meshes, FlushChunkAndReleaseRenderer (main thread) puts them into the chunk's views.
    /// </summary>
    public class VoxelChunkRenderer
    {
        public VoxelChunk Chunk;

        private readonly MultiPoolMeshHolder meshHolder_ = new MultiPoolMeshHolder(false);
        private readonly VoxelWrap voxel_ = new VoxelWrap();
        private readonly VoxelWrap neighbour_ = new VoxelWrap();
        private VoxelManager voxelManager_;
        private bool rendered_;

        public bool HasMesh
        {
            get { return meshHolder_.meshes.Count > 0; }
        }

        public void Assign(VoxelChunk chunk)
        {
            if (voxelManager_ == null) SingletonManager.Get(out voxelManager_);
            Chunk = chunk;
            rendered_ = false;
        }

        /// <summary>
        /// A face is drawn unless the voxel across it is an opaque block; its colour is the light of
        /// that voxel. Colour 6 (whole-model tint) is the light of the block's own cell.
        /// </summary>
        public void Render()
        {
            VoxelManagerSettings settings = Chunk.settings;
            BoxData box = BoxDataPool.Get();
            for (int i = 0; i < 4096; i++)
            {
                Chunk.GetVoxel(i, voxel_);
                ushort value = voxel_.Value;
                if (value == 0) continue;
                VoxelData data;
                MeshBuilder builder;
                settings.GetMeshData(value, out data, out builder);
                data = data ?? settings.defaultVoxelData;
                builder = builder ?? settings.defaultMeshBuilders;
                if (data == null || builder == null) continue;

                VoxelKey key = VoxelMath.IndexToKeyHex(i);
                box.Clear();
                box.meshHolder = meshHolder_;
                box.voxelData = data;
                for (byte side = 0; side < 6; side++)
                {
                    Chunk.GetNeighbour(neighbour_, key.x, key.y, key.z, side);
                    box.sides[side] = neighbour_.isNull || settings.IsTransparent(neighbour_.Value);
                    box.colors[side] = LightColor(settings, neighbour_);
                }
                box.colors[6] = LightColor(settings, voxel_);
                box.rotation = voxel_.Rotation;
                if (box.rotation != 0) box.TryRotate();
                box.SetOffset(key);
                builder.BuildByData(box);
            }
            BoxDataPool.Release(box);
            meshHolder_.CloseBuffer();
            rendered_ = true;
        }

        /// <summary>
        /// White without light or map; else the brighter of sky light (full when the sky is seen
        /// straight up) and the light of sources, never below a dim ambient.
        /// </summary>
        private static Color LightColor(VoxelManagerSettings settings, VoxelWrap voxel)
        {
            if (!settings.useLight || voxel.isNull) return Color.white;
            float sky = voxel.LightDay ? 1f : voxel.a / 255f;
            return new Color(Level(sky, voxel.r), Level(sky, voxel.g), Level(sky, voxel.b), 1f);
        }

        private static float Level(float sky, byte channel)
        {
            return 0.15f + 0.85f * Mathf.Max(sky, channel / 255f);
        }

        /// <summary>
        /// Puts the new meshes into the chunk's views (reusing them, a prerendered one gets a mesh of
        /// its own), drops views a re-render no longer needs, marks the chunk Rendered and hands the
        /// renderer back. A chunk that was not rendered keeps its views.
        /// </summary>
        public void FlushChunkAndReleaseRenderer()
        {
            VoxelChunk chunk = Chunk;
            if (rendered_)
            {
                int count = meshHolder_.meshes.Count;
                if (count == 0)
                {
                    chunk.ClearView(true);
                }
                for (int i = 0; i < count; i++)
                {
                    VoxelChunkView view = chunk.views != null && i < chunk.views.Count ? chunk.views[i] : chunk.AddView();
                    if (view.Prerendered) view.CreateNewMesh();
                    meshHolder_.meshes[i].FlushToUnity(view.Mesh);
                }
                while (chunk.views != null && chunk.views.Count > count)
                {
                    chunk.views[count].Release();
                    chunk.views.RemoveAt(count);
                }
                chunk.hasPrerenderedMesh = false;
            }
            chunk.UpdateState(VoxelChunkState.Rendered);
            lock (voxelManager_.Renderer.renderers)
            {
                voxelManager_.Renderer.Release(this);
            }
        }

        public void Release()
        {
            meshHolder_.Release();
            Chunk = null;
            rendered_ = false;
        }
    }
}
