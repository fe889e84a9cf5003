// Stand-in for the game's UNet game server of the common (PvP) islands, on the UNet stand-in's NetworkServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network;
using TelnoFen.ShapeEngine;
using TelnoFen.VoxelEngine;
using UnityEngine;
using UnityEngine.Networking;
using GameIsland = TelnoFen.MagicCraft.Content.Island;

namespace BackendStandIn
{
    /// <summary>A character on a common island: its connection and what the others see of it.</summary>
    public class UnetPlayer
    {
        public NetworkConnection Connection;
        public Character Character;
        public PlayerInventory Inventory;
        public UnetRoom Room;
        public ushort Hand;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public bool Digging;
        public int Target = -1;

        public int UserId => Character.userId;
    }

    /// <summary>One running PvP copy: its players and the blocks changed on its island.</summary>
    public class UnetRoom
    {
        public PVPInstanceModel Fork;
        public GameIsland Rules;
        public readonly List<UnetPlayer> Players = new List<UnetPlayer>();
        public readonly IslandVoxels Voxels = new IslandVoxels();
    }

    /// <summary>The game server's part of the state: the UNet port, the rooms by fork, the attacks made.</summary>
    public partial class ServerState
    {
        public int UnetPort;
        public readonly Dictionary<string, UnetRoom> UnetRooms = new Dictionary<string, UnetRoom>();
        public readonly Dictionary<int, UnetPlayer> UnetPlayers = new Dictionary<int, UnetPlayer>();
        /// <summary>"attacker>target damage" of every attack that hit.</summary>
        public readonly List<string> Attacks = new List<string>();
    }

    /// <summary>
    /// The UNet game server of the PvP copies. A client's REQUEST_INITIAL_DATA names its user and
    /// sid; the session's character enters the copy it joined (pvp_enter) and gets
    /// SEND_INITIAL_DATA (its spawn point, the character's slots and loot, the round's start),
    /// the players' list (ACTORS_COUNT_CHANGED, also to the others) and the copy's changed blocks
    /// with every player's status in SCENE_STATUS_CHANGED batches of 100, the last final. Then a
    /// player's status, its blocks (VOXEL_CREATE takes the item from the slot) and its look go to
    /// the others of the copy; slots and loot change the character's inventory (as the realm's
    /// commands do); a dropped item appears to the others (SPAWN_LOOT); an attack on the player
    /// targeted within melee distance hits with the hand's instrument damage (ATTACK_SUCCEED to
    /// all). A request that is not allowed is answered with ERROR; a round that is over ends with
    /// DISCONNECTED. Listens on the game's UNet port when run as its own program (and pumps the
    /// engine's frames), else on a free port (State.UnetPort), served by the frames of the process.
    /// </summary>
    public static class GameServer
    {
        public const int BatchSize = 100;

        static Backend backend_;

