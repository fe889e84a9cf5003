using System;
using TelnoFen.Data;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.VoxelEngine;
using UnityEngine;
using UnityEngine.Networking;
using GameServer = TelnoFen.MagicCraft.Network.Server.Server;

namespace TelnoFen.MagicCraft.Network.Client
{
    /// <summary>
    /// The game server of a common island over UNet. Connect starts the client of the
    /// "NetworkManager" prefab; once it is connected, Connected is raised and SendReady asks for
    /// the start (the subclass's handlers read the answers and call the Report methods, which
    /// raise the events below on the main thread). The player's actions go out as UNet messages
    /// instead of realm commands; crafting and the PvP check stay with the realm.
    /// </summary>
    public abstract class UNetClientServer : GameServer
    {
        protected NetworkClient Client;
        protected HighLevelNetworkConductor network;
        protected PlayerStatus playerStatus_;
        protected int playerId_;

        private MagicCraftNetworkManager manager_;

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler SyncStarted;
        public event Action<ActorData[]> ActorCountChanged;
        /// <summary>userId, position, rotation (Euler angles), digging.</summary>
        public event Action<int, Vector3, Vector3, bool> ActorStatusChanged;
        /// <summary>chunk index, voxel index in the chunk, value, rotation.</summary>
        public event Action<int, int, ushort, byte> VoxelStateChanged;
        public event Action<int, ushort> ActorLookChanged;
        public event Action<int, float> AttackSucceed;

        /// <summary>The local player's user id, as the initial data gave it.</summary>
        public int PlayerId
        {
            get { return playerId_; }
        }

        /// <summary>True once the scene is in sync and the player's state goes out every tick.</summary>
        public bool Synced { get; private set; }

        public int MessagesReceived { get; private set; }

        public override void Init()
        {
            base.Init();
            SingletonManager.Get(out network);
            SingletonManager.Get(out playerStatus_);
            manager_ = network.CurrentNetworkManager;
            manager_.ClientConnected += HandleClientConnected;
            manager_.ClientDisconnected += HandleClientDisconnected;
            // Not connected yet: handlers can be set and dropped, nothing is sent.
            Client = new NetworkClient();
        }

        /// <summary>
        /// Connects to the address and port the conductor gave the manager.
        /// </summary>
        public void Connect()
        {
            Log.Info("UNet: connecting to {0}:{1}", manager_.networkAddress, manager_.networkPort);
            Client = manager_.StartClient();
        }

        public override void Dispose()
        {
            if (Client.isConnected)
                Client.Send(ClientToServerMessageId.PLAYER_QUIT, new NullMessage());
            manager_.ClientConnected -= HandleClientConnected;
            manager_.ClientDisconnected -= HandleClientDisconnected;
            manager_.StopClient();
            base.Dispose();
        }

        /// <summary>
        /// The step after connecting: asks the server for what the player starts with.
        /// </summary>
        internal abstract void SendReady();

        private void HandleClientConnected(object sender, NetworkManagerEventArgs e)
        {
            Log.Info("UNet: connected");
            if (Connected != null)
                Connected(this, EventArgs.Empty);
            SendReady();
        }

        private void HandleClientDisconnected(object sender, NetworkManagerEventArgs e)
        {
            UnetDisconnected();
        }

        protected void ReportMessageRecieved()
        {
            MessagesReceived++;
        }

        /// <summary>
        /// The other players: the local player is left out wherever the server lists it.
        /// </summary>
        protected void ReportActorCountChanged(ActorData[] actors)
        {
            if (ActorCountChanged != null)
                ActorCountChanged(Array.FindAll(actors, a => a.userId != playerId_));
        }

        protected void ReportActorStatusChanged(int userId, Vector3 position, Vector3 rotation, bool isDigging)
        {
            if (ActorStatusChanged != null)
                ActorStatusChanged(userId, position, rotation, isDigging);
        }

        protected void ReportVoxelStateChanged(int chunkIndex3D, int voxelIndex3D, ushort value, byte rotation)
        {
            if (VoxelStateChanged != null)
                VoxelStateChanged(chunkIndex3D, voxelIndex3D, value, rotation);
        }

