/*
 * Startup state that decides where a launch goes. When the content is obsolete it shows an update
 * prompt, and a guest user first gets a registration warning that also opens email confirmation.
 * Otherwise it runs AutoSessionManager's restore and routes: a restored session goes to
 * InitSession, a guest without one gets a restore error, and anyone else has the session cleared
 * and goes to the main menu. Unhandled HTTP errors go to the dialogue manager while the state
 * lives, and Dispose unsubscribes.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using Infrastructure;
    using TelnoFen.Infrastructure;
    using System;
    using UnityEngine;
    using Content;
    using UnityEngine.SceneManagement;

    public class LoadSessionGameState : GameState
    {
        private AutoSessionManager sessionManager_;
        private LoadingScreenManager loadingScreenManager_;
        private InGameAuthManager inGameAuthManager_;
        private HttpService httpService_;
        private DialogueManager dialogueManager_;
        private PersistanceUserData userData_;
        private DialogWindow dialogWindow_;

        public override void Init()
        {
            SingletonManager.Get(out this.sessionManager_);
            SingletonManager.Get(out this.loadingScreenManager_);
            SingletonManager.Get(out this.httpService_);
            SingletonManager.Get(out this.dialogueManager_);

            PersistanceManager.Get(out this.userData_);

            this.httpService_.UnhandledError += this.HandleError;
            // The splash with its loading indicator stays up while the checks run.
            this.loadingScreenManager_.ShowSplashScreen(true);
        }

        public override void OnDataLoaded()
        {
            if (ContentManager.Obsolete)
            {
                if (userData_.guestUser)
                {
                    dialogWindow_ = new DialogWindow();
                    string message = Localisations.vocabulary["UI_Register_Warning"];
                    // A non-null OK handler replaces Hide, so AskForRegistration hides this window
                    // itself.
                    dialogWindow_.ShowMessage(AskForRegistration, message);
                }
                else
                {
                    ShowUpdateMessage();
                }
            }
            else
            {
                this.sessionManager_.InternetConnectionCheckingCompleted += this.HandleInternetConnectionCheckingCompleted;
                this.sessionManager_.SessionCheckingCompleted += this.HandleSessionCheckingCompleted;
                this.sessionManager_.TryResoreSession();
            }
        }

        private void AskForRegistration()
        {
            dialogWindow_.Hide();
            // The update prompt opens in a new DialogWindow at the same time as the
            // email-confirmation window.
            ShowUpdateMessage();
            int userId;
            // A non-numeric stored user id skips email confirmation, leaving only the update
            // prompt.
            if (int.TryParse(userData_.userId, out userId))
            {
                sessionManager_.SetSesstionUser(userId, userData_.sesstionId, false);
                if (inGameAuthManager_ == null)
                {
                    inGameAuthManager_ = new InGameAuthManager();
                }
                inGameAuthManager_.EmailConfirm();
            }
        }

        private void ShowUpdateMessage()
        {
            dialogWindow_ = new DialogWindow();
            if (CompileConstants.ANDROID)
            {
                string message = Localisations.vocabulary["Obsolete_Version_Android"];
                // The OK button opens the platform page and leaves the prompt open, since the
                // handler replaces Hide.
                dialogWindow_.ShowMessage(() => { this.OpenURL(ContentManager.PlatformUrl); }, message);
            }
            else if (!CompileConstants.MOBILE)
            {
                string message = Localisations.vocabulary["Obsolete_Version_Standalone"];
                dialogWindow_.ShowMessage(this.Quit, message);
            }
        }

        private void HandleError(object sender, ErrorEventArguments e)
        {
            this.dialogueManager_.HandleError(e.ErrorCode, e.Message);
        }

        private void OpenURL(string url)
        {
            UnityEngine.Application.OpenURL(url);
        }

        private void Quit()
        {
            UnityEngine.Application.Quit();
        }

        public override void Dispose()
        {
            this.httpService_.UnhandledError -= this.HandleError;
            // On the obsolete path these were never subscribed; removing an unsubscribed handler
            // does nothing.
            this.sessionManager_.InternetConnectionCheckingCompleted -= this.HandleInternetConnectionCheckingCompleted;
            this.sessionManager_.SessionCheckingCompleted -= this.HandleSessionCheckingCompleted;
        }

        private void HandleInternetConnectionCheckingCompleted()
        {
            if (!this.sessionManager_.hasInternetConnection)
            {
                // OK reloads this state, so the whole check starts over.
                this.loadingScreenManager_.ShowMessage(Localisations.vocabulary["Error_No_Internet_Connection"], this.Restart);
            }
        }

        private void HandleSessionCheckingCompleted()
        {
            if (this.sessionManager_.hasSession)
            {
                GameStateSwitcher.LoadGameStateAsync(GameStateType.InitSession);
            }
            else
            {
                if (userData_.guestUser)
                {
                    // A guest session can't be rebuilt from a login, so it is reported as an error
                    // and no state is loaded here.
                    SingletonManager.Get<DialogueManager>().HandleError(TelnoFen.Server.Input.ErrorCode.GuestSessionRestore);
                }
                else
                {
                    // Clearing also sets hasSession false and re-arms the login fallback for the
                    // next restore.
                    this.sessionManager_.ClearSesstion();
                    GameStateSwitcher.LoadGameStateAsync(GameStateType.MainMenu);
                }
            }
        }

        private void Restart()
        {
            GameStateSwitcher.LoadGameStateAsync(GameStateType.LoadSession);
        }
    }
}
