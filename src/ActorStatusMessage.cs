/*
 * Holds one actor's id, position, rotation and digging flag, as sent in status batches and by the
 * client on each tick. Deserialize must read the fields in the order Serialize writes them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ActorStatusMessage : MessageBase
{
    public int userId;
    public Vector3 position;
    public Quaternion rotation;
    public bool isDigging;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)userId);
        writer.Write(position);
        writer.Write(rotation);
        writer.Write(isDigging);
    }

    public override void Deserialize(NetworkReader reader)
    {
        userId = (int)reader.ReadPackedUInt32();
        position = reader.ReadVector3();
        rotation = reader.ReadQuaternion();
        isDigging = reader.ReadBoolean();
    }
}