        [Startup]
        static void Start(Backend backend)
        {
            bool own = Assembly.GetEntryAssembly()?.GetName().Name == "Server";
            if (!NetworkServer.Listen(own ? DataStorage.unetPort : 0))
            {
                Console.Error.WriteLine("UNet game server: port {0} taken", DataStorage.unetPort);
                return;
            }
            backend_ = backend;
            backend.State.UnetPort = NetworkServer.listenPort;
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => Locked(m, Leave));
            NetworkServer.RegisterHandler(ClientToServerMessageId.PLAYER_QUIT, m => Locked(m, Leave));
            NetworkServer.RegisterHandler(ClientToServerMessageId.REQUEST_INITIAL_DATA, m => Locked(m, Enter));
            Handle<ActorStatusMessage>(ClientToServerMessageId.PLAYER_ACTION_UPDATE, Status);
            Handle<VoxelStateChangeMessage>(ClientToServerMessageId.VOXEL_CREATE, Voxel);
            Handle<VoxelStateChangeMessage>(ClientToServerMessageId.VOXEL_DESTROY, Voxel);
            Handle<PlayerLooksMessage>(ClientToServerMessageId.PLAYER_LOOK_UPDATE, Look);
            Handle<SlotsMessage>(ClientToServerMessageId.SWAP_SLOTS, (p, m) => Check(p, p.Inventory.Slots.TrySwapSlots(m.slotA, m.slotB), "Cannot swap"));
            Handle<SlotsMessage>(ClientToServerMessageId.MOVE_SLOT, (p, m) => Check(p, p.Inventory.Slots.TryMoveSlots(m.slotA, m.slotB, m.count), "Cannot move"));
            Handle<LootMessage>(ClientToServerMessageId.CREATE_LOOT, (p, m) => p.Inventory.Loot.AddLoot(m.lootId, m.artikul, m.count, m.position));
            Handle<LootMessage>(ClientToServerMessageId.MOVE_LOOT, (p, m) => p.Inventory.Loot.MoveLoot(m.lootId, m.artikul, m.position));
            Handle<LootMessage>(ClientToServerMessageId.DROP_LOOT, DropLoot);
            Handle<LootMessage>(ClientToServerMessageId.TAKE_LOOT, (p, m) => Check(p, p.Inventory.Loot.RemoveLoot(m.lootId, m.artikul, m.count)
                && p.Inventory.Slots.TryAddToSlot(m.slotName, m.artikul, m.count), "Cannot take loot " + m.lootId));
            Handle<PlayerTargetMessage>(ClientToServerMessageId.UPDATE_PLAYER_TARGET, (p, m) => p.Target = m.userId);
            Handle<PlayerAttackMessage>(ClientToServerMessageId.PLAYER_ATTACK, Attack);
            var stop = new ManualResetEventSlim();
            backend.Stopping += () =>
            {
                stop.Set();
                lock (backend.State)
                    NetworkServer.Shutdown();
            };
            if (own)
                new Thread(() => { while (!stop.Wait(16)) lock (backend.State) Host.Frame(); }) { IsBackground = true }.Start();
        }

        /// <summary>Ends the round of the copy: its players get DISCONNECTED and leave.</summary>
        public static void EndRound(ServerState state, string forkId)
        {
            lock (state)
            {
                if (!state.UnetRooms.TryGetValue(forkId, out UnetRoom room))
                    return;
                foreach (UnetPlayer player in room.Players.ToArray())
                {
                    player.Connection.Send(ServerToClientMessageId.DISCONNECTED, new NullMessage());
                    Leave(state, player.Connection);
                }
            }
        }

        static void Locked(NetworkMessage m, Action<ServerState, NetworkConnection, NetworkMessage> handler)
        {
            lock (backend_.State)
                handler(backend_.State, m.conn, m);
        }

        static void Locked(NetworkMessage m, Action<ServerState, NetworkConnection> handler) => Locked(m, (s, c, _) => handler(s, c));

        static void Handle<T>(short id, Action<UnetPlayer, T> handler) where T : MessageBase, new()
        {
            NetworkServer.RegisterHandler(id, m => Locked(m, (state, conn, msg) =>
            {
                if (!state.UnetPlayers.TryGetValue(conn.connectionId, out UnetPlayer player))
                    return;
                if (ServerState.Ended(player.Room.Fork))
                {
                    EndRound(state, player.Room.Fork.forkId);
                    return;
                }
                handler(player, msg.ReadMessage<T>());
            }));
        }

        static void Check(UnetPlayer player, bool allowed, string what)
        {
            if (!allowed)
                player.Connection.Send(ServerToClientMessageId.ERROR, new ErrorMessage { errorText = what });
        }

