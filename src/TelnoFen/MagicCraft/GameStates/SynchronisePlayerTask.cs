/*
 * Sends the "sync" command and copies the response into client singletons. The server time goes to
 * TimeManager, slots and storage to SlotManager, loot and buildings are rebuilt, and the admin
 * flag and app-rating state are set. The response handler applies these sections in a fixed order
 * and then calls Complete.
 */
namespace TelnoFen.MagicCraft.GameStates
{
    using TelnoFen.Infrastructure;
    using TelnoFen.MagicCraft.Infrastructure;
    using TelnoFen.MagicCraft.Logic;
    using TelnoFen.MagicCraft.Managers;
    using TelnoFen.MagicCraft.Models;
    using TelnoFen.VoxelEngine;
    using Interlace.Amf;

    using System;
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Synchronises player's data with server
    /// </summary>
    public class SynchronisePlayerTask : ProgressableTask
    {
        private HttpService httpService_;
        private SlotManager slotManager_;
        private BuildingsManager buildingsManager_;
        private TimeManager timeManager_;
        private RateManager rateManager_;

        public SynchronisePlayerTask()
        {
        }

        public override void Start()
        {
            // Managers are fetched when the task starts, not in the constructor, so they only need
            // to be registered by then.
            SingletonManager.Get(out httpService_);
            SingletonManager.Get(out slotManager_);
            SingletonManager.Get(out buildingsManager_);
            SingletonManager.Get(out timeManager_);
            SingletonManager.Get(out rateManager_);

            var task = httpService_.Send("sync");
            task.Completed += HandleServerResponse;
            task.Progressed += (object s, ProgressEventArguments a) =>
            {
                ReportProgress(a.Progress);
            };
        }

        private void HandleServerResponse(object sender, EventArgs e)
        {
            var task = (HttpCommandTask)sender;

            var player         = (AmfObject)task.responseAmf.Properties["player"];
            var common         = (AmfObject)task.responseAmf.Properties["common"];
            var slotsAmf       = (AmfArray)player.Properties["slots"];
            var storageAmf     = (AmfArray)player.Properties["storage"];
            var lootAmf        = (AmfArray)player.Properties["loot"];
            var buildingsAmf   = (AmfArray)player.Properties["buildings"];
            var mainAmf        = (AmfArray)player.Properties["main"];
            var ratingAmf      = (AmfArray)player.Properties["app_rating"];

            SetTime(common);

            // Slots and storage are both filled into the same slotManager_.slots collection; how
            // the entries are told apart is left to SlotLogic.
            SlotLogic.FillPlayerSlots(slotsAmf,   slotManager_.slots); 
            SlotLogic.FillPlayerSlots(storageAmf, slotManager_.slots);

            FillLoot(lootAmf);
            FillBuildings(buildingsAmf);
            
            SetMainData(mainAmf);
            
            SetRating(ratingAmf);

            Complete();
        }
        
        private void SetTime(AmfObject amf)
        {
            // Convert.ToInt32 accepts any numeric boxed type here, unlike the direct (int) casts
            // used for other fields.
            timeManager_.SetStartTime(Convert.ToInt32(amf.Properties["server_time"]));
        }

        private void FillLoot(AmfArray lootAmf)
        {
            // The loot list is replaced on each sync rather than merged.
            slotManager_.loot = new List<LootItem>();

            foreach (AmfObject itemAmf in lootAmf.DenseElements)
            {
                int id = (int)itemAmf.Properties["loot_id"];
                // The id is narrowed without a check, so 70000 would become block 4464.
                ushort blockId = (ushort)(int)itemAmf.Properties["artikul_id"];
                int count = (int)itemAmf.Properties["cnt"];
                float x = Convert.ToSingle(itemAmf.Properties["x"]);
                float y = Convert.ToSingle(itemAmf.Properties["y"]);
                float z = Convert.ToSingle(itemAmf.Properties["z"]);

                var position = new Vector3(x, y, z);
                var lootItem = new LootItem(blockId, position, id);
                lootItem.count = count;
                slotManager_.loot.Add(lootItem);
            }
        }

        private void FillBuildings(AmfArray buildingsAmf)
        {
            // The dictionary is replaced and keyed by BuildingRef, so a later entry with the same
            // ref overwrites an earlier one. Sync runs only once the whole dictionary is filled.
            buildingsManager_.buildings = new Dictionary<string, BuildingModel>();

            foreach (AmfObject buildingAmf in buildingsAmf.DenseElements)
            {
                string ref_id = buildingAmf.Properties["ref_id"].ToString();
                var id = (int)buildingAmf.Properties["building_id"];
                var x  = (int)buildingAmf.Properties["x"];
                var y  = (int)buildingAmf.Properties["y"];
                var z  = (int)buildingAmf.Properties["z"];

                var building = new BuildingModel(ref_id, id, x, y, z);

                buildingsManager_.buildings[building.BuildingRef] = building;
            }
           
            buildingsManager_.Sync();
        }

        private void SetMainData(AmfArray mainAmf)
        {
            foreach (AmfObject data in mainAmf.DenseElements)
            {
                // The spawn position is reset to zero for every element of "main"; nothing here
                // sets any other value.
                slotManager_.playerSpawnPosition = Vector3.zero;

                if (data.Properties.ContainsKey("flags"))
                {
                    // Only the low eight bits of flags reach GetBit, which is called with index 0.
                    // When "flags" is absent, isAdmin keeps its previous value.
                    int flags = (int)data.Properties["flags"];
                    
                    slotManager_.isAdmin = VoxelMath.GetBit((byte)flags, 0);
                }
            }
        }

        private void SetRating(AmfArray ratingAmf)
        {
            // Once the rating data has loaded, later syncs leave all rating fields untouched.
            if (rateManager_.loaded)
            {
                return;
            }

            // Null or empty data disables the prompt but leaves loaded false, so the next sync
            // reads the data again.
            if (ratingAmf == null || ratingAmf.DenseElements.Count == 0)
            {
                rateManager_.disabled = true;
                return;
            }

            // Only the first element is read.
            AmfObject data = (AmfObject)ratingAmf.DenseElements[0];
            rateManager_.reward_time = Convert.ToInt32(data.Properties["reward_time"]);
            rateManager_.refusal_time = Convert.ToInt32(data.Properties["refusal_time"]);
            rateManager_.refusal_cnt = Convert.ToInt32(data.Properties["refusal_cnt"]);
            rateManager_.rating = Convert.ToInt32(data.Properties["rating"]);

            // Any one condition disables the prompt: for example, reward_time 0, rating 0 and
            // refusal_cnt 1 does. Nothing here sets disabled back to false.
            if (rateManager_.reward_time != 0 || rateManager_.rating > 0 || rateManager_.refusal_cnt > 0)
            {
                rateManager_.disabled = true;
            }
            rateManager_.loaded = true;

            Log.Temp(string.Format("rating_time {0}\nrefusal_time {1}\nrefusal_cnt {2}\nrating {3}\ndisabled {4}\nloaded {5}", rateManager_.reward_time, rateManager_.refusal_time, rateManager_.refusal_cnt,
                rateManager_.rating, rateManager_.disabled, rateManager_.loaded));
        }
    }
}
