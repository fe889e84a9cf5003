/*
 * Game state that, once a session exists, asks the server for a PVP check and routes on the
 * answer: a pending PVP instance loads the common island, anything else sends the player home.
 * Init subscribes to the reply and shows the splash with its loading indicator, OnDataLoaded sends
 * the request, and Dispose unsubscribes.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network.Server;
using Interlace.Amf;
using System;

namespace TelnoFen.MagicCraft.GameStates
{
    public class InitSessionGameState : GameState
    {
        protected Network.Server.Server server;
        protected PVPInstancesManager pvpInstancesManager;
        private TimeManager timeManager_;
        private LoadingScreenManager loadingScreenManager_;

        public override void Init()
        {
            SingletonManager.Get(out this.server);
            SingletonManager.Get(out pvpInstancesManager);

            SingletonManager.Get(out loadingScreenManager_);

            SingletonManager.Get(out timeManager_);

            loadingScreenManager_.ShowSplashScreen(true);
            server.PVPCheckReceived += OnPVPCheck;
        }

        public override void OnDataLoaded()
        {
            server.SendPVPCheck();
        }

        private void OnPVPCheck(object sender, AmfObjectEventArgs e)
        {
            int status;
            AmfHelper.TryGet(e.amfObject, "status", out status);

            // Only status 0 with a pvp_info object reaches the island; any other status, or a
            // missing pvp_info, falls through to GoHome.
            if (status == 0)
            {              
                AmfObject common;
                if (AmfHelper.TryGet(e.amfObject, "common", out common))
                {
                    // The server clock is recorded only when the reply has a common object.
                    timeManager_.SetStartTime(Convert.ToInt32(common.Properties["server_time"]));
                }

                AmfObject pvpInfoContainer;
                if (AmfHelper.TryGet(e.amfObject, "pvp_info", out pvpInfoContainer))
                {
                    PVPInstanceModel pvpInstanceModel = PVPInstancesManager.GetPVPInstanceFromAmf(pvpInfoContainer);
                    pvpInstancesManager.SetNextPVP(pvpInstanceModel);
                    GameStateSwitcher.LoadGameStateAsync(GameStateType.CommonIsland);
                    // Returns so the island load isn't followed by GoHome.
                    return;
                }
            }

            pvpInstancesManager.GoHome();
        }

        public override void Dispose()
        {
            server.PVPCheckReceived -= OnPVPCheck;
            base.Dispose();
        }
    }
}
