using System;
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.GameStates
{
    /// <summary>
    /// Shows the loading screen while the observed queue works: the splash with the loading
    /// indicator, or for a new (guest) character the tutorial, the description under it and the
    /// progress in percent after it. Hiding it is left to whoever finishes the loading
    /// (LoadingScreenManager.CanHideLoadingScreen).
    /// </summary>
    public class Preloader
    {
        private readonly LoadingScreenManager loadingScreenManager_;
        private readonly QueueObserver observer_;
        private readonly string description_;

        public Preloader(QueueObserver observer, string description, bool showTutorial)
        {
            SingletonManager.Get(out loadingScreenManager_);
            observer_ = observer;
            description_ = description;
            if (showTutorial)
                loadingScreenManager_.ShowTutorialScreen(description);
            else
                loadingScreenManager_.ShowSplashScreen(true, description);
            observer_.Progressed += HandleProgressed;
            observer_.Completed += HandleCompleted;
        }

        private void HandleProgressed(object sender, ProgressEventArguments e)
        {
            loadingScreenManager_.SplashScreen.description.text = string.Format("{0} {1}%", description_, (int)(e.Progress * 100)).Trim();
        }

        private void HandleCompleted(object sender, EventArgs e)
        {
            observer_.Progressed -= HandleProgressed;
            observer_.Completed -= HandleCompleted;
            loadingScreenManager_.SplashScreen.description.text = description_;
        }
    }
}