        protected void ReportActorLookChanged(int userId, ushort hand)
        {
            if (ActorLookChanged != null)
                ActorLookChanged(userId, hand);
        }

        protected void ReportAttackSucceed(int userId, float damage)
        {
            if (AttackSucceed != null)
                AttackSucceed(userId, damage);
        }

        protected void StartSync()
        {
            Synced = true;
            Log.Info("UNet: in sync as user {0}", playerId_);
        }

        protected void ReportSyncStarted()
        {
            if (SyncStarted != null)
                SyncStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// The server ended the session or the link dropped; raised once.
        /// </summary>
        protected void UnetDisconnected()
        {
            Log.Warning("UNet: disconnected");
            Synced = false;
            EventHandler disconnected = Disconnected;
            Disconnected = null;
            if (disconnected != null)
                disconnected(this, EventArgs.Empty);
        }

        public void SendPlayerTarget(int userId)
        {
            Client.Send(ClientToServerMessageId.UPDATE_PLAYER_TARGET, new PlayerTargetMessage { userId = userId });
        }

        public void SendPlayerAttack(int userId)
        {
            Client.Send(ClientToServerMessageId.PLAYER_ATTACK, new PlayerAttackMessage { userId = userId });
        }

        public override void SendPlayerLookChanged(ushort artikulId)
        {
            Client.Send(ClientToServerMessageId.PLAYER_LOOK_UPDATE, new PlayerLooksMessage { userId = playerId_, hand = artikulId });
        }

        public override void SendCreateVoxel(VoxelKey globalKey, ushort artikulId, string slot, byte rotation)
        {
            Client.Send(ClientToServerMessageId.VOXEL_CREATE, Voxel(globalKey, artikulId, slot, rotation));
        }

        public override void SendDestroyVoxel(VoxelKey globalKey, int lootId)
        {
            Client.Send(ClientToServerMessageId.VOXEL_DESTROY, Voxel(globalKey, 0, null, 0));
        }

        public override void SendDestroyVoxelAndDropLoot(VoxelKey globalKey, ushort artikulId, Vector3 position, int lootId)
        {
            SendDestroyVoxel(globalKey, lootId);
            SendCreateLoot(artikulId, 1, position, lootId);
        }

        public override void SendCreateLoot(ushort artikulId, int count, Vector3 position, int lootId)
        {
            Client.Send(ClientToServerMessageId.CREATE_LOOT, Loot(artikulId, position, lootId, count, null));
        }

        public override void SendDropLoot(string slot, ushort artikulId, int count, Vector3 position, int lootId)
        {
            Client.Send(ClientToServerMessageId.DROP_LOOT, Loot(artikulId, position, lootId, count, slot));
        }

        public override void SendMoveLoot(ushort artikulId, Vector3 position, int lootId)
        {
            Client.Send(ClientToServerMessageId.MOVE_LOOT, Loot(artikulId, position, lootId, 0, null));
        }

        public override void SendTakeLootAndPutToSlot(ushort artikulId, int lootId, string slot, int count)
        {
            Client.Send(ClientToServerMessageId.TAKE_LOOT, Loot(artikulId, Vector3.zero, lootId, count, slot));
        }

        public override void SendMoveSlot(string slotFrom, string slotTo, ushort artikulId, int count)
        {
            Client.Send(ClientToServerMessageId.MOVE_SLOT, new SlotsMessage { slotA = slotFrom, slotB = slotTo, count = count });
        }

        public override void SendSwapSlot(string slotFrom, string slotTo)
        {
            Client.Send(ClientToServerMessageId.SWAP_SLOTS, new SlotsMessage { slotA = slotFrom, slotB = slotTo });
        }

        private static VoxelStateChangeMessage Voxel(VoxelKey globalKey, ushort value, string slot, byte rotation)
        {
            var message = new VoxelStateChangeMessage { value = value, slotName = slot, rotation = rotation };
            VoxelMath.GlobalKeyToIndex3D(globalKey, out message.chunkIndex3D, out message.voxelIndex3D);
            return message;
        }

        private static LootMessage Loot(ushort artikulId, Vector3 position, int lootId, int count, string slot)
        {
            return new LootMessage { artikul = artikulId, position = position, lootId = lootId, count = count, slotName = slot };
        }
    }
}
