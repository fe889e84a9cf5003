/*
 * Carries one string, which ServerHighLevelNetworkConductor reads from TEST_MESSAGE and logs.
 * Serialize and Deserialize must keep the same field order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class TestMessage : MessageBase
    {
        public string message;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(message);
        }

        public override void Deserialize(NetworkReader reader)
        {
            message = reader.ReadString();
        }
    }
}
