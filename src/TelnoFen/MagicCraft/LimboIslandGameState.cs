using System;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Between islands, behind the splash screen: asks for the running PvP copies (a new one is
    /// started when none is open) and joins the fullest one that may still be joined; with none,
    /// the player goes home. A refused request shows its error and the way on (DialogueManager).
    /// </summary>
    public class LimboIslandGameState : GameState
    {
        private PVPInstancesManager pvpInstancesManager_;
        private TimeManager timeManager_;

        public override void Init()
        {
            SingletonManager.Get(out pvpInstancesManager_);
            SingletonManager.Get(out timeManager_);
            SingletonManager.Get<LoadingScreenManager>().ShowSplashScreen(true);
            pvpInstancesManager_.PVPInstancesReceived += HandleInstancesReceived;
            SingletonManager.Get<HttpService>().UnhandledError += (sender, e) =>
                SingletonManager.Get<DialogueManager>().HandleError(e.ErrorCode, e.Message);
        }

        public override void OnDataLoaded()
        {
            pvpInstancesManager_.GetPVPInstances(-1, true);
        }

        private void HandleInstancesReceived(object sender, EventArgs e)
        {
            pvpInstancesManager_.PVPInstancesReceived -= HandleInstancesReceived;
            PVPInstanceModel best = null;
            foreach (PVPInstanceModel instance in pvpInstancesManager_.PVPInstances.Values)
            {
                bool open = instance.endTime == 0 || instance.endTime - timeManager_.CurrentTimestamp > instance.forbidTimeLeft;
                if (open && (best == null || instance.players > best.players))
                    best = instance;
            }
            if (best != null)
                pvpInstancesManager_.EnterPVP(best.forkId);
            else
                pvpInstancesManager_.GoHome();
        }

        public override void Dispose()
        {
            pvpInstancesManager_.PVPInstancesReceived -= HandleInstancesReceived;
        }
    }
}
