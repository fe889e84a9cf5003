/*
 * Pins the wire format of the game's UNet messages. Each message is serialized with a
 * NetworkWriter, compared as hex with an expected byte string, and read back through a
 * NetworkReader to check that its fields survive. The last test sends frames over loopback, first
 * from a raw TCP socket and then from a NetworkClient, and shows that handlers run only while
 * frames are pumped.
 */
using System;
using System.Net.Sockets;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static TestFrames;

public class NetworkMessageTests
{
    /// <summary>
    /// Expected hex fragments reused wherever a message holds Vector3(1,2,3) or zero components.
    /// </summary>
    private const string V123 = "0000803F0000004000004040";
    private const string V000 = "000000000000000000000000";

    /// <summary>
    /// Calls the message's own Serialize, so the bytes are the body only; the loopback test shows
    /// the transport adds a 4-byte header in front.
    /// </summary>
    private static byte[] Bytes(MessageBase message)
    {
        var writer = new NetworkWriter();
        message.Serialize(writer);
        return writer.ToArray();
    }

    private static string Hex(MessageBase message) => Convert.ToHexString(Bytes(message));

    /// <summary>
    /// Round trip: the serialized bytes are read back into a new T through ReadMessage.
    /// </summary>
    private static T Back<T>(MessageBase message) where T : MessageBase, new() => new NetworkReader(Bytes(message)).ReadMessage<T>();

    [Fact]
    public void StatusAndActorMessages_UnetLayout_RoundTrip()
    {
        var status = new ActorStatusMessage { userId = -1, position = new Vector3(1, 2, 3), rotation = new Quaternion(0, 0, 0, 1), isDigging = true };
        // The expected bytes pin the exact encoding of every field, so a change to a message's
        // Serialize fails here even when the round trip still passes.
        Assert.Equal("FBFFFFFFFF" + V123 + V000 + "0000803F" + "01", Hex(status));
        var statusBack = Back<ActorStatusMessage>(status);
        Assert.Equal(-1, statusBack.userId);
        Assert.Equal(new Vector3(1, 2, 3), statusBack.position);
        Assert.Equal(1f, statusBack.rotation.w);
        Assert.True(statusBack.isDigging);

        var action = new ActorActionMessage { direction = new Vector2(0.5f, -1), movement = new Vector3(1, 2, 3) };
        Assert.Equal("0000003F000080BF" + V123, Hex(action));
        Assert.Equal(new Vector2(0.5f, -1), Back<ActorActionMessage>(action).direction);

        var attack = new AttackSucceedMessage { userId = 7, damage = 12.5f };
        Assert.Equal("0700004841", Hex(attack));
        Assert.Equal(12.5f, Back<AttackSucceedMessage>(attack).damage);

        var looks = new PlayerLooksMessage { userId = 5, hand = 1000 };
        // The encodings vary in length with the value: two ints take 3 bytes here, and userId 300
        // alone takes 2 below.
        Assert.Equal("05F3F8", Hex(looks));
        Assert.Equal(1000, Back<PlayerLooksMessage>(looks).hand);

        Assert.Equal("F13C", Hex(new PlayerTargetMessage { userId = 300 }));
        Assert.Equal(300, Back<PlayerTargetMessage>(new PlayerTargetMessage { userId = 300 }).userId);
    }

    [Fact]
    public void SlotsLootVoxelAndTextMessages_UnetLayout_RoundTrip()
    {
        var slots = new SlotsMessage { slotA = "p0", slotB = "b3", count = 2 };
        Assert.Equal("02007030" + "02006233" + "02", Hex(slots));
        Assert.Equal("b3", Back<SlotsMessage>(slots).slotB);

        var loot = new LootMessage { artikul = 65535, position = new Vector3(1, 2, 3), lootId = 2288, count = 67824, slotName = null };
        // A null slotName is written like an empty string and reads back as "", never as null.
        Assert.Equal("F9F70F" + V123 + "F90000" + "FAF00801" + "0000", Hex(loot));
        var lootBack = Back<LootMessage>(loot);
        Assert.Equal(65535, lootBack.artikul);
        Assert.Equal(2288, lootBack.lootId);
        Assert.Equal(67824, lootBack.count);
        Assert.Equal("", lootBack.slotName);

        // A non-ASCII slot name and a large voxel index must both round-trip unchanged.
        var voxel = new VoxelStateChangeMessage { chunkIndex3D = 241, voxelIndex3D = 16777216, value = 2287, slotName = "é", rotation = 3 };
        Assert.Equal("F101" + "FB00000001" + "F8FF" + "0200C3A9" + "03", Hex(voxel));
        var voxelBack = Back<VoxelStateChangeMessage>(voxel);
        Assert.Equal(16777216, voxelBack.voxelIndex3D);
        Assert.Equal(2287, voxelBack.value);
        Assert.Equal("é", voxelBack.slotName);
        Assert.Equal(3, voxelBack.rotation);

        Assert.Equal("02006869", Hex(new ErrorMessage { errorText = "hi" }));
        // A default TestMessage likewise reads back with "" rather than null.
        Assert.Equal("", Back<TestMessage>(new TestMessage()).message);
    }

