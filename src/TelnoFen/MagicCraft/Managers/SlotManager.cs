using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;
using UnityEngine;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// The player's slots ('p' panel, 'b' backpack, 's' storage), the selected panel slot and the
    /// loot of the island. Every change the player makes goes through here and is reported: moves
    /// and swaps between slots, items put into or taken out of a craft grid (CraftSlotModel cells),
    /// and items dropped to loot. The views redraw on OnSlotsViewUpdated.
    /// </summary>
    public class SlotManager : Singleton
    {
        public Dictionary<char, List<SlotModel>> slots = new Dictionary<char, List<SlotModel>>();
        public List<LootItem> loot = new List<LootItem>();
        public Vector3 playerSpawnPosition;
        public Vector3 playerSpawnRotation;
        public bool isAdmin;
        public SlotModel SelectedSlot;

        public event EventHandler<MessageEventArguments> ActiveSlotChanged;
        public event EventHandler<UpdatePlayerPanelSlotArgs> OnUpdatePlayerPanelSlot;
        public event EventHandler OnSlotsViewUpdated;
        public event EventHandler<SlotSwapArgs> SlotContentsSwapped;
        public event EventHandler<SlotMoveArgs> SlotContentsMoved;
        public event EventHandler<CraftSlotAddRemoveArgs> CraftSlotAdded;
        public event EventHandler<CraftSlotAddRemoveArgs> CraftSlotDeleted;
        public event EventHandler<DropItemToLootArgs> OnDropItemToLoot;

        /// <summary>
        /// The groups are sized from the content, so they are made once it is loaded.
        /// </summary>
        public override void OnDataLoaded()
        {
            SlotLogic.InitSlots(slots, true, false);
        }

        public void UpdateSlotsView()
        {
            if (OnSlotsViewUpdated != null)
                OnSlotsViewUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// A panel slot is redrawn alone; any other slot redraws every view.
        /// </summary>
        public void UpdatePlayerPanelSlot(SlotModel slot)
        {
            if (slot.name == null || slot.name[0] != SlotLogic.Panel)
            {
                UpdateSlotsView();
            }
            else if (OnUpdatePlayerPanelSlot != null)
            {
                OnUpdatePlayerPanelSlot(this, new UpdatePlayerPanelSlotArgs(slot));
            }
        }

        /// <summary>
        /// The message is the title of the selected slot's artikul, empty for an empty slot.
        /// </summary>
        public void SelectSlot(SlotModel slot)
        {
            SelectedSlot = slot;
            ArtikulsEntries artikul;
            string message = !slot.IsEmpty && ContentMap.Artikuls.TryGetValue(slot.artikul, out artikul) ? artikul.title : string.Empty;
            if (ActiveSlotChanged != null)
                ActiveSlotChanged(this, new MessageEventArguments(message));
        }

        public void SwapSlotsContents(SlotModel from, SlotModel to)
        {
            SlotLogic.SwapSlots(from, to);
            var cell = from as CraftSlotModel ?? to as CraftSlotModel;
            if (cell == null)
            {
                if (SlotContentsSwapped != null)
                    SlotContentsSwapped(this, new SlotSwapArgs { SlotFrom = from.name, SlotTo = to.name });
            }
            else if (!(from is CraftSlotModel && to is CraftSlotModel))
            {
                // The slot's former items went into the cell, and then the cell's into the slot.
                var slot = cell == from ? to : from;
                ReportCraft(CraftSlotAdded, slot.name, cell, cell.buildingRef);
                ReportCraft(CraftSlotDeleted, slot.name, slot, cell.buildingRef);
            }
            UpdateSlotsView();
        }

        /// <summary>
        /// Moves as many of count as SlotLogic accepts; anything but a move changes nothing.
        /// </summary>
        public void MoveSlotContents(SlotModel from, SlotModel to, int count)
        {
            int accepted;
            if (SlotLogic.CanMoveSwapSlot(from, to, count, out accepted) != MoveSwapError.Move)
            {
                return;
            }
            ushort artikul = from.artikul;
            SlotLogic.MoveSlots(from, to, accepted);
            var fromCell = from as CraftSlotModel;
            var toCell = to as CraftSlotModel;
            var moved = new SlotModel { artikul = artikul, count = accepted };
            if (fromCell == null && toCell == null)
            {
                if (SlotContentsMoved != null)
                    SlotContentsMoved(this, new SlotMoveArgs { SlotFrom = from.name, SlotTo = to.name, Artikul = artikul, Count = accepted });
            }
            else if (fromCell == null)
            {
                ReportCraft(CraftSlotAdded, from.name, moved, toCell.buildingRef);
            }
            else if (toCell == null)
            {
                ReportCraft(CraftSlotDeleted, to.name, moved, fromCell.buildingRef);
            }
            UpdateSlotsView();
        }

        private void ReportCraft(EventHandler<CraftSlotAddRemoveArgs> handler, string slotName, SlotModel items, string buildingRef)
        {
            if (handler != null && !items.IsEmpty)
                handler(this, new CraftSlotAddRemoveArgs { Slot = slotName, Artikul = items.artikul, Count = items.count, BuildingRef = buildingRef });
        }

        /// <summary>
        /// Empties the slot and reports its items as dropped in front of the player, from the slot
        /// or, for a craft cell, from its building's grid.
        /// </summary>
        public void DropSlotToLoot(SlotModel slot, bool isCraftSlot)
        {
            if (slot == null || slot.IsEmpty)
            {
                return;
            }
            var cell = slot as CraftSlotModel;
            var args = new DropItemToLootArgs
            {
                ArticulId = slot.artikul,
                Count = slot.count,
                FromRef = isCraftSlot && cell != null ? cell.buildingRef : slot.name,
                IsDropFromPlayer = true,
                IsDropFromCraft = isCraftSlot,
            };
            slot.artikul = 0;
            slot.count = 0;
            if (OnDropItemToLoot != null)
                OnDropItemToLoot(this, args);
            UpdateSlotsView();
        }

        /// <summary>
        /// Finds where count of artikul can go in group first, then in group second: a stack of it
        /// with room for all of count, else an empty slot.
        /// </summary>
        public bool GetFirstAvalibleSlot(char first, char second, ushort artikul, int count, out SlotModel slot)
        {
            int stack = SlotLogic.GetStackSize(artikul);
            char[] groups = { first, second };
            foreach (bool stacking in new[] { true, false })
            {
                foreach (char key in groups)
                {
                    foreach (var candidate in slots[key])
                    {
                        if (stacking ? !candidate.IsEmpty && candidate.artikul == artikul && candidate.count + count <= stack : candidate.IsEmpty)
                        {
                            slot = candidate;
                            return true;
                        }
                    }
                }
            }
            slot = null;
            return false;
        }
    }
}
