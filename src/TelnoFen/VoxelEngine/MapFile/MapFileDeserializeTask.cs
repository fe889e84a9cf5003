using System.IO;

namespace TelnoFen.VoxelEngine.MapFile
{
    /// <summary>
    /// Reads a map file: UInt64 MAGIC, UInt32 VERSION, Int32 chunk count, the chunk headers, then
    /// the sections they point at. With readAllChunks every chunk of the world is filled at once.
    /// </summary>
    public class MapFileDeserializeTask : MapFileTask
    {
        public bool readAllChunks;
        public Array3D<ChunkHeader> ChunksHeaders;

        public MapFileDeserializeTask(Stream stream, bool sync) : base(sync)
        {
            this.stream = stream;
        }

        protected override void Perform()
        {
            var reader = new BinaryReader(stream);
            stream.Seek(0, SeekOrigin.Begin);
            if (reader.ReadUInt64() != MAGIC) throw new InvalidDataException("Not a voxel map file");
            uint version = reader.ReadUInt32();
            if (version != VERSION) throw new InvalidDataException("Unsupported map file version " + version);

            int count = reader.ReadInt32();
            ChunksHeaders = new Array3D<ChunkHeader>();
            for (int i = 0; i < count; i++)
            {
                var header = new ChunkHeader();
                header.Read(reader);
                ChunksHeaders[header.index3D] = header;
            }
            if (readAllChunks)
            {
                for (int i = 0; i < voxelManager.map.Length; i++)
                {
                    VoxelChunk chunk = voxelManager.map[i];
                    chunk.Init(false);
                    if (ChunksHeaders[i] != null) ReadChunkData(chunk, reader, ChunksHeaders[i]);
                    Report((float)i / voxelManager.map.Length);
                }
            }
            Report(1);
            Complete();
        }

        /// <summary>
        /// Fills the chunk's map from its sections; a chunk with no values is marked Empty.
        /// </summary>
        public static void ReadChunkData(VoxelChunk chunk, BinaryReader reader, ChunkHeader header)
        {
            Deserialize(SetVoxelValue, sizeof(ushort), chunk, reader, header.valueStart, header.valueLength);
            Deserialize(SetVoxelRotation, sizeof(byte), chunk, reader, header.rotationStart, header.rotationLength);
            Deserialize(SetVoxelColor, sizeof(uint), chunk, reader, header.colorStart, header.colorLength);
            chunk.SetEmpty(header.valueLength == 0);
        }
    }
}
