/*
 * Prepares the player's own island once game data has loaded. It fetches managers and the user
 * data, starts a Preloader observing the default task queue, and builds a ClientServerManager for
 * entry 1 of ContentMap.Islands. It then queues the server sync, chunk download, controller start,
 * initial chunk load and sandbox activation, in that order. Dispose calls into the
 * ClientServerManager, which is set only in OnDataLoaded.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using TelnoFen.Infrastructure;
    using TelnoFen.MagicCraft.Content;
    using TelnoFen.MagicCraft.Managers;
    using TelnoFen.Network.Client;
    using TelnoFen.VoxelEngine;

    using PlayerManager = MagicCraft.Actors.PlayerManager;

    /// <summary>
    /// Game state used while the player walks on his private island
    /// </summary>
    public class PrivateIslandGameState : GameState
    {
        private QueueManager queueManager_;
        protected PlayerManager playerManager_;
        private VoxelEnviroment voxelEnviroment_;

        private PersistanceUserData userData_;
        private ClientServerManager clientServerManager_;

        public PrivateIslandGameState()
        {
        }


        public override void OnDataLoaded()
        {
            SingletonManager.Get(out queueManager_);
            SingletonManager.Get(out playerManager_);
            SingletonManager.Get(out voxelEnviroment_);
            PersistanceManager.Get(out userData_);

            // The observer is attached to the default queue before any task is added, detached
            // after the last one and only then started.
            var observer = new QueueObserver();
            observer.AddQueue(queueManager_.DefaultQueue);

            new Preloader(observer, string.Empty, userData_.guestPers);

            // mapUrl is only logged here.
            string mapUrl = ContentMap.Islands[1].GetFullClientMapPath();
            Log.Temp("PrivateIslandGameState mapUrl '" + mapUrl + "' !");

            clientServerManager_ = new ClientServerManager(new Island(ContentMap.Islands[1]));
            queueManager_.AddTask(new SynchronisePlayerTask());
            queueManager_.AddTask(new RequestChunksFromServerTask());

            queueManager_.AddTask(playerManager_.StartPlayerController);
            queueManager_.AddTask(voxelEnviroment_.LoadInitialChunksTask);
            queueManager_.AddTask(clientServerManager_.StartVoxelSandbox);
            queueManager_.AddTask(clientServerManager_.Activate);

            // The method reference is bound at this point, so voxelSandbox must already be
            // non-null when this line runs.
            queueManager_.AddTask(clientServerManager_.voxelSandbox.TryShowRateMeWindow);

            NGUIManager nguiManager;
            SingletonManager.Get(out nguiManager);
            queueManager_.AddTask(nguiManager.SetControlSpriteAlpha);

            observer.RemoveQueue(queueManager_.DefaultQueue);

            observer.Start();
        }

        public override void Dispose()
        {
            clientServerManager_.Dispose();
        }
    }
}
