/*
 * Wraps an in-memory map file, parsing its chunk headers once at construction so chunks can be
 * loaded into voxel chunks on request. The static SaveCurrentMap writes the current world to a
 * timestamped path, first with the old-format serializer and then with the current one.
 */
using System;
using System.IO;
using UnityEngine;

namespace TelnoFen.VoxelEngine.MapFile
{
    public class VoxelMapFile
    {
        public byte[] Data
        {
            get;

            private set;
        }

        private Array3D<ChunkHeader> Headers;

        public VoxelMapFile(byte[] data, bool readAllChunks)
        {
            Data = data;

            MemoryStream stream = new MemoryStream(data);

            // The task is built with true and its headers are read right after Start returns, so
            // parsing has to be complete by then.
            var deserializeTask = new MapFileDeserializeTask(stream, true);

            deserializeTask.readAllChunks = readAllChunks;

            deserializeTask.Start();

            Headers = deserializeTask.ChunksHeaders;
        }

        /// <summary>
        /// Load a voxel chunk from the map file.
        /// </summary>
        /// <param name="reader">The binary reader to be used.</param>
        /// <param name="chunk">Chunk to load data into.</param>
        internal void LoadChunk(BinaryReader reader, VoxelChunk chunk)
        {
            // Headers are indexed by the chunk's Index3D, and a null header leaves the chunk
            // unchanged.
            ChunkHeader header = Headers[chunk.Index3D];

            if (header != null)
            {
                MapFileDeserializeTask.ReadChunkData(chunk, reader, header);
            }
        }

        public static void SaveCurrentMap()
        {
            // The trailing Assets folder is removed from the data path, and the result is joined
            // with SavedMaps.
            string destination = System.IO.Path.Combine(System.Text.RegularExpressions.Regex.Replace(Application.dataPath, "Assets$", String.Empty), "SavedMaps");
            DateTime now = DateTime.Now;
            // Produces names such as NewMap_ followed by eight date digits, an underscore and six
            // time digits, with no extension added here.
            string fileName = "NewMap_" + now.ToString("yyyyMMdd_HHmmss");
            string outputPath = System.IO.Path.Combine(destination, fileName);

            // The directory is created before either task writes to it.
            System.IO.Directory.CreateDirectory(destination);


            //Save the map file using the old data structure
            OldFormat.VoxelMapFileSerializeTask serializeTask = new OldFormat.VoxelMapFileSerializeTask(outputPath, true);

            serializeTask.Start();

            //Save the map file using the new data structure
            MapFileSerializeTask task = new MapFileSerializeTask(outputPath, true);

            task.Start();
        }
    }
}
