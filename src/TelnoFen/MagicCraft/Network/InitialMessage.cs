/*
 * Bundles a player's spawn position and rotation, identity, looks, slots, loot and start time. To
 * request initial data the client sends one with only player and looks filled, then reads a full
 * one from the reply, and it also receives arrays of them in ActorsCountMessage. Serialize and
 * Deserialize must keep the same field order.
 */
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Models;
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class InitialMessage : MessageBase
    {
        public Vector3 spawnPosition;
        public Vector3 spawnRotation;

        public PlayerInfo player;
        public PlayerLooksMessage playerLooksMessage;
        public SlotModel[] slots;
        public PlayerLootItem[] loot;

        public int startTime;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(spawnPosition);
            writer.Write(spawnRotation);
            Unity.GeneratedNetworkCode._WritePlayerInfo_None(writer, player);
            Unity.GeneratedNetworkCode._WritePlayerLooksMessage_None(writer, playerLooksMessage);
            Unity.GeneratedNetworkCode._WriteArraySlotModel_None(writer, slots);
            Unity.GeneratedNetworkCode._WriteArrayPlayerLootItem_None(writer, loot);
            // A negative startTime such as -5 is written as 4294967291, and the int cast on read
            // restores -5.
            writer.WritePackedUInt32((uint)startTime);
        }

        public override void Deserialize(NetworkReader reader)
        {
            spawnPosition = reader.ReadVector3();
            spawnRotation = reader.ReadVector3();
            player = Unity.GeneratedNetworkCode._ReadPlayerInfo_None(reader);
            playerLooksMessage = Unity.GeneratedNetworkCode._ReadPlayerLooksMessage_None(reader);
            slots = Unity.GeneratedNetworkCode._ReadArraySlotModel_None(reader);
            loot = Unity.GeneratedNetworkCode._ReadArrayPlayerLootItem_None(reader);
            startTime = (int)reader.ReadPackedUInt32();
        }
    }
}
