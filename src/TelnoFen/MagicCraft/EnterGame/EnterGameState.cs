/*
 * The entry game state. Init keeps the screen awake, clears loaded content and forces a
 * collection. It then reads command-line options to choose the next state and to override
 * connection and deploy settings in DataStorage and ServerConfig. Once logic has loaded, it
 * switches asynchronously to the chosen state, which is LoadSession unless an option names
 * another.
 */
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.Utils;

namespace TelnoFen.MagicCraft.EnterGame
{
	public class EnterGameState : GameState
	{
		private const string GAMESTATE_ARGUMENT		= "gamestate",
							 URL_ARGUMENT 			= "url",
							 UPDATERATE_ARGUMENT 	= "updaterate",
							 PORT_ARGUMENT 			= "port",
							 RPC_ARGUMENT 			= "rpc",
                             DEPLOY_VERSION_ARGUMENT = "deploy_version",
                             DEPLOY_URL_ARGUMENT = "deploy_url";

		private const GameStateType DEFAULT_GAMESTATE = GameStateType.LoadSession;

		private GameStateType nextGameState_;

		public override void Init()
		{
			UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
			ContentManager contentManager;
			if (SingletonManager.TryGet(out contentManager))
				contentManager.Clear();
			
			// Forces a collection of generation 0 only, right after content has been cleared.
			System.GC.Collect(0, System.GCCollectionMode.Forced);

			var args = CommandLineArgumentsConductor.GetArguments();

			if (args.ContainsKey(GAMESTATE_ARGUMENT))
				EnumUtils.TryParse(args[GAMESTATE_ARGUMENT], out nextGameState_, DEFAULT_GAMESTATE);
			else
				nextGameState_ = DEFAULT_GAMESTATE;

			if (args.ContainsKey(URL_ARGUMENT))
				DataStorage.unetUrl = args[URL_ARGUMENT];

			if (args.ContainsKey(RPC_ARGUMENT))
				DataStorage.rpc = args[RPC_ARGUMENT];

			int port;
			// Port and update rate are applied only when they parse; otherwise the existing
			// DataStorage values stay. float.TryParse follows the current culture, so the decimal
			// separator it accepts depends on the machine's locale.
			if (args.ContainsKey(PORT_ARGUMENT) && int.TryParse(args[PORT_ARGUMENT], out port))
				DataStorage.unetPort = port;

			float updRate;
			if (args.ContainsKey(UPDATERATE_ARGUMENT) && float.TryParse(args[UPDATERATE_ARGUMENT], out updRate))
				DataStorage.updateRate = updRate;

            if (args.ContainsKey(DEPLOY_URL_ARGUMENT))
            {
                // The deploy URL reaches the file manager's default hosting only if that singleton
                // already exists; ServerConfig is updated either way.
                ServerConfig.DEPLOY_BASE_URL = args[DEPLOY_URL_ARGUMENT];
                FilesManager filesManager;
                if (SingletonManager.TryGet(out filesManager))
                    filesManager.defaultHosting = ServerConfig.DEPLOY_URL;
            }
		}

		public override void OnLogicLoaded()
		{
			GameStateSwitcher.LoadGameStateAsync(nextGameState_);
		}
	}
}
