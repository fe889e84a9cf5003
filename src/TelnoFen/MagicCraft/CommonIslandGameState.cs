using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Network.Client;
using TelnoFen.MagicCraft.Sound;
using TelnoFen.Network.Client;
using TelnoFen.VoxelEngine;
using GameServer = TelnoFen.MagicCraft.Network.Server.Server;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A common (PvP) island played with others over UNet. The island's map loads first, then the
    /// client connects; the server's initial data places the player and fills the slots, its
    /// scene batches bring the other players and the island's changes, and once they are in sync
    /// the player starts. Losing the server sends the player home.
    /// </summary>
    public class CommonIslandGameState : GameState
    {
        private QueueManager queueManager_;
        private PlayerManager playerManager_;
        private VoxelEnviroment voxelEnviroment_;
        private VoxelManager voxelManager_;
        private SoundManager soundManager_;
        private PVPInstancesManager pvpInstancesManager_;
        private UNetClientServer server_;
        private ClientServerManager clientServerManager_;

        public override void OnDataLoaded()
        {
            SingletonManager.Get(out queueManager_);
            SingletonManager.Get(out playerManager_);
            SingletonManager.Get(out voxelEnviroment_);
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out soundManager_);
            SingletonManager.Get(out pvpInstancesManager_);
            server_ = (UNetClientServer)SingletonManager.Get<GameServer>();
            server_.VoxelStateChanged += HandleVoxelStateChanged;
            server_.SyncStarted += HandleSyncStarted;
            server_.Disconnected += HandleDisconnected;

            CommonIslandsEntries entry = GetIsland();
            var observer = new QueueObserver();
            observer.AddQueue(queueManager_.DefaultQueue);
            new Preloader(observer, entry.loading_description, false);

            // The map is queued first, so the server's changes find its chunks.
            clientServerManager_ = new ClientServerManager(new Island(entry));
            queueManager_.AddTask(server_.Connect);
            observer.RemoveQueue(queueManager_.DefaultQueue);
            observer.Start();
        }

        /// <summary>
        /// The island of the PvP copy joined; without one (started by option), the first island.
        /// </summary>
        private static CommonIslandsEntries GetIsland()
        {
            var next = PVPInstancesManager.NextPVP;
            CommonIslandsEntries entry;
            if (next != null && ContentMap.CommonIslands.TryGetValue(next.islandId, out entry))
                return entry;
            foreach (CommonIslandsEntries first in ContentMap.CommonIslands.Values)
                return first;
            throw new InvalidOperationException("No common island in the content");
        }

        private void HandleSyncStarted(object sender, EventArgs e)
        {
            queueManager_.AddTask(playerManager_.StartPlayerController);
            queueManager_.AddTask(voxelEnviroment_.LoadInitialChunksTask);
            queueManager_.AddTask(clientServerManager_.StartVoxelSandbox);
            queueManager_.AddTask(clientServerManager_.Activate);
            queueManager_.AddTask(StartAmbient);
        }

        private void StartAmbient()
        {
            if (soundManager_.groups.ContainsKey(SoundGroups.Ambient))
                soundManager_.SetAmbient();
        }

        private void HandleVoxelStateChanged(int chunkIndex3D, int voxelIndex3D, ushort value, byte rotation)
        {
            VoxelChunk chunk = chunkIndex3D >= 0 && chunkIndex3D < voxelManager_.map.Length ? voxelManager_.map[chunkIndex3D] : null;
            if (chunk != null)
                chunk.SetVoxel(voxelIndex3D, value, false, server_.Synced, rotation);
        }

        private void HandleDisconnected(object sender, EventArgs e)
        {
            pvpInstancesManager_.GoHome();
        }

        public override void Dispose()
        {
            if (server_ != null)
            {
                server_.VoxelStateChanged -= HandleVoxelStateChanged;
                server_.SyncStarted -= HandleSyncStarted;
                server_.Disconnected -= HandleDisconnected;
            }
            if (clientServerManager_ != null)
                clientServerManager_.Dispose();
        }
    }
}
