using System;
using System.Collections.Generic;
using Interlace.Amf;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Logic
{
    /// <summary>
    /// The slot rules shared by the client and the server's bookkeeping. A slot code is its group
    /// key and index: "p0" is the first panel slot, "b3" the fourth backpack slot, "s0" the first
    /// storage slot. A stack holds at most the artikul's stack_size.
    /// </summary>
    public static class SlotLogic
    {
        public const char Panel = 'p';
        public const char Backpack = 'b';
        public const char Storage = 's';

        /// <summary>
        /// Creates the panel and backpack groups (and the storage group with withStorage), sized
        /// from ClientSettings. A group that exists is kept unless reset is set.
        /// </summary>
        public static void InitSlots(Dictionary<char, List<SlotModel>> slots, bool withStorage, bool reset)
        {
            var settings = ContentMap.ClientSettings;
            InitGroup(slots, Panel, settings.panelSize, reset);
            InitGroup(slots, Backpack, settings.backpackSize, reset);
            if (withStorage)
            {
                InitGroup(slots, Storage, settings.storageSize, reset);
            }
        }

        private static void InitGroup(Dictionary<char, List<SlotModel>> slots, char key, int size, bool reset)
        {
            if (slots.ContainsKey(key) && !reset)
            {
                return;
            }
            var group = new List<SlotModel>(size);
            for (int i = 0; i < size; i++)
            {
                group.Add(new SlotModel { name = key.ToString() + i, index = i });
            }
            slots[key] = group;
        }

        /// <summary>
        /// Writes the rows {slot, artikul_id, cnt} of a slots array into the named slots; slots the
        /// array does not name keep their contents, so it serves both a full set and changed slots.
        /// </summary>
        public static void FillPlayerSlots(AmfArray slotsAmf, Dictionary<char, List<SlotModel>> slots)
        {
            if (slotsAmf == null)
            {
                return;
            }
            foreach (object element in slotsAmf.DenseElements)
            {
                var row = element as AmfObject;
                string code;
                int artikul, count;
                if (AmfHelper.TryGet(row, "slot", out code))
                {
                    AmfHelper.TryGet(row, "artikul_id", out artikul);
                    AmfHelper.TryGet(row, "cnt", out count);
                    SetSlot(slots, code, (ushort)artikul, count);
                }
            }
        }

        public static SlotModel GetSlotByCode(Dictionary<char, List<SlotModel>> slots, string code)
        {
            List<SlotModel> group;
            int index;
            if (string.IsNullOrEmpty(code) || !slots.TryGetValue(code[0], out group)
                || !int.TryParse(code.Substring(1), out index) || index < 0 || index >= group.Count)
            {
                return null;
            }
            return group[index];
        }

        /// <summary>
        /// Sets a slot by code; a zero artikul or count empties it. An unknown code changes nothing.
        /// </summary>
        public static void SetSlot(Dictionary<char, List<SlotModel>> slots, string code, ushort artikul, int count)
        {
            var slot = GetSlotByCode(slots, code);
            if (slot == null)
            {
                Log.Warning("SlotLogic: no slot {0}", code);
                return;
            }
            bool empty = artikul == 0 || count <= 0;
            slot.artikul = empty ? (ushort)0 : artikul;
            slot.count = empty ? 0 : count;
        }

        public static int GetStackSize(ushort artikul)
        {
            ArtikulsEntries entry;
            return ContentMap.Artikuls.TryGetValue(artikul, out entry) ? Math.Max(1, entry.stack_size) : 1;
        }

        /// <summary>
        /// Judges putting count items of slot a into slot b. Move: into an empty slot, or onto the
        /// same artikul up to its stack size (accepted may then be less than count). Swap: a's whole
        /// stack onto an unlike artikul. Error: nothing to move, a bad count, the same slot, a full
        /// stack of the same artikul, or part of a stack onto an unlike artikul.
        /// </summary>
        public static MoveSwapError CanMoveSwapSlot(SlotModel a, SlotModel b, int count, out int accepted)
        {
            accepted = 0;
            if (a == b || a.IsEmpty || count <= 0 || count > a.count)
            {
                return MoveSwapError.Error;
            }
            if (b.IsEmpty)
            {
                accepted = count;
                return MoveSwapError.Move;
            }
            if (a.artikul != b.artikul)
            {
                return count == a.count ? MoveSwapError.Swap : MoveSwapError.Error;
            }
            accepted = Math.Min(count, GetStackSize(b.artikul) - b.count);
            return accepted > 0 ? MoveSwapError.Move : MoveSwapError.Error;
        }

        public static void MoveSlots(SlotModel a, SlotModel b, int count)
        {
            b.artikul = a.artikul;
            b.count += count;
            a.count -= count;
            if (a.count <= 0)
            {
                a.count = 0;
                a.artikul = 0;
            }
        }

        public static void SwapSlots(SlotModel a, SlotModel b)
        {
            ushort artikul = a.artikul;
            int count = a.count;
            a.artikul = b.artikul;
            a.count = b.count;
            b.artikul = artikul;
            b.count = count;
        }

        /// <summary>
        /// Adds to an empty slot or to a stack of the same artikul with room for all of count.
        /// </summary>
        public static bool TryAddToSlot(SlotModel slot, ushort artikul, int count)
        {
            if (artikul == 0 || count <= 0 || !slot.IsEmpty && slot.artikul != artikul
                || (slot.IsEmpty ? 0 : slot.count) + count > GetStackSize(artikul))
            {
                return false;
            }
            slot.count = (slot.IsEmpty ? 0 : slot.count) + count;
            slot.artikul = artikul;
            return true;
        }

        public static bool TryRemoveFromSlot(SlotModel slot, ushort artikul, int count)
        {
            if (slot.IsEmpty || slot.artikul != artikul || count <= 0 || count > slot.count)
            {
                return false;
            }
            slot.count -= count;
            if (slot.count == 0)
            {
                slot.artikul = 0;
            }
            return true;
        }

        /// <summary>
        /// Shows the artikul's title, or nothing for an empty slot or an unknown artikul.
        /// </summary>
        public static void UpdateDescriptionLabel(ushort artikul, UILabel label)
        {
            ArtikulsEntries entry;
            label.text = artikul != 0 && ContentMap.Artikuls.TryGetValue(artikul, out entry) ? entry.title : string.Empty;
        }
    }
}
