using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.Network.Client;
using TelnoFen.VoxelEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A visit to another player's island (DataStorage.otherPlayerId): the private island's map
    /// with that player's changes, walked with the slots the visitor brought (the visitor's own
    /// loot stays at home); nothing there can be dug or built (VoxelInteraction and the HUD see
    /// the state's type).
    /// </summary>
    public class OtherPlayerIslandGameState : GameState
    {
        private ClientServerManager clientServerManager_;

        public override void OnDataLoaded()
        {
            QueueManager queueManager;
            PlayerManager playerManager;
            VoxelEnviroment voxelEnviroment;
            SingletonManager.Get(out queueManager);
            SingletonManager.Get(out playerManager);
            SingletonManager.Get(out voxelEnviroment);

            var observer = new QueueObserver();
            observer.AddQueue(queueManager.DefaultQueue);
            new Preloader(observer, DataStorage.otherPlayerName ?? string.Empty, false);

            SingletonManager.Get<SlotManager>().loot = new List<LootItem>();
            clientServerManager_ = new ClientServerManager(new Island(ContentMap.Islands[1]));
            queueManager.AddTask(new RequestChunksFromServerTask(true));
            queueManager.AddTask(playerManager.StartPlayerController);
            queueManager.AddTask(voxelEnviroment.LoadInitialChunksTask);
            queueManager.AddTask(clientServerManager_.StartVoxelSandbox);
            queueManager.AddTask(clientServerManager_.Activate);

            observer.RemoveQueue(queueManager.DefaultQueue);
            observer.Start();
        }

        public override void Dispose()
        {
            if (clientServerManager_ != null)
                clientServerManager_.Dispose();
        }
    }
}
