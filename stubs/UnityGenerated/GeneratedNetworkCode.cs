// Stand-in for the code Unity's networking weaver generates: readers and writers for the game's message arrays and nested types.
using System;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network;
using UnityEngine.Networking;

namespace Unity
{
    public class GeneratedNetworkCode
    {
        // An array is a ushort count, then the elements; null goes out as count 0 and comes back empty.
        private static void WriteArray<T>(NetworkWriter writer, T[] value, Action<NetworkWriter, T> write)
        {
            writer.Write((ushort)(value == null ? 0 : value.Length));
            if (value != null)
                foreach (T item in value)
                    write(writer, item);
        }

        private static T[] ReadArray<T>(NetworkReader reader, Func<NetworkReader, T> read)
        {
            T[] result = new T[reader.ReadUInt16()];
            for (int i = 0; i < result.Length; i++)
                result[i] = read(reader);
            return result;
        }

        public static void _WriteArrayInitialMessage_None(NetworkWriter writer, InitialMessage[] value) => WriteArray(writer, value, (w, m) => m.Serialize(w));
        public static InitialMessage[] _ReadArrayInitialMessage_None(NetworkReader reader) => ReadArray(reader, r => r.ReadMessage<InitialMessage>());

        public static void _WriteArrayActorStatusMessage_None(NetworkWriter writer, ActorStatusMessage[] value) => WriteArray(writer, value, (w, m) => m.Serialize(w));
        public static ActorStatusMessage[] _ReadArrayActorStatusMessage_None(NetworkReader reader) => ReadArray(reader, r => r.ReadMessage<ActorStatusMessage>());

        public static void _WriteArrayVoxelStateChangeMessage_None(NetworkWriter writer, VoxelStateChangeMessage[] value) => WriteArray(writer, value, (w, m) => m.Serialize(w));
        public static VoxelStateChangeMessage[] _ReadArrayVoxelStateChangeMessage_None(NetworkReader reader) => ReadArray(reader, r => r.ReadMessage<VoxelStateChangeMessage>());

        public static void _WritePlayerInfo_None(NetworkWriter writer, PlayerInfo value) => value.Serialize(writer);
        public static PlayerInfo _ReadPlayerInfo_None(NetworkReader reader) => reader.ReadMessage<PlayerInfo>();

        public static void _WritePlayerLooksMessage_None(NetworkWriter writer, PlayerLooksMessage value) => value.Serialize(writer);
        public static PlayerLooksMessage _ReadPlayerLooksMessage_None(NetworkReader reader) => reader.ReadMessage<PlayerLooksMessage>();

        public static void _WriteArraySlotModel_None(NetworkWriter writer, SlotModel[] value) => WriteArray(writer, value, (w, s) =>
        {
            w.Write(s.name);
            w.Write(s.index);
            w.Write(s.artikul);
            w.Write(s.count);
        });

        public static SlotModel[] _ReadArraySlotModel_None(NetworkReader reader) => ReadArray(reader, r => new SlotModel
        {
            name = r.ReadString(),
            index = r.ReadInt32(),
            artikul = r.ReadUInt16(),
            count = r.ReadInt32()
        });

        public static void _WriteArrayPlayerLootItem_None(NetworkWriter writer, PlayerLootItem[] value) => WriteArray(writer, value, (w, l) =>
        {
            w.Write(l.lootId);
            w.Write(l.artikulId);
            w.Write(l.count);
            w.Write(l.position);
        });

        public static PlayerLootItem[] _ReadArrayPlayerLootItem_None(NetworkReader reader) =>
            ReadArray(reader, r => new PlayerLootItem(r.ReadInt32(), r.ReadUInt16(), r.ReadInt32(), r.ReadVector3()));
    }
}
