/*
 * Holds a user id and a damage amount, written in this order and read back for the client's
 * ATTACK_SUCCEED report.
 */
using UnityEngine.Networking;

public class AttackSucceedMessage : MessageBase
{
    public int userId;
    public float damage;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)userId);
        writer.Write(damage);
    }

    public override void Deserialize(NetworkReader reader)
    {
        userId = (int)reader.ReadPackedUInt32();
        damage = reader.ReadSingle();
    }
}