        static void Enter(ServerState state, NetworkConnection conn, NetworkMessage m)
        {
            InitialMessage request = m.ReadMessage<InitialMessage>();
            state.Note("UNET " + request.player.userId + " enter");
            state.Sessions.TryGetValue(request.player.sid ?? string.Empty, out Session session);
            Character character = session?.user.userId == request.player.userId ? session.character : null;
            PlayerInventory inventory = character != null ? state.InventoryOf(character) : null;
            PVPInstanceModel fork = character != null ? state.RunningForkOf(character) : null;
            if (fork == null)
            {
                conn.Send(ServerToClientMessageId.ERROR, new ErrorMessage { errorText = character == null ? "Session expired" : "No PvP island joined" });
                conn.Send(ServerToClientMessageId.DISCONNECTED, new NullMessage());
                conn.Disconnect();
                return;
            }
            CommonIslandsEntries island = ContentMap.CommonIslands[fork.islandId];
            if (!state.UnetRooms.TryGetValue(fork.forkId, out UnetRoom room))
                state.UnetRooms[fork.forkId] = room = new UnetRoom { Fork = fork, Rules = new GameIsland(island) };
            var spawn = ContentMap.CommonIslandSpawnPoints.Values.FirstOrDefault(s => s.island_id == fork.islandId);
            Vector3 rotation = ShapeManager.ParseVector(spawn?.rotation);
            var player = new UnetPlayer { Connection = conn, Character = character, Inventory = inventory, Room = room, Hand = request.playerLooksMessage.hand,
                Position = ShapeManager.ParseVector(spawn?.pos), Rotation = Quaternion.Euler(rotation) };
            state.UnetPlayers[conn.connectionId] = player;
            room.Players.Add(player);

            InitialMessage start = Initial(player);
            start.spawnRotation = rotation;
            start.slots = inventory.Slots.slots.Where(g => g.Key != SlotLogic.Storage).SelectMany(g => g.Value).ToArray();
            start.loot = inventory.Loot.lootItems.Values.ToArray();
            start.startTime = fork.endTime != 0 ? fork.endTime - island.ttl : ServerState.Now;
            conn.Send(ServerToClientMessageId.SEND_INITIAL_DATA, start);
            SendActors(room);

            var changes = room.Voxels.Changes.SelectMany(c => c.Value.Select(v => new VoxelStateChangeMessage { chunkIndex3D = c.Key, voxelIndex3D = v.Key, value = v.Value.value, rotation = v.Value.rotation })).ToList();
            int batch = 0;
            do
            {
                conn.Send(ServerToClientMessageId.SCENE_STATUS_CHANGED, new LocationStatusMessage
                {
                    actorsStatus = batch == 0 ? room.Players.Select(Status).ToArray() : null,
                    changedVoxels = changes.Skip(batch).Take(BatchSize).ToArray(),
                    final = batch + BatchSize >= changes.Count
                });
                batch += BatchSize;
            }
            while (batch < changes.Count);
        }

        static void Leave(ServerState state, NetworkConnection conn)
        {
            if (!state.UnetPlayers.Remove(conn.connectionId, out UnetPlayer player))
                return;
            state.Note("UNET " + player.UserId + " leave");
            player.Room.Players.Remove(player);
            conn.Disconnect();
            SendActors(player.Room);
        }

        /// <summary>The copy's players' list (ACTORS_COUNT_CHANGED) to each of them.</summary>
        static void SendActors(UnetRoom room)
        {
            var actors = new ActorsCountMessage { initial = room.Players.Select(Initial).ToArray() };
            foreach (UnetPlayer other in room.Players)
                other.Connection.Send(ServerToClientMessageId.ACTORS_COUNT_CHANGED, actors);
        }

        static void Status(UnetPlayer player, ActorStatusMessage m)
        {
            player.Position = m.position;
            player.Rotation = m.rotation;
            player.Digging = m.isDigging;
            ToOthers(player, ServerToClientMessageId.SCENE_STATUS_CHANGED, new LocationStatusMessage { actorsStatus = new[] { Status(player) }, final = true });
        }

