/*
 * Buffers each chunk's record in memory while counting them, then writes the header and the buffer
 * to the file together, since the count precedes the records.
 */
using System.Collections.Generic;
using System.IO;

namespace TelnoFen.VoxelEngine.MapFile.OldFormat
{
    /// <summary>
    /// Writes the world in the old layout to path + EXTENSION: UInt64 MAGIC, UInt32 1, Int32 chunk
    /// count, then per chunk with blocks its Int32 index, 4096 UInt16 values and 4096 rotations.
    /// </summary>
    public class VoxelMapFileSerializeTask : MapFileSerializeTask
    {
        /// <summary>
        /// Because these hide the base constants, Perform names the file ".vmf" and writes version
        /// 1.
        /// </summary>
        public new const string EXTENSION = ".vmf";
        public new const uint VERSION = 1;

        public VoxelMapFileSerializeTask(string path, bool sync) : base(path, sync)
        {
        }

        protected override void Perform()
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            var wrap = new VoxelWrap();
            int count = 0;
            for (int i = 0; i < voxelManager.map.Length; i++)
            {
                VoxelChunk chunk = LoadedChunk(i);
                if (chunk == null) continue;
                // Skips chunks marked Empty or whose value section would have zero length.
                if (!chunk.Empty && GetLength(GetVoxelValue, sizeof(ushort), chunk) > 0)
                {
                    writer.Write(i);
                    // Each record has a fixed size: 4 + 4096 × 2 + 4096 = 12292 bytes.
                    for (int v = 0; v < 4096; v++) writer.Write((ushort)GetVoxelValue(wrap, chunk, v));
                    for (int v = 0; v < 4096; v++) writer.Write((byte)GetVoxelRotation(wrap, chunk, v));
                    count++;
                }
                ReleaseLoaded(chunk);
                // The loop reports progress only up to 0.9.
                Report(0.9f * i / voxelManager.map.Length);
            }
            using (var file = new BinaryWriter(File.Create(path_ + EXTENSION)))
            {
                file.Write(MAGIC);
                file.Write(VERSION);
                file.Write(count);
                // Appends the buffered records after the count.
                data.WriteTo(file.BaseStream);
            }
            Report(1);
            Complete();
        }
    }
}
