/*
 * Drives every game-state transition through static fields. LoadGameStateAsync records the target
 * and, if a ThreadManager is busy, polls each Update until it is idle. If a PermanentUnityEvent
 * already exists it loads the "Empty" scene and waits before calling Load. On first boot there is
 * none, so it runs the one-time Init and then Load directly. Load resets the singleton manager,
 * registers services chosen by the target type, adds the GameState object and starts the Init
 * phase. DataLoaded follows at once for Enter, otherwise after content loads.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using TelnoFen.Infrastructure;
    using SingletonManagerCore = TelnoFen.Infrastructure.SingletonManagerCore;
    using TelnoFen.Infrastructure.FileSystem;
    using TelnoFen.Utils;
    using MagicCraft.Managers;
    using MagicCraft.Content;
    using MagicCraft.Infrastructure;
    using TelnoFen.MagicCraft.Network.Server;
    using TelnoFen.MagicCraft.Network;
    using TelnoFen.MagicCraft.Sound;
    using TelnoFen.MagicCraft.Actors;
    using TelnoFen.MagicCraft.UnityServer;

    public class GameStateSwitcher
    {
        /// <summary>
        /// GetGameState calls this directly for StopGame, so it has to be assigned before that
        /// state is requested.
        /// </summary>
        public static Func<GameState> GetStopGameState;

        /// <summary>
        /// The in-flight "Empty" scene load; Wait polls it and sets it back to null once done.
        /// </summary>
        private static AsyncOperation loading_;
        private static GameStateType nextGameState_;
        /// <summary>
        /// Event source used both for per-frame polling and for the quit handler; LoadNextGameState
        /// refreshes it from the singleton manager.
        /// </summary>
        private static PermanentUnityEvent unityEvent_;

        public static void LoadGameStateAsync(GameStateType type)
        {
            // Kept in a static field because the actual load may happen on a later frame.
            nextGameState_ = type;

            if (CheckThreads())
            {
                LoadNextGameState();
            }
            else
            {
                // While threads are busy, the ThreadStop phase is started once and the check
                // repeats each Update in WaitForThreads.
                SingletonManager.InitiatePhase(SingletonManagerCore.SingletonPhase.ThreadStop);
                unityEvent_.Subscribe(UnityEventType.Update, WaitForThreads);
            }
        }

        static void WaitForThreads()
        {
            if (CheckThreads())
            {
                // Unsubscribing before loading ensures the poll triggers the load only once.
                unityEvent_.Unsubscribe(UnityEventType.Update, WaitForThreads);
                LoadNextGameState();
            }
        }

        /// <summary>
        /// Only a registered ThreadManager that reports work in progress blocks; with no manager
        /// registered this returns true.
        /// </summary>
        static bool CheckThreads()
        {
            ThreadManager tm;
            if (SingletonManager.TryGet(out tm) &&
                tm.InProgress)
            {
                return false;
            }

            return true;
        }

        static void LoadNextGameState()
        {
            // The lookup succeeds only after an earlier Load registered PermanentUnityEvent, which
            // separates a state change from first boot.
            if (SingletonManager.TryGet(out unityEvent_))
            {
                // Clears NGUI's selected input before the current scene is torn down.
                UIInput.selection = null;
                Log.ChronologyStart("GameStateSwitcher: Load Empty scene");
                // Switching to the "Empty" scene unloads the current scene's objects; Wait picks
                // up when it finishes.
                loading_ = SceneManager.LoadSceneAsync("Empty");
                unityEvent_.Subscribe(UnityEventType.Update, Wait);
            }
            else
            {
                // First boot: one-time setup, then the state is loaded without a scene change.
                Init();
                Load();
            }
        }

        static void Init()
        {
            Localisations.Init();

            DataStorage.version = Resources.Load<TextAsset>("version").text;
            DataStorage.releaseVersion = Resources.Load<TextAsset>("releaseVersion").text;

            Log.Init();
            Log.Info("Unity Version: {0}", Application.unityVersion);
            RuntimePersistanceManager.Init();

            // Editor-only server settings override, used only when the PlayerPrefs flag equals 1.
            if (CompileConstants.EDITOR)
            {
                if (PlayerPrefs.GetInt("InternalLuaUrl") == 1)
                {
                    ServerConfig.AUTH_BASE_URL = "10.0.1.201";
                    ServerConfig.DEPLOY_BASE_URL = ServerConfig.AUTH_BASE_URL;
                    ServerConfig.ROOT = "/root";
                }
            }
        }

        static void Load()
        {
            Log.ChronologyStart(string.Format("GameStateSwitcher: Load {0}", nextGameState_));
            // These permanent services are removed for Enter, so AddAlias builds a fresh
            // AutoSessionManager. The slot, craft, building and rate managers stay absent, since
            // AddSingletons adds them only for non-Enter targets.
            if (EnumUtils.Contains(GameStateType.Enter, nextGameState_))
            {
                SingletonManager.RemovePermanentSingleton<AutoSessionManager>();
                SingletonManager.RemovePermanentSingleton<SlotManager>();
                SingletonManager.RemovePermanentSingleton<BuildingsManager>();
                SingletonManager.RemovePermanentSingleton<CraftManager>();
                SingletonManager.RemovePermanentSingleton<RateManager>();
            }
            SingletonManager.Reset();

            // The manager is reset and then initialised under the state's name before any
            // singleton is added.
            SingletonManager.Init(nextGameState_.ToString());
            AddSingletons();
            GameState gameState = GetGameState(nextGameState_);
            // The type is set here because GetGameState only constructs the object.
            gameState.type = nextGameState_;
            SingletonManager.Add(gameState, false);
            SingletonManager.Add<SingletonManagerCore.Slowpoke>(false);
            // The Init phase starts only after all services and the state object are registered.
            SingletonManager.InitiatePhase(SingletonManagerCore.SingletonPhase.Init);
            // Only the first-boot path reaches here with a null field, so the quit handler is
            // subscribed once across all later loads.
            if (unityEvent_ == null)
            {
                SingletonManager.Get(out unityEvent_);
                unityEvent_.Subscribe(UnityEventType.ApplicationQuit, HandleApplicationQuit);
            }
            Log.ChronologyStop(string.Format("GameStateSwitcher: Load {0}", nextGameState_));

            if (EnumUtils.Contains(GameStateType.Enter, nextGameState_))
            {
                // Enter skips content loading and reaches DataLoaded immediately; other states
                // wait for ContentManager.Loaded.
                PerformDataLoaded(null, null);
            }
            else
            {
                ContentManager contentManager = SingletonManager.Get<ContentManager>();
                contentManager.Loaded -= PerformDataLoaded;
                contentManager.Loaded += PerformDataLoaded;
                contentManager.Load();
            }
        }

        static void HandleApplicationQuit()
        {
            SingletonManager.Dispose();
        }

        static void PerformDataLoaded(object sender, EventArgs e)
        {
            SingletonManager.InitiatePhase(SingletonManagerCore.SingletonPhase.DataLoaded);
        }

        /// <summary>
        /// Runs each Update until the empty scene is done, then unsubscribes and forces garbage
        /// collection and asset unloading. This frees the previous state's resources before Load
        /// creates the next state's services.
        /// </summary>
        static void Wait()
        {
            if (loading_ != null &&
                loading_.isDone)
            {
                unityEvent_.Unsubscribe(UnityEventType.Update, Wait);
                GC.Collect();
                Resources.UnloadUnusedAssets();
                loading_ = null;
                Log.ChronologyStop("GameStateSwitcher: Load Empty scene");
                Load();
            }
        }

        /// <summary>
        /// Registers one instance under both its own type and the alias, so lookups by either
        /// return the same object. Nothing happens if the concrete type is already present, so a
        /// permanent alias such as AutoSessionManager is kept across reloads.
        /// </summary>
        static void AddAlias<Name, Alias>(bool permanent)
            where Name : Alias, new()
            where Alias : Singleton
        {
            if (!SingletonManager.Contains<Name>())
            {
                Name single = new Name();
                SingletonManager.Add(single, permanent);
                SingletonManager.Add<Alias>(single, permanent);
            }
        }

        /// <summary>
        /// Services are chosen by the flags tested on the target type. A state matching UseVoxels
        /// gets the voxel managers plus shape, FX and sound, while VoxelGenerator is matched by
        /// equality and gets only the voxel managers.
        /// </summary>
        static void AddSingletons()
        {
            AddAlias<UnityEventRuntimeConductor, UnityEvent>(false);
            SingletonManager.Add<NGUIManager>(false);
            AddAlias<AutoSessionManager, SessionManager>(true);

            // Permanent
            SingletonManager.TryAddPermanentSingleton<LoadingScreenManager>();
            SingletonManager.TryAddPermanentSingleton<PermanentUnityEvent>();

            if (!EnumUtils.Contains(GameStateType.Enter, nextGameState_))
            {
                SingletonManager.TryAddPermanentSingleton<SlotManager>();
                SingletonManager.TryAddPermanentSingleton<CraftManager>();
                SingletonManager.TryAddPermanentSingleton<BuildingsManager>();
                SingletonManager.TryAddPermanentSingleton<TimeManager>();
                SingletonManager.TryAddPermanentSingleton<ClientSettings>();
                SingletonManager.TryAddPermanentSingleton<RateManager>();
                SingletonManager.TryAddPermanentSingleton<Network.Chat.ChatManager>();
            }

            // non permanent
            SingletonManager.Add<DialogueManager>(false);
            SingletonManager.Add<ThreadManager>(false);

            SingletonManager.Add<QueueManager>(false);
            SingletonManager.Add<HttpService>(false);

            SingletonManager.Add<PermanentUnityObjects>(false);
            SingletonManager.Add<CameraManager>(false);
            // Add returns the new instance, so its default hosting comes from ServerConfig at
            // registration time.
            SingletonManager.Add<FilesManager>(false).defaultHosting = ServerConfig.DEPLOY_URL;
            SingletonManager.TryAddPermanentSingleton<ContentManager>();

            if (EnumUtils.Contains(GameStateType.UnityServerIdle, nextGameState_))
            {
                // TryAdd is used here and in the UnityServer branch, so a type matching both flags
                // gets a single UnityServerManager.
                SingletonManager.TryAddPermanentSingleton<UnityServerManager>();
            }

            if (EnumUtils.Contains(GameStateType.UnityServer, nextGameState_))
            {
                SingletonManager.Add<ServerHighLevelNetworkConductor>(false);
                SingletonManager.Add<UnityServerClientsManager>(false);
                SingletonManager.TryAddPermanentSingleton<UnityServerManager>();
            }

            if (EnumUtils.Contains(GameStateType.CommonIsland, nextGameState_))
            {
                SingletonManager.Add<HighLevelNetworkConductor>(false);
                // Both the UNet and Lua logic register under the Server alias, so code asking for
                // Server receives the chosen implementation.
                AddAlias<UNetClientServerLogic, Server>(false);
            }

            if (EnumUtils.Contains(GameStateType.UseLua, nextGameState_))
            {
                AddAlias<LuaClientServerLogic, Server>(false);
            }

            if (EnumUtils.Contains(GameStateType.UseServer, nextGameState_))
            {
                SingletonManager.Add<Server>(false);
            }

            SingletonManager.Add<PrefabsManager>(false);
            SingletonManager.Add<CursorManager>(false);
            SingletonManager.Add<InputManager>(false);
            SingletonManager.Add<WindowsManager>(false);
            SingletonManager.Add<SideMenuManager>(false);

            if (EnumUtils.Contains(GameStateType.UsePVPManager, nextGameState_))
            {
                SingletonManager.Add<PVPInstancesManager>(false);
            }

            if (EnumUtils.Contains(GameStateType.UseVoxels, nextGameState_))
            {
                AddVoxelManager();
                SingletonManager.Add<ShapeEngine.ShapeManager>(false);
                SingletonManager.Add<FX.FXManager>(false);
                SingletonManager.Add<SoundManager>(false);
            }

            if (nextGameState_ == GameStateType.VoxelGenerator)
            {
                AddVoxelManager();
            }

            // UsePlayer takes priority: it gets the full PlayerManager aliased as
            // PlayerManagerBase plus framerate and status views; otherwise UseActors gets only the
            // base manager.
            if (EnumUtils.Contains(GameStateType.UsePlayer, nextGameState_))
            {
                AddAlias<PlayerManager, PlayerManagerBase>(false);
                SingletonManager.Add<FramerateView>(false);
                SingletonManager.Add<PlayerStatus>(false);
            }
            else if (EnumUtils.Contains(GameStateType.UseActors, nextGameState_))
            {
                SingletonManager.Add<PlayerManagerBase>(false);
            }
        }

        static void AddVoxelManager()
        {
            SingletonManager.Add<VoxelEngine.VoxelManager>(false);
            SingletonManager.Add<VoxelEngine.VoxelDebug>(false);
            SingletonManager.Add<VoxelSandbox>(false);
            SingletonManager.Add<VoxelEngine.VoxelEnviroment>(false);
            SingletonManager.Add<VoxelEngine.VoxelEnviromentRuntime>(false);
        }

        /// <summary>
        /// Returns a new state object for each known type and delegates StopGame to
        /// GetStopGameState; an unknown type is logged as an error and yields null.
        /// </summary>
        static GameState GetGameState(GameStateType type)
        {
            switch (type)
            {
                case GameStateType.UnityServerIdle:
                    return new UnityServerIdleGameState();
                case GameStateType.UnityServer:
                    return new UnityServerGameState();
                case GameStateType.Enter:
                    return new MagicCraft.EnterGame.EnterGameState();
                case GameStateType.MainMenu:
                    return new MagicCraft.EnterGame.MainMenuGameState();
                case GameStateType.OfflineSandbox:
                    return new MagicCraft.SandboxGameState();
                case GameStateType.LimboIsland:
                    return new MagicCraft.LimboIslandGameState();
                case GameStateType.PrivateIsland:
                    return new PrivateIslandGameState();
                case GameStateType.CommonIsland:
                    return new MagicCraft.CommonIslandGameState();
                case GameStateType.OtherPlayerIsland:
                    return new MagicCraft.OtherPlayerIslandGameState();
                case GameStateType.VoxelGenerator:
                    return new VoxelGeneratorGameState();
                case GameStateType.WindowsDebug:
                    return new WindowsDebugGameState();
                case GameStateType.LoadSession:
                    return new LoadSessionGameState();
                case GameStateType.InitSession:
                    return new InitSessionGameState();
                case GameStateType.StopGame:
                    return GetStopGameState();
                default:
                    Log.Error("Unsupported game state {0}", type);
                    break;
            }

            return null;
        }
    }
}
