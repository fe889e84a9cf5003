/*
 * Describes one voxel change by chunk and voxel indices, value, slot name and rotation. The client
 * reports every field except slotName for each entry of a scene status batch.
 */
using UnityEngine.Networking;

public class VoxelStateChangeMessage : MessageBase
{
    public int chunkIndex3D;
    public int voxelIndex3D;
    public ushort value;
    public string slotName;
    public byte rotation;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)chunkIndex3D);
        writer.WritePackedUInt32((uint)voxelIndex3D);
        writer.WritePackedUInt32((uint)value);
        writer.Write(slotName);
        writer.WritePackedUInt32((uint)rotation);
    }

    public override void Deserialize(NetworkReader reader)
    {
        chunkIndex3D = (int)reader.ReadPackedUInt32();
        voxelIndex3D = (int)reader.ReadPackedUInt32();
        value = (ushort)reader.ReadPackedUInt32();
        slotName = reader.ReadString();
        // rotation is widened for the packed write and narrowed again on read, so every byte value
        // from 0 to 255 round-trips.
        rotation = (byte)reader.ReadPackedUInt32();
    }
}
