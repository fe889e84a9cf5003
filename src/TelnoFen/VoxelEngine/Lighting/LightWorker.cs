using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.VoxelEngine.Lighting
{
    /// <summary>
    /// Working memory for spreading light, one per thread (VoxelManager.LightCalculationPool). Light
    /// levels run from 15 at a source (or under open sky) down by one a step through air and
    /// transparent blocks; a chunk is lit from everything within reach around it.
    /// </summary>
    public class LightWorker
    {
        public const int MaxLevel = 15;
        private const int Margin = MaxLevel - 1;
        private const int Size = 16 + 2 * Margin;

        private readonly bool[] opaque_ = new bool[Size * Size * Size];
        private readonly byte[][] levels_ = { new byte[Size * Size * Size], new byte[Size * Size * Size], new byte[Size * Size * Size], new byte[Size * Size * Size] };
        private readonly Queue<int> queue_ = new Queue<int>();
        private readonly VoxelWrap wrap_ = new VoxelWrap();
        private VoxelManager voxelManager_;

        /// <summary>
        /// Fills the light levels of chunk's voxels: channels 0-2 (r, g, b) from light sources, 3 (a)
        /// from voxels with day light, read from this chunk and the chunks around it.
        /// </summary>
        public void Spread(VoxelChunkLit chunk)
        {
            if (voxelManager_ == null) SingletonManager.Get(out voxelManager_);
            VoxelManagerSettings settings = chunk.settings;
            VoxelKey origin = chunk.ChunkKey * 16 - new VoxelKey(Margin, Margin, Margin);
            for (int c = 0; c < 4; c++) System.Array.Clear(levels_[c], 0, levels_[c].Length);
            for (int i = 0; i < opaque_.Length; i++)
            {
                voxelManager_.GetVoxel(wrap_, origin + new VoxelKey(i % Size, i / Size % Size, i / (Size * Size)));
                ushort value = wrap_.Value;
                opaque_[i] = wrap_.isNull || !settings.IsTransparent(value);
                Color32 light;
                if (value != 0 && settings.lightSources.TryGetValue(value, out light))
                {
                    levels_[0][i] = (byte)(light.r * MaxLevel / 255);
                    levels_[1][i] = (byte)(light.g * MaxLevel / 255);
                    levels_[2][i] = (byte)(light.b * MaxLevel / 255);
                }
                if (!opaque_[i] && wrap_.LightDay) levels_[3][i] = MaxLevel;
            }
            for (int c = 0; c < 4; c++) Flood(levels_[c]);

            for (int i = 0; i < 4096; i++)
            {
                VoxelKey key = VoxelMath.IndexToKeyHex(i);
                int cell = (key.x + Margin) + (key.y + Margin) * Size + (key.z + Margin) * Size * Size;
                chunk.GetVoxel(i, wrap_);
                wrap_.r = (byte)(levels_[0][cell] * 17);
                wrap_.g = (byte)(levels_[1][cell] * 17);
                wrap_.b = (byte)(levels_[2][cell] * 17);
                wrap_.a = (byte)(levels_[3][cell] * 17);
            }
            wrap_.set(null, null, 0);
        }

        private void Flood(byte[] level)
        {
            for (int i = 0; i < level.Length; i++)
            {
                if (level[i] > 1) queue_.Enqueue(i);
            }
            while (queue_.Count > 0)
            {
                int i = queue_.Dequeue();
                int x = i % Size, y = i / Size % Size, z = i / (Size * Size);
                byte next = (byte)(level[i] - 1);
                if (x > 0) Visit(level, i - 1, next);
                if (x < Size - 1) Visit(level, i + 1, next);
                if (y > 0) Visit(level, i - Size, next);
                if (y < Size - 1) Visit(level, i + Size, next);
                if (z > 0) Visit(level, i - Size * Size, next);
                if (z < Size - 1) Visit(level, i + Size * Size, next);
            }
        }

        private void Visit(byte[] level, int i, byte value)
        {
            if (!opaque_[i] && level[i] < value)
            {
                level[i] = value;
                if (value > 1) queue_.Enqueue(i);
            }
        }

        /// <summary>
        /// After an edit at globalKey: day light of its column again in every chunk below the top,
        /// light spread again in the edited chunk and in each chunk whose day light changed, which
        /// is also sent for a re-render when it is shown.
        /// </summary>
        public void RecomputeDay(VoxelKey globalKey, int voxelIndex)
        {
            if (voxelManager_ == null) SingletonManager.Get(out voxelManager_);
            VoxelKey chunkKey = new VoxelKey(globalKey.x >> 4, globalKey.y >> 4, globalKey.z >> 4);
            VoxelKey local = VoxelMath.IndexToKeyHex(voxelIndex);
            VoxelChunk edited = voxelManager_.GetChunk(chunkKey);
            bool sky = true;
            for (int cy = voxelManager_.Settings.LevelSizeY - 1; cy >= 0; cy--)
            {
                var chunk = voxelManager_.GetChunk(chunkKey.x, cy, chunkKey.z) as VoxelChunkLit;
                if (chunk == null || !chunk.HasMap) continue;
                bool changed = false;
                for (int y = 15; y >= 0; y--)
                {
                    chunk.GetVoxelAt(wrap_, local.x, y, local.z);
                    sky = sky && chunk.settings.IsTransparent(wrap_.Value);
                    changed |= wrap_.LightDay != sky;
                    wrap_.LightDay = sky;
                }
                if (chunk == edited || changed)
                {
                    Spread(chunk);
                }
                if (changed && chunk != edited && chunk.Is(VoxelChunkState.Rendered))
                {
                    chunk.UpdateState(VoxelChunkState.ReadyToUpdate);
                }
            }
            wrap_.set(null, null, 0);
        }
    }
}
