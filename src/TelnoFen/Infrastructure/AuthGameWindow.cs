/*
 * Base for authentication windows run as tasks. The constructor fetches the shared managers from
 * SingletonManager and loads the auth prefab holder. A subclass builds its UI in Start and calls
 * ReportCompleted to raise Completed when it is done. Open shows the window through
 * WindowsManager. SendErrorMessage puts a message on the loading screen, whose OK either just
 * dismisses it or, for fatal errors, restarts into the Enter game state.
 */
namespace TelnoFen.Infrastructure
{
    public abstract class AuthGameWindow : TelnoFen.MagicCraft.GameWindow, ITask
    {
        protected PrefabsManager prefabsManager;
        protected TelnoFen.MagicCraft.SessionManager sessionManager;
        protected TelnoFen.MagicCraft.HttpService httpService;
        
        protected LoadingScreenManager _loadingScreenManager;

        private WindowsManager windowsManager_;

        public AuthGameWindow()
            : base(true, true)
        {
            SingletonManager.Get(out _loadingScreenManager);
            SingletonManager.Get(out prefabsManager);
            SingletonManager.Get(out httpService);
            SingletonManager.Get(out sessionManager);
            SingletonManager.Get(out windowsManager_);

            prefabsManager.Load(PrefabHolders.NGuiAuthPrefabHolder);
        }

        public event System.EventHandler<System.EventArgs> Completed;

        public abstract void Start();

        protected void ReportCompleted()
        {
            Completed(this, null);
        }

        protected void Open()
        {
            // Only a hidden window is passed to ToggleWindow, so repeated Open calls do nothing
            // once it is visible.
            if (!this.Visible)
            {
                windowsManager_.ToggleWindow(this);
            }
        }

        protected void SendErrorMessage(string errorMessage, bool fatal)
        {
            EventDelegate.Callback okCallback = fatal ? new EventDelegate.Callback(Restart) : null;
            _loadingScreenManager.ShowMessage(errorMessage, okCallback, "ok");
        }

        public void Restart()
        {
            TelnoFen.MagicCraft.GameStates.GameStateSwitcher.LoadGameStateAsync(TelnoFen.MagicCraft.GameStates.GameStateType.Enter);
        }
    }
}
