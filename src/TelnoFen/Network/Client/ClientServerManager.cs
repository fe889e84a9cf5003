/*
 * Connects the local voxel sandbox and the slot, craft and building managers to the game server.
 * The constructor gathers singletons, loads the island and subscribes to server and
 * voxel-interaction events; Activate then builds the UI and subscribes to slot and craft events,
 * and Dispose removes both sets. Local events become server Send calls, while server events
 * (player data sync, spawned loot, errors) update slots, loot, the timer and the voxel map. A
 * resume from pause or a popup click can send the game back to the Enter state.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network.Server;
using TelnoFen.VoxelEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TelnoFen.Network.Client
{
    public class ClientServerManager
    {
        public VoxelSandbox voxelSandbox;

        private bool activated_ = false;
        private BuildingsManager buildingsManager_;
        private CameraManager cameraManager_;
        private CraftManager craftManager_;
        private UnityEvent unityEvent_;
        private HttpService httpService_;
        private Island currentIsland_;

        private MagicCraft.Network.Server.Server server_;
        private SlotManager slotManager_;

        /// <summary>
        /// VoxelInteraction is touched only after the island is loaded and AddInteraction has run;
        /// every subscription made here is undone in Dispose.
        /// </summary>
        public ClientServerManager(Island island)
        {
            SingletonManager.Get(out _loadingScreenManager);

            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out server_);
            SingletonManager.Get(out slotManager_);
            SingletonManager.Get(out craftManager_);
            SingletonManager.Get(out buildingsManager_);
            SingletonManager.Get(out cameraManager_);
            SingletonManager.Get(out voxelSandbox);
            SingletonManager.Get(out timeManager_);

            SingletonManager.Get(out httpService_);
            SingletonManager.Get(out unityEvent_);

            unityEvent_.Subscribe(UnityEventType.ApplicationPause, OnPause);

            server_.UnhandledError += HandleServerError;
            server_.SpawnLoot += HandleSpawnLoot;
            server_.PlayerDataSync += HandlePlayerDataSync;

            currentIsland_ = island;

            // End time stays 0 until HandlePlayerDataSync sets it from the island lifetime.
            timeManager_.SetEndTime(0);

            voxelSandbox.LoadIsland(currentIsland_, true);
            voxelSandbox.AddGraphics();
            voxelSandbox.AddInteraction();
            voxelSandbox.VoxelInteraction.VoxelValueChanged += HandleVoxelValueChanged;
            voxelSandbox.VoxelInteraction.VoxelDestroyed += SendVoxelDestroyed;
            voxelSandbox.VoxelInteraction.InteractiveVoxelClicked += HandleInteractiveVoxelClicked;
            voxelSandbox.VoxelInteraction.InteractiveVoxelAdded += HandleInteractiveVoxelAdded;
            voxelSandbox.VoxelInteraction.InteractiveVoxelRemoved += HandleInteractiveVoxelRemoved;
            voxelSandbox.VoxelInteraction.LootManager.LootStatusChanged += HandleLootStatusChanged;
            voxelSandbox.VoxelInteraction.HandItemChanged += HandleHandItemChanged;
            
            // Zero spawn position and rotation until the server sync provides real ones.
            SetSpawnPosition(Vector3.zero, Vector3.zero);
        }
        public event EventHandler<System.EventArgs> PlayerDataSynced;

        /// <summary>
        /// Acts only when the pause event arrives with the app no longer paused, i.e. on resume. On
        /// mobile with the splash screen still visible it restarts at once; otherwise it pings the
        /// server and restarts if the ping fails.
        /// </summary>
        private void OnPause()
        {
            if (!unityEvent_.Paused)
            {
                if (_loadingScreenManager.SplashScreen.widget.isVisible && CompileConstants.MOBILE)
                {
                    Restart();
                }
                else
                {
                    HttpCommandTask t = httpService_.Send("ping");
                    t.Completed += InstantPingComplites;
                }
            }
        }

        private void InstantPingComplites(object sender, System.EventArgs e)
        {
            HttpCommandTask htask = (HttpCommandTask)sender;
            if (!htask.success)
            {
                Log.Info("PING HttpCommandTask status: {0}. Restart!", htask.status);
                Restart();
            }
        }

        /// <summary>
        /// Second setup step: builds the sandbox UI and subscribes to slot and craft events.
        /// activated_ records this so Dispose removes these handlers only when they were added.
        /// </summary>
        public void Activate()
        {
            voxelSandbox.BuildUI();

            voxelSandbox.PlayerWindowsManager.MessagePopupButtonClicked += HandleMessagePopupButtonClicked;
            slotManager_.SlotContentsSwapped += SwapSlots;
            slotManager_.SlotContentsMoved += MoveSlots;
            slotManager_.CraftSlotAdded += CraftSlotAdd;
            slotManager_.CraftSlotDeleted += CraftSlotDelete;

            craftManager_.OnCraftGetResult += GetCraftResult;
            craftManager_.OnCraftDropItem += DropItemToLoot;
            slotManager_.OnDropItemToLoot += DropItemToLoot;

            slotManager_.UpdateSlotsView();

            activated_ = true;
            _loadingScreenManager.CanHideLoadingScreen();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions and, if Activate ran, those from Activate.
        /// </summary>
        public void Dispose()
        {
            unityEvent_.Unsubscribe(UnityEventType.ApplicationPause, OnPause);
            server_.UnhandledError -= HandleServerError;
            server_.SpawnLoot -= HandleSpawnLoot;
            server_.PlayerDataSync -= HandlePlayerDataSync;

            voxelSandbox.Dispose();

            voxelSandbox.VoxelInteraction.VoxelValueChanged -= HandleVoxelValueChanged;
            voxelSandbox.VoxelInteraction.VoxelDestroyed -= SendVoxelDestroyed;
            voxelSandbox.VoxelInteraction.InteractiveVoxelClicked -= HandleInteractiveVoxelClicked;
            voxelSandbox.VoxelInteraction.InteractiveVoxelAdded -= HandleInteractiveVoxelAdded;
            voxelSandbox.VoxelInteraction.InteractiveVoxelRemoved -= HandleInteractiveVoxelRemoved;
            voxelSandbox.VoxelInteraction.LootManager.LootStatusChanged -= HandleLootStatusChanged;
            voxelSandbox.VoxelInteraction.HandItemChanged -= HandleHandItemChanged;

            if (activated_)
            {
                slotManager_.SlotContentsSwapped -= SwapSlots;
                slotManager_.SlotContentsMoved -= MoveSlots;
                slotManager_.CraftSlotAdded -= CraftSlotAdd;
                slotManager_.CraftSlotDeleted -= CraftSlotDelete;

                craftManager_.OnCraftGetResult -= GetCraftResult;
                craftManager_.OnCraftDropItem -= DropItemToLoot;
                slotManager_.OnDropItemToLoot -= DropItemToLoot;
            }
        }

        public void SetSpawnPosition(Vector3 pos, Vector3 rot)
        {
            slotManager_.playerSpawnPosition = pos;
            slotManager_.playerSpawnRotation = rot;
        }



        public void StartVoxelSandbox()
        {
            voxelSandbox.Start();
        }

        private void CraftSlotAdd(object sender, CraftSlotAddRemoveArgs e)
        {
            server_.SendCraftItemAdd(e.Slot, e.Artikul, e.Count, e.BuildingRef);
        }

        private void CraftSlotDelete(object sender, CraftSlotAddRemoveArgs e)
        {
            server_.SendCraftItemDelete(e.Artikul, e.Count, e.Slot, e.BuildingRef);
        }

        private void DropItemToLoot(object sender, DropItemToLootArgs e)
        {
            Transform cameraTransform = cameraManager_.PlayerCamera.transform;
            // Drops from the player appear 3 units ahead along the camera's view; other drops use
            // the position carried by the event.
            Vector3 dropPosition = e.IsDropFromPlayer ? (cameraTransform.position + cameraTransform.forward * 3.0f) : e.Position;
            voxelSandbox.VoxelInteraction.LootManager.SpawnLoot(e.ArticulId, dropPosition, e.FromRef, null, e.Count, e.IsDropFromCraft, false);
        }

        private void GetCraftResult(object sender, CraftGetResultArgs e)
        {
            server_.SendCraftGetInstantResult(e.RecipeId, e.BuildingRef, e.ArticulId, e.Count, e.CraftCount, e.SlotId);
        }

        private void HandleHandItemChanged(object sender, VoxelEventArgs e)
        {
            server_.SendPlayerLookChanged(e.ArticulId);
        }

        private void HandleInteractiveVoxelAdded(object sender, InteractiveVoxelArgs e)
        {
            buildingsManager_.AddBuilding(e.BuildingRef, e.BuildingType, e.X, e.Y, e.Z);
        }

        private void HandleInteractiveVoxelClicked(object sender, InteractiveVoxelArgs e)
        {
            buildingsManager_.OpenBuilding(e.BuildingRef);
        }

        private void HandleInteractiveVoxelRemoved(object sender, InteractiveVoxelArgs e)
        {
            buildingsManager_.RemoveBuilding(e.BuildingRef, e.BuildingType);
        }

        private void HandleLootStatusChanged(object sender, LootEventArgs e)
        {
            LootItem loot = e.loot;
            // SpawnLoot picks the server message by where the loot came from, checked in order: a
            // destroyed voxel, a craft, a network spawn, otherwise a drop from the slot idFrom.
            switch (e.type)
            {
                case LootEventType.SpawnLoot:
                    if (loot.sourceVoxelGlobalKey != null)
                        server_.SendDestroyVoxelAndDropLoot(loot.sourceVoxelGlobalKey.Value, loot.articulId, loot.GameObject.transform.position, loot.Id);
                    else if (loot.spawnFromCraft)
                        server_.SendCraftItemDelete(loot.articulId, loot.count, loot.GameObject.transform.position, loot.Id, loot.idFrom);
                    else if (loot.spawnForUnet)
                        server_.SendCreateLoot(loot.articulId, loot.count, loot.GameObject.transform.position, loot.Id);
                    else
                        server_.SendDropLoot(loot.idFrom, loot.articulId, loot.count, loot.GameObject.transform.position, loot.Id);

                    break;
                case LootEventType.MoveLoot:
                    server_.SendMoveLoot(loot.articulId, loot.GameObject.transform.position, loot.Id);
                    break;
                case LootEventType.TakeLoot:
                    SlotModel slot;
                    // The server is told only when a panel or backpack slot accepted the items,
                    // and the local slot is already updated by then.
                    if (TryAddToPanelOrBackpack(e.loot.articulId, loot.count, out slot))
                    {
                        server_.SendTakeLootAndPutToSlot(loot.articulId, loot.Id, slot.name, loot.count);
                    }
                    break;
            }
        }

        private void HandleMessagePopupButtonClicked(object sender, System.EventArgs e)
        {
            GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
        }

        /// <summary>
        /// Applies the server snapshot: spawn point, each slot's contents, and a new loot list that
        /// replaces the old one before initial loot is spawned.
        /// </summary>
        private void HandlePlayerDataSync(object sender, PlayerDataSyncEventArgs e)
        {
            SetSpawnPosition(e.spawnPosition, e.spawnRotation);

            for (int i = 0; i < e.slots.Length; i++)
            {
                var slot = e.slots[i];
                SlotLogic.SetSlot(slotManager_.slots, slot.name, slot.artikul, slot.count);
            }
            slotManager_.loot = new List<LootItem>();
            for (int i = 0; i < e.loot.Length; i++)
            {
                PlayerLootItem loot = e.loot[i];
                slotManager_.loot.Add(new LootItem(loot.artikulId, loot.position, loot.lootId) { count = loot.count });
            }

            voxelSandbox.VoxelInteraction.LootManager.SpawnInitialLootItems();

            slotManager_.UpdateSlotsView();
            // A zero island lifetime leaves the end time unchanged; otherwise end = startTime +
            // lifetime, e.g. 1000 + 600 = 1600.
            if (currentIsland_.CommonIslandLifeTime != 0)
            {
                timeManager_.SetEndTime(e.startTime + currentIsland_.CommonIslandLifeTime);
            }

            // Raised last, after slots, loot and timer reflect the snapshot.
            if (PlayerDataSynced != null)
                PlayerDataSynced(this, new System.EventArgs());
        }

        private void HandleServerError(object sender, ErrorEventArguments e)
        {
            DialogueManager diaMngr;
            SingletonManager.Get(out diaMngr);
            // For info-class codes the voxel named in the message is marked with the error block
            // and voxel interaction is switched off; every error is then passed to the dialogue
            // manager.
            if (diaMngr.IsInfo(e.ErrorCode))
            {
                TryGetErrorVoxel(e.Message);
                voxelSandbox.VoxelInteraction.enabled = false;
            }
            diaMngr.HandleError(e.ErrorCode, string.Format("Server error {0}", e.Message));
        }

        private void HandleSpawnLoot(object sender, SpawnLootEventArgs e)
        {
            // Offsets the position by 0.5 on each axis, e.g. (3, 4, 5) becomes (3.5, 4.5, 5.5),
            // and spawns a single item.
            voxelSandbox.VoxelInteraction.LootManager.SpawnLoot(e.artikulId, e.position + Vector3.one * 0.5f, null, null, 1, false, true);
        }

        private void HandleVoxelValueChanged(object sender, VoxelEventArgs args)
        {
            // A nonzero value means a voxel was placed; removals arrive through SendVoxelDestroyed
            // instead.
            if (args.Voxel.Value != 0)
            {
                SlotModel slot = slotManager_.SelectedSlot;
                
                // The hand article is read before the slot changes, so the id sent is the placed
                // one even when the slot empties.
                ushort artikulId = voxelSandbox.VoxelInteraction.HandArticulId;

                slot.count -= 1;
                // An emptied slot is reset to article 0 and voxelSandbox.UpdateSlot is called
                // before the panel view is refreshed.
                if (slot.count == 0)
                {
                    slot.artikul = 0;
                    voxelSandbox.UpdateSlot();
                }
                slotManager_.UpdatePlayerPanelSlot(slot);

                server_.SendCreateVoxel(args.GlobalKey, artikulId, slot.name, args.Voxel.Rotation);
            }
        }

        private void MoveSlots(object sender, SlotMoveArgs e)
        {
            server_.SendMoveSlot(e.SlotFrom, e.SlotTo, e.Artikul, e.Count);
        }

        private LoadingScreenManager _loadingScreenManager;
        private TimeManager timeManager_;
        private VoxelManager voxelManager_;

        /// <summary>
        /// Reloads the Enter game state, the same step the message popup handler takes.
        /// </summary>
        private void Restart()
        {
            GameStateSwitcher.LoadGameStateAsync(GameStateType.Enter);
        }
        private void SendVoxelDestroyed(object sender, VoxelDestroyArgs e)
        {
            // Reports the destruction with value 0.
            server_.SendDestroyVoxel(e.GlobalKey, 0);
        }

        private void SwapSlots(object sender, SlotSwapArgs e)
        {
            server_.SendSwapSlot(e.SlotFrom, e.SlotTo);
        }

        private bool TryAddToPanelOrBackpack(ushort articulId, int count, out SlotModel slot)
        {
            // Panel is passed before Backpack to GetFirstAvalibleSlot; on success the items are
            // added to the found slot and its panel view refreshed.
            if (slotManager_.GetFirstAvalibleSlot(SlotLogic.Panel, SlotLogic.Backpack, articulId, count, out slot))
            {
                slot.artikul = articulId;
                slot.count += count;
                slotManager_.UpdatePlayerPanelSlot(slot);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parses "voxel X Y Z" from the error text, e.g. "voxel 12 3 40" gives key (12, 3, 40),
        /// converts it to a chunk index and an index inside that chunk, and writes the client's
        /// error block there.
        /// </summary>
        private void TryGetErrorVoxel(string message)
        {
            try
            {
                Regex rxEVoxel = new Regex(@"voxel (\d+) (\d+) (\d+)");
                var matchVoxel = rxEVoxel.Match(message);

                VoxelKey gWorldPos = new VoxelKey(
                    int.Parse(matchVoxel.Groups[1].Value),
                    int.Parse(matchVoxel.Groups[2].Value),
                    int.Parse(matchVoxel.Groups[3].Value));

                int chunkIndex;
                int localVoxelIndex;

                VoxelMath.GlobalKeyToIndex3D(gWorldPos, out chunkIndex, out localVoxelIndex);

                ushort errorVoxel = (ushort)ContentMap.ClientSettings.errorBlock;

                VoxelChunk chunk = voxelManager_.map[chunkIndex];
                chunk.SetVoxel(localVoxelIndex, errorVoxel, false, true);
            }
            catch
            {
                // With no match the empty group makes int.Parse throw, and that, like any other
                // failure above, ends in this log line.
                Log.Info("TryGetErrorVoxel from \"{0}\" failed", message);
            }
        }
    }
}
