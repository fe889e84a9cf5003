/*
 * Builds the main in-game menu and carries out its buttons. Settings toggles a settings submenu,
 * while logout and restart ask for confirmation before loading the Enter game state. Guests also
 * get a login button, and after a successful login that item is relabelled and recoded to act as
 * logout. Quit is left out in the editor; it calls Application.Quit on mobile and kills the
 * process elsewhere.
 */
using TelnoFen.MagicCraft.GameStates;
using System;
using System.Diagnostics;

namespace TelnoFen.MagicCraft
{
    public class InGameMenu : InGameMenuBase
	{

		WindowsManager windowsManager_;
		MainSettingsInGameMenu mainSettingsInGameMenu_;
		PersistanceUserData userData_;

		InGameAuthManager inGameAuthManager_;

		public InGameMenu()
		{
			SingletonManager.Get(out windowsManager_);

			// The submenu is created once here and reused each time ToggleWindow is called.
			mainSettingsInGameMenu_ = new MainSettingsInGameMenu();

			PersistanceManager.Get(out userData_);
			
			AddButton("UI_MainMenu_Settings", InGameMenuItemType.Action, InGameMenuItemCode.MainSettings);

			if(userData_.guestUser)
			{
				AddButton("UI_InGameMenu_Login", InGameMenuItemType.Action, InGameMenuItemCode.Login);
			}

			AddButton("UI_InGameMenu_Logout", InGameMenuItemType.Action, InGameMenuItemCode.Logout);
			AddButton("UI_InGameMenu_RestartGame", InGameMenuItemType.Action, InGameMenuItemCode.Restart);

			if (!CompileConstants.EDITOR)
				AddButton("UI_InGameMenu_ExitGame", InGameMenuItemType.Action, InGameMenuItemCode.Quit);

			RefreshTitles();
			SetContent(list_.transform);
		}

		protected override void ExecuteCode(InGameMenuItem item)
		{
			switch (item.code)
			{
				case InGameMenuItemCode.MainSettings:
					windowsManager_.ToggleWindow(mainSettingsInGameMenu_);
					break;
				case InGameMenuItemCode.Logout:
					Logout();
					break;
				case InGameMenuItemCode.Login:
					Login();
					break;
				case InGameMenuItemCode.Quit:
					Quit();
					break;
				case InGameMenuItemCode.Restart:
					Restart();
					break;
			}
		}

		private void Login()
		{
			// The auth manager is created on the first click only, so HandleLoginCompleted is
			// subscribed once however often Login is pressed.
			if(inGameAuthManager_ == null)
			{
				inGameAuthManager_ = new InGameAuthManager();
				inGameAuthManager_.Completed += HandleLoginCompleted;
			}

			inGameAuthManager_.EmailConfirm();
		}

		void HandleLoginCompleted()
		{
			LoadingScreenManager loadingScreenManager = SingletonManager.Get<LoadingScreenManager>();
			string message = Localisations.Get(Localisations.UI_Auth_ThanksForRegistration);
			loadingScreenManager.ShowMessage(message, null, "ok");

			// The item stays under the Login key in items_, but its code now reads Logout, so
			// ExecuteCode sends the next click to Logout.
			items_[InGameMenuItemCode.Login].title = Localisations.Get("UI_InGameMenu_Logout");
			items_[InGameMenuItemCode.Login].code = InGameMenuItemCode.Logout;
			RefreshTitles();
		}

		void LogoutAction()
		{
			SessionManager manager;
			SingletonManager.Get(out manager);
			// The session is deleted before the Enter state starts loading.
			manager.DeleteSesstion();
			GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
		}

		void Logout()
		{
			LoadingScreenManager loadingScreenManager = SingletonManager.Get<LoadingScreenManager>();
			string message = Localisations.Get(Localisations.UI_Auth_LogoutConfirm);
			string yes = Localisations.Get("yes");
			string cancel = Localisations.Get("UI_Cancel");
			// LogoutAction runs only if the user confirms with yes.
			loadingScreenManager.ShowDialogueMessage(message, LogoutAction, yes, cancel);
		}

		void RestartAction()
		{
			GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
		}

		void Restart()
		{
			LoadingScreenManager loadingScreenManager = SingletonManager.Get<LoadingScreenManager>();
			string message = Localisations.Get("UI_RestartGameConfirm");
			string yes = Localisations.Get("yes");
			string cancel = Localisations.Get("UI_Cancel");
			loadingScreenManager.ShowDialogueMessage(message, RestartAction, yes, cancel);
		}

		void Quit()
		{
			if (CompileConstants.MOBILE)
				UnityEngine.Application.Quit();
			else
				Process.GetCurrentProcess().Kill();
		}
	}
}
