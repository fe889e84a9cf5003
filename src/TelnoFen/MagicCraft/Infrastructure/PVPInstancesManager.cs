using System;
using System.Collections.Generic;
using Interlace.Amf;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// The running PvP island copies, asked from the server ("pvp_instances"), and the way between
    /// islands: EnterPVP joins a copy ("pvp_enter") and loads the common island, GoHome loads the
    /// private island. The copy to play survives the state switch in NextPVP.
    /// </summary>
    public class PVPInstancesManager : Singleton
    {
        public static PVPInstanceModel NextPVP { get; private set; }

        public Dictionary<string, PVPInstanceModel> PVPInstances = new Dictionary<string, PVPInstanceModel>();

        public event EventHandler PVPInstancesReceived;

        private HttpService httpService_;

        public override void Init()
        {
            SingletonManager.Get(out httpService_);
        }

        public static PVPInstanceModel GetPVPInstanceFromAmf(AmfObject amf)
        {
            var model = new PVPInstanceModel();
            AmfHelper.TryGet(amf, "island_id", out model.islandId);
            AmfHelper.TryGet(amf, "fork_id", out model.forkId);
            AmfHelper.TryGet(amf, "players", out model.players);
            AmfHelper.TryGet(amf, "end_time", out model.endTime);
            AmfHelper.TryGet(amf, "forbid_time_left", out model.forbidTimeLeft);
            return model;
        }

        public void SetNextPVP(PVPInstanceModel instance)
        {
            NextPVP = instance;
        }

        /// <summary>
        /// Asks for the copies of islandId (-1: of every island); create asks the server to start a
        /// new copy when none is open.
        /// </summary>
        public void GetPVPInstances(int islandId, bool create)
        {
            var request = httpService_.BuildRequest("pvp_instances");
            request["island_id"] = islandId;
            request["create"] = create ? 1 : 0;
            httpService_.Send(request).Completed += HandleInstances;
        }

        private void HandleInstances(object sender, EventArgs e)
        {
            var task = (HttpCommandTask)sender;
            AmfArray instances;
            if (!task.success || !AmfHelper.TryGet(task.responseAmf, "instances", out instances))
            {
                return;
            }
            PVPInstances.Clear();
            foreach (object element in instances.DenseElements)
            {
                var instance = GetPVPInstanceFromAmf(element as AmfObject);
                PVPInstances[instance.forkId] = instance;
            }
            if (PVPInstancesReceived != null)
                PVPInstancesReceived(this, EventArgs.Empty);
        }

        public void EnterPVP(string forkId)
        {
            var request = httpService_.BuildRequest("pvp_enter");
            request["fork_id"] = forkId;
            httpService_.Send(request).Completed += HandleEnter;
        }

        private void HandleEnter(object sender, EventArgs e)
        {
            var task = (HttpCommandTask)sender;
            AmfObject info;
            if (task.success && AmfHelper.TryGet(task.responseAmf, AuthServerKeys.PVP_INFO, out info))
            {
                SetNextPVP(GetPVPInstanceFromAmf(info));
                GameStateSwitcher.LoadGameStateAsync(GameStateType.CommonIsland);
            }
        }

        public void GoHome()
        {
            NextPVP = null;
            GameStateSwitcher.LoadGameStateAsync(GameStateType.PrivateIsland);
        }
    }
}