    [Fact]
    public void InitialAndLocationMessages_GeneratedArrays_NullArraysComeBackEmpty()
    {
        var initial = new InitialMessage
        {
            spawnPosition = new Vector3(1, 2, 3),
            player = new PlayerInfo { color = Color.red, userId = 7, persId = "p", sid = null, name = "n", skinId = 2 },
            playerLooksMessage = new PlayerLooksMessage { userId = 7, hand = 3 },
            slots = new[] { new SlotModel { name = "p0", index = 1, artikul = 5, count = 3 } },
            startTime = 100
        };
        // The nested PlayerInfo, looks message, slot array and empty loot array are all written
        // inline in one body, in that order.
        Assert.Equal(V123 + V000
            + "0000803F00000000000000000000803F" + "07" + "010070" + "0000" + "01006E" + "02"
            + "0703"
            + "0100" + "02007030" + "01000000" + "0500" + "03000000"
            + "0000"
            + "64", Hex(initial));
        var back = Back<InitialMessage>(initial);
        // The null sid comes back as "" and the unset loot array as an empty array.
        Assert.Equal("", back.player.sid);
        Assert.Equal(2, back.player.skinId);
        Assert.Equal(3, back.playerLooksMessage.hand);
        Assert.Equal(("p0", 1, (ushort)5, 3), (back.slots[0].name, back.slots[0].index, back.slots[0].artikul, back.slots[0].count));
        Assert.Empty(back.loot);
        Assert.Equal(100, back.startTime);

        var other = new InitialMessage { player = new PlayerInfo(), playerLooksMessage = new PlayerLooksMessage(), loot = new[] { new PlayerLootItem(9, 5, 2, new Vector3(1, 2, 3)) } };
        Assert.EndsWith("0000" + "0100" + "09000000" + "0500" + "02000000" + V123 + "00", Hex(other));
        // ActorsCountMessage nests whole InitialMessages in an array, and each comes back with its
        // own nested data.
        var count = Back<ActorsCountMessage>(new ActorsCountMessage { initial = new[] { initial, other } });
        Assert.Equal(2, count.initial.Length);
        Assert.Equal("n", count.initial[0].player.name);
        PlayerLootItem item = count.initial[1].loot[0];
        Assert.Equal((9, (ushort)5, 2, new Vector3(1, 2, 3)), (item.lootId, item.artikulId, item.count, item.position));
        Assert.Empty(count.initial[1].slots);

        var empty = new LocationStatusMessage { final = true };
        // Null arrays serialize as empty, read back as empty arrays, and final is kept.
        Assert.Equal("0000" + "0000" + "01", Hex(empty));
        var emptyBack = Back<LocationStatusMessage>(empty);
        Assert.Empty(emptyBack.actorsStatus);
        Assert.Empty(emptyBack.changedVoxels);
        Assert.True(emptyBack.final);

        var batch = Back<LocationStatusMessage>(new LocationStatusMessage
        {
            actorsStatus = new[] { new ActorStatusMessage { userId = 4, position = new Vector3(1, 2, 3) } },
            changedVoxels = new[] { new VoxelStateChangeMessage { voxelIndex3D = 5, slotName = "p1" }, new VoxelStateChangeMessage { rotation = 2 } }
        });
        Assert.Equal(new Vector3(1, 2, 3), batch.actorsStatus[0].position);
        Assert.Equal("p1", batch.changedVoxels[0].slotName);
        Assert.Equal(2, batch.changedVoxels[1].rotation);
        // Final was never set in this batch, so it reads back false.
        Assert.False(batch.final);
    }

    [Fact]
    public void Messages_GoOverLoopbackAsFrames_AndReachHandlersDuringFrames()
    {
        // The server's bound port is read back from listenPort for both connections.
        Assert.True(NetworkServer.Listen(0));
        try
        {
            PlayerAttackMessage received = null;
            NetworkServer.RegisterHandler(ClientToServerMessageId.PLAYER_ATTACK, netMsg =>
            {
                received = netMsg.ReadMessage<PlayerAttackMessage>();
                // The handler answers on the same connection with ATTACK_SUCCEED for the received
                // user id and damage 12.5.
                netMsg.conn.Send(ServerToClientMessageId.ATTACK_SUCCEED, new AttackSucceedMessage { userId = received.userId, damage = 12.5f });
            });

            using (var raw = new TcpClient("127.0.0.1", NetworkServer.listenPort))
            {
                // A 5000 ms timeout keeps the blocking read below from hanging the test if no
                // reply comes.
                raw.ReceiveTimeout = 5000;
                // A hand-built frame written straight to the socket, which the server must parse
                // as a PLAYER_ATTACK for user 300.
                raw.GetStream().Write(Convert.FromHexString("02001F27F13C"));
                Assert.True(Pump(() => received != null));
                Assert.Equal(300, received.userId);
                var reply = new byte[10];
                // Reads exactly 10 bytes: a 4-byte frame header followed by the same AttackSucceed
                // body pinned in the first test.
                raw.GetStream().ReadExactly(reply);
                Assert.Equal("0600" + "274E" + "F13C" + "00004841", Convert.ToHexString(reply));
            }

            var client = new NetworkClient();
            AttackSucceedMessage answer = null;
            client.RegisterHandler(ServerToClientMessageId.ATTACK_SUCCEED, netMsg => answer = netMsg.reader.ReadMessage<AttackSucceedMessage>());
            client.Connect("127.0.0.1", NetworkServer.listenPort);
            Assert.True(Pump(() => client.isConnected));
            Assert.True(client.Send(ClientToServerMessageId.PLAYER_ATTACK, new PlayerAttackMessage { userId = 5 }));
            // Send returns before the reply is handled, so the answer stays null until frames are
            // pumped.
            Assert.Null(answer);
            Assert.True(Pump(() => answer != null));
            Assert.Equal(5, answer.userId);
            Assert.Equal(12.5f, answer.damage);
            client.Disconnect();
        }
        finally
        {
            // In finally, so the listener never outlives a failed test.
            NetworkServer.Shutdown();
        }
    }
}
