using System.Collections.Generic;
using System.Globalization;
using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine.MapFile;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Sizes of the voxel world and what the island's content tells about each block kind: data
    /// and mesh builder by voxel id, light sources, materials and the map file.
    /// </summary>
    public class VoxelManagerSettings
    {
        /// <summary>
        /// Voxels along a chunk edge; ChunkWidth is the last local coordinate.
        /// </summary>
        public int ChunkSize = 16;
        public int ChunkWidth = 15;
        /// <summary>
        /// A chunk's edge in world units (one voxel is one unit).
        /// </summary>
        public int VoxelsChunkSize = 16;
        public int VoxelsChunkHalfSize = 8;
        /// <summary>
        /// Chunk layers of the world, at most 16.
        /// </summary>
        public int LevelSizeY = 16;

        /// <summary>
        /// One atlas cell in UV units.
        /// </summary>
        public Vector2 uvSize = new Vector2(1f / 16f, 1f / 16f);
        public VoxelData[] dataMap = new VoxelData[0];
        public MeshBuilder[] meshBuilders = new MeshBuilder[0];
        public MeshBuilder defaultMeshBuilders;
        public VoxelData defaultVoxelData;
        /// <summary>
        /// Light colour by voxel id of the blocks that give light.
        /// </summary>
        public Dictionary<ushort, Color32> lightSources = new Dictionary<ushort, Color32>();

        public bool useLight;
        public bool creativeMode;
        /// <summary>
        /// Chunk views get a renderer only when set.
        /// </summary>
        public bool renderGraphics;
        public GameObject parent;
        public Material VoxelMaterial;
        public Material CloudMaterial;
        public Material CursorMaterial;
        public Material CursorDestroyMaterial;
        public Camera reaycastCamera;
        public VoxelMapFile mapFile;

        /// <summary>
        /// Data and builder of a voxel id; both null for an id nothing was assigned to.
        /// </summary>
        public void GetMeshData(ushort id, out VoxelData data, out MeshBuilder builder)
        {
            data = id < dataMap.Length ? dataMap[id] : null;
            builder = id < meshBuilders.Length ? meshBuilders[id] : null;
        }

        public bool GetVoxelData(ushort id, out VoxelData data)
        {
            data = id < dataMap.Length ? dataMap[id] : null;
            return data != null;
        }

        /// <summary>
        /// The data of id, made on first use with every side showing the default texture.
        /// </summary>
        public VoxelData GetVoxelData(ushort id, bool transparent)
        {
            VoxelData data = dataMap[id];
            if (data == null)
            {
                dataMap[id] = data = new VoxelData();
                if (defaultVoxelData != null)
                {
                    foreach (var side in defaultVoxelData.TexUVs) data.TexUVs[side.Key] = side.Value;
                }
            }
            data.transparent = transparent;
            return data;
        }

        public void AddBuilder(ushort id, MeshBuilder builder)
        {
            meshBuilders[id] = builder;
        }

        /// <summary>
        /// color is hex "RRGGBB" (or "#RRGGBB"); anything else gives white light.
        /// </summary>
        public void AddLightSource(ushort id, string color)
        {
            uint rgb;
            string hex = color.Trim().TrimStart('#');
            if (hex.Length != 6 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
            {
                rgb = 0xFFFFFF;
            }
            lightSources[id] = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
        }

        /// <summary>
        /// logic_flags bit 0: the block shows no cracks while dug; bit 1: its model leans like a
        /// torch toward the wall it was put on.
        /// </summary>
        public void SetFlags(ushort id, VoxelsEntries voxel)
        {
            VoxelData data;
            if (GetVoxelData(id, out data))
            {
                data.NoCracks = VoxelMath.GetBit((byte)voxel.logic_flags, 0);
                data.TorchRotation = VoxelMath.GetBit((byte)voxel.logic_flags, 1);
            }
        }

        /// <summary>
        /// Light passes through air, missing voxels and blocks whose data or builder is transparent.
        /// </summary>
        public bool IsTransparent(ushort id)
        {
            if (id == 0) return true;
            VoxelData data;
            MeshBuilder builder;
            GetMeshData(id, out data, out builder);
            return (data != null && data.transparent) || (builder ?? defaultMeshBuilders) is MeshBuilder b && b.transparent;
        }
    }
}
