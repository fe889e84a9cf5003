using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.ShapeEngine;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen
{
    /// <summary>
    /// The island as the player meets it, put together in order: LoadIsland (the map and the
    /// island's objects), AddGraphics (chunks get views), AddInteraction (digging, building and
    /// clicks routed from the input), Start (streaming and interaction run), BuildUI (the HUD and
    /// windows). The hand follows the selected panel slot.
    /// </summary>
    public class VoxelSandbox : Singleton
    {
        private VoxelManager voxelManager_;
        private VoxelEnviroment voxelEnviroment_;
        private ShapeManager shapeManager_;
        private SlotManager slotManager_;
        private RateManager rateManager_;
        private InputObserver inputObserver_;
        private GameObject graphicsRoot_;
        private bool started_;

        public Island CurrentIsland { get; private set; }

        public VoxelInteraction VoxelInteraction { get; private set; }

        public PlayerWindowsManager PlayerWindowsManager { get; private set; }

        public override void Init()
        {
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out voxelEnviroment_);
            SingletonManager.TryGet(out shapeManager_);
            SingletonManager.TryGet(out slotManager_);
            SingletonManager.TryGet(out rateManager_);
        }

        public void LoadIsland(Island island, bool useDefaultHosting)
        {
            CurrentIsland = island;
            voxelEnviroment_.LoadMap(island, useDefaultHosting);
            if (shapeManager_ != null)
                shapeManager_.LoadShapes(island);
        }

        /// <summary>
        /// Chunks are meshed and shown under one root object from now on.
        /// </summary>
        public void AddGraphics()
        {
            graphicsRoot_ = new GameObject("Voxels");
            voxelManager_.Settings.parent = graphicsRoot_;
            voxelManager_.Settings.renderGraphics = true;
        }

        /// <summary>
        /// Builds the voxel interaction for the current island and routes the input to it: a click
        /// goes to shapes, actors, voxels, then combat; a hold digs; a right click inspects.
        /// </summary>
        public void AddInteraction()
        {
            VoxelInteraction = new VoxelInteraction(CurrentIsland, voxelManager_);
            VoxelInteraction.creativeMode = voxelManager_.Settings.creativeMode;
            inputObserver_ = new InputObserver();
            inputObserver_.VoxelInteraction = VoxelInteraction;
            inputObserver_.ShapeInteractiion = new ShapeInteraction();
            inputObserver_.ActorsInteraction = new ActorsInteraction();
            if (slotManager_ != null)
                slotManager_.ActiveSlotChanged += HandleActiveSlotChanged;
        }

        public void Start()
        {
            voxelEnviroment_.Start();
            VoxelInteraction.Start();
            started_ = true;
            UpdateSlot();
        }

        public void BuildUI()
        {
            PlayerWindowsManager = new PlayerWindowsManager();
        }

        /// <summary>
        /// The hand takes the selected panel slot's item (none for an empty or no slot).
        /// </summary>
        public void UpdateSlot()
        {
            if (!started_)
                return;
            ushort artikul = slotManager_ != null && slotManager_.SelectedSlot != null ? slotManager_.SelectedSlot.artikul : (ushort)0;
            VoxelInteraction.HandArticulId = artikul;
            VoxelInteraction.handController.UpdateHandItem(artikul);
        }

        /// <summary>
        /// Asks for a rating on a later visit home, once the server's rating state is known and
        /// nothing (a rating, a reward, a refusal) has closed the question.
        /// </summary>
        public void TryShowRateMeWindow()
        {
            if (rateManager_ == null)
                return;
            if (rateManager_.firstInPrivate)
            {
                rateManager_.firstInPrivate = false;
                return;
            }
            if (rateManager_.loaded && !rateManager_.disabled && PlayerWindowsManager != null)
                PlayerWindowsManager.ShowRateWindow();
        }

        public override void Dispose()
        {
            if (slotManager_ != null)
                slotManager_.ActiveSlotChanged -= HandleActiveSlotChanged;
            if (PlayerWindowsManager != null)
            {
                PlayerWindowsManager.Clear();
                PlayerWindowsManager = null;
            }
            if (VoxelInteraction != null)
                VoxelInteraction.Dispose();
            started_ = false;
        }

        private void HandleActiveSlotChanged(object sender, MessageEventArguments e)
        {
            UpdateSlot();
        }
    }
}
