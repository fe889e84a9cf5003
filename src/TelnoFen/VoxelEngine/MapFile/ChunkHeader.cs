using System.IO;

namespace TelnoFen.VoxelEngine.MapFile
{
    /// <summary>
    /// Where a chunk's three run-length sections (value, rotation, colour) lie in the map file:
    /// absolute offsets and byte lengths; a length of 0 means all zeros.
    /// </summary>
    public class ChunkHeader
    {
        public const int Size = 7 * sizeof(int);

        public int index3D;
        public int valueStart, valueLength;
        public int rotationStart, rotationLength;
        public int colorStart, colorLength;

        public void Read(BinaryReader reader)
        {
            index3D = reader.ReadInt32();
            valueStart = reader.ReadInt32();
            valueLength = reader.ReadInt32();
            rotationStart = reader.ReadInt32();
            rotationLength = reader.ReadInt32();
            colorStart = reader.ReadInt32();
            colorLength = reader.ReadInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(index3D);
            writer.Write(valueStart);
            writer.Write(valueLength);
            writer.Write(rotationStart);
            writer.Write(rotationLength);
            writer.Write(colorStart);
            writer.Write(colorLength);
        }
    }
}