        /// <summary>A block built (value: the artikul, taken from the slot) or dug (value 0).</summary>
        static void Voxel(UnetPlayer player, VoxelStateChangeMessage m)
        {
            VoxelKey key = VoxelMath.Index3DToGlobalKey(m.chunkIndex3D, m.voxelIndex3D);
            ushort value = 0;
            if (m.value != 0)
            {
                bool block = ContentMap.Artikuls.TryGetValue(m.value, out ArtikulsEntries artikul) && artikul.voxel_id != 0;
                value = block ? (ushort)artikul.voxel_id : (ushort)0;
                if (!block || !player.Room.Rules.CanBuild || !player.Room.Rules.IsAllowChange(key) || !player.Inventory.Slots.TryRemoveFromSlot(m.slotName, m.value, 1))
                {
                    Check(player, false, string.Format("Cannot build at voxel {0} {1} {2}", key.x, key.y, key.z));
                    return;
                }
            }
            else if (!player.Room.Rules.CanDig || !player.Room.Rules.IsAllowChange(key))
            {
                Check(player, false, string.Format("Cannot dig at voxel {0} {1} {2}", key.x, key.y, key.z));
                return;
            }
            player.Room.Voxels.Set(key, value, m.rotation);
            var change = new VoxelStateChangeMessage { chunkIndex3D = m.chunkIndex3D, voxelIndex3D = m.voxelIndex3D, value = value, rotation = m.rotation };
            ToOthers(player, ServerToClientMessageId.SCENE_STATUS_CHANGED, new LocationStatusMessage { changedVoxels = new[] { change }, final = true });
        }

        static void Look(UnetPlayer player, PlayerLooksMessage m)
        {
            player.Hand = m.hand;
            ToOthers(player, ServerToClientMessageId.ACTOR_LOOK_CHANGED, new PlayerLooksMessage { userId = player.UserId, hand = m.hand });
        }

        static void DropLoot(UnetPlayer player, LootMessage m)
        {
            if (!player.Inventory.Slots.TryRemoveFromSlot(m.slotName, m.artikul, m.count))
            {
                Check(player, false, "Cannot drop from " + m.slotName);
                return;
            }
            player.Inventory.Loot.AddLoot(m.lootId, m.artikul, m.count, m.position);
            ToOthers(player, ServerToClientMessageId.SPAWN_LOOT, new LootMessage { artikul = m.artikul, position = m.position, count = m.count });
        }

        static void Attack(UnetPlayer player, PlayerAttackMessage m)
        {
            UnetPlayer target = player.Room.Players.FirstOrDefault(p => p.UserId == m.userId);
            float reach = ContentMap.ClientSettings.interactionMeleeCombatDistance;
            if (target == null || target == player || player.Target != m.userId || (target.Position - player.Position).sqrMagnitude > reach * reach)
                return;
            float damage = ContentMap.VoxelSettings.defaultDamage;
            if (ContentMap.Artikuls.TryGetValue(player.Hand, out ArtikulsEntries artikul) && ContentMap.Instruments.TryGetValue(artikul.instrument_id, out InstrumentsEntries instrument))
                damage = instrument.damage;
            backend_.State.Attacks.Add(player.UserId + ">" + target.UserId + " " + damage);
            foreach (UnetPlayer other in player.Room.Players)
                other.Connection.Send(ServerToClientMessageId.ATTACK_SUCCEED, new AttackSucceedMessage { userId = target.UserId, damage = damage });
        }

        static void ToOthers(UnetPlayer player, short id, MessageBase message)
        {
            foreach (UnetPlayer other in player.Room.Players)
                if (other != player)
                    other.Connection.Send(id, message);
        }

        static InitialMessage Initial(UnetPlayer player) => new InitialMessage
        {
            spawnPosition = player.Position,
            player = new PlayerInfo { color = Color.red, userId = player.UserId, persId = player.Character.persId, name = player.Character.name, skinId = player.Character.skinId },
            playerLooksMessage = new PlayerLooksMessage { userId = player.UserId, hand = player.Hand },
        };

        static ActorStatusMessage Status(UnetPlayer player) => new ActorStatusMessage
        {
            userId = player.UserId, position = player.Position, rotation = player.Rotation, isDigging = player.Digging
        };
    }
}
