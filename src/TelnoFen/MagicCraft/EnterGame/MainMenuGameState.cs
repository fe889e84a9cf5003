/*
 * The main menu state. Init fetches the UI and service singletons, shows the splash screen, routes
 * unhandled HTTP errors to dialogues and creates an auth manager whose completion loads
 * InitSession. After data loads, it builds a grid with guest play, login and settings buttons.
 * Guest play hides the menu, registers a guest and on success moves to realm selection. Login
 * hides the menu until every window has closed. A failure shows a message whose OK reloads the
 * Enter state.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.GameStates;

namespace TelnoFen.MagicCraft.EnterGame
{
	/// <summary>
	/// Реализация игрового состояния как точки входа в игру.
	/// </summary>
	public class MainMenuGameState : GameState
	{
		/// <summary>
		/// Pairs a localized button title with its click callback for the menu grid.
		/// </summary>
		private struct ButtonInfo
		{
			public string title;
			public EventDelegate.Callback callback;

			public ButtonInfo(string title, EventDelegate.Callback callback)
			{
				this.title = title;
				this.callback = callback;
			}
		}

		private InGameAuthManager inGameAuthManager_;
		private NGUIManager nguiManager_;
		private LoadingScreenManager _loadingScreenManager;
		private DialogueManager dialogueManager_;
		private WindowsManager windowsManager_;
		private HttpService httpService_;
		private SessionManager sessionManager_;
		private GridPanel gridPanel_;

		public override void Init()
		{
			SingletonManager.Get(out nguiManager_);
			SingletonManager.Get(out _loadingScreenManager);
			SingletonManager.Get(out windowsManager_);
			SingletonManager.Get(out sessionManager_);
			SingletonManager.Get(out httpService_);
			SingletonManager.Get(out dialogueManager_);

			_loadingScreenManager.ShowSplashScreen(false, string.Empty);
			httpService_.UnhandledError += HandleError;

			inGameAuthManager_ = new InGameAuthManager();
			inGameAuthManager_.Completed += StartGame;
		}

		private void HandleError(object sender, ErrorEventArguments e)
		{
			dialogueManager_.HandleError(e.ErrorCode, e.Message);
		}

		public override void OnDataLoaded()
		{
			gridPanel_ = new GridPanel(nguiManager_.UiRoot.transform, true, false, 440, 90);
			var menuButtons = new ButtonInfo[]
			{
				new ButtonInfo(Localisations.Get("UI_MainMenu_Play"), StartAsGuest),
				new ButtonInfo(Localisations.Get("UI_MainMenu_Auth"), StartAuthorize),
				new ButtonInfo(Localisations.Get("UI_MainMenu_Settings"), ToggleSettings),
			};

			for (int i = 0; i < menuButtons.Length; i++)
			{
				gridPanel_.AddButton(menuButtons[i].title, menuButtons[i].callback);
			}
		}

		private void StartAuthorize()
		{
			gridPanel_.gameObject.SetActive(false);
			// Subscribes before the auth windows open so the menu comes back once all of them
			// close. The handler unsubscribes itself, so each login attempt adds exactly one
			// subscription.
			windowsManager_.AllWindowsClosed += HandleAllWindowsClosed;
			inGameAuthManager_.StartAuthorize();
		}

		private void HandleAllWindowsClosed()
		{
			windowsManager_.AllWindowsClosed -= HandleAllWindowsClosed;
			gridPanel_.gameObject.SetActive(true);
		}

		private void StartGame()
		{
			GameStateSwitcher.LoadGameStateAsync(GameStateType.InitSession);
		}
		
        private void StartAsGuest()
		{
			// The menu stays hidden for the rest of registration; on failure only the message's
			// Restart path leaves this screen.
			gridPanel_.gameObject.SetActive(false);

			HttpCommandTask task = sessionManager_.SendRegistrationGuest();
			task.Completed += HandleGuestRegistration;
			task.Error += Task_Error;
		}

		private void HandleGuestRegistration(object sender, System.EventArgs e)
		{
			HttpCommandTask task = (HttpCommandTask)sender;
			// A false result shows a fixed English message rather than a localized one, and OK
			// restarts at the Enter state.
			if (sessionManager_.ReadGuestRegistration(task))
				inGameAuthManager_.SelectRealm();
			else
			{
				_loadingScreenManager.ShowMessage("Unable to complete guest registration", Restart, "ok");
			}
		}

		private void Task_Error(object sender, ErrorEventArguments e)
		{
			_loadingScreenManager.ShowMessage(e.Message, Restart, "ok");
		}

		private void Restart()
		{
			GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
		}

		private void ToggleSettings()
		{
			windowsManager_.ToggleInGameMenu();
		}

	}
}
