using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.VoxelEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// The offline sandbox: the home island's map with no server behind it, in creative mode (set
    /// by VoxelEnviroment for this state). Nothing limits where blocks change, and the panel's
    /// empty slots get the blocks of the content, never used up.
    /// </summary>
    public class SandboxGameState : GameState
    {
        private LoadingScreenManager loadingScreenManager_;

        public override void Init()
        {
            SingletonManager.Get(out loadingScreenManager_);
            loadingScreenManager_.ShowSplashScreen(true);
        }

        public override void OnDataLoaded()
        {
            QueueManager queueManager;
            PlayerManager playerManager;
            VoxelEnviroment voxelEnviroment;
            VoxelSandbox voxelSandbox;
            SingletonManager.Get(out queueManager);
            SingletonManager.Get(out playerManager);
            SingletonManager.Get(out voxelEnviroment);
            SingletonManager.Get(out voxelSandbox);

            FillPanel(SingletonManager.Get<SlotManager>().slots[SlotLogic.Panel]);

            voxelSandbox.LoadIsland(new Island(ContentMap.Islands[1].GetFullClientMapPath()), true);
            voxelSandbox.AddGraphics();
            voxelSandbox.AddInteraction();

            queueManager.AddTask(playerManager.StartPlayerController);
            queueManager.AddTask(voxelEnviroment.LoadInitialChunksTask);
            queueManager.AddTask(voxelSandbox.Start);
            queueManager.AddTask(voxelSandbox.BuildUI);
            queueManager.AddTask(loadingScreenManager_.CanHideLoadingScreen);
        }

        /// <summary>
        /// Empty panel slots get the block items in id order, a full stack each.
        /// </summary>
        private static void FillPanel(List<SlotModel> panel)
        {
            var blocks = new List<ArtikulsEntries>();
            foreach (ArtikulsEntries artikul in ContentMap.Artikuls.Values)
                if (artikul.voxel_id != 0)
                    blocks.Add(artikul);
            blocks.Sort((a, b) => a.id.CompareTo(b.id));
            int next = 0;
            foreach (SlotModel slot in panel)
            {
                if (slot.IsEmpty && next < blocks.Count)
                {
                    slot.artikul = (ushort)blocks[next++].id;
                    slot.count = SlotLogic.GetStackSize(slot.artikul);
                }
            }
        }
    }
}
