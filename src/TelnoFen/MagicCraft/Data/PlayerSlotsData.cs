/*
 * Holds a player's inventory slots grouped under char keys, built from the player's AMF object,
 * and applies swap, move, add and remove requests addressed by slot code. Each operation resolves
 * slots through SlotLogic and returns false when a code matches no slot. Whether counts and items
 * fit is decided by SlotLogic, and this class only acts on its verdict.
 */
using System.Collections.Generic;
using Interlace.Amf;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Data
{
	public class PlayerSlotsData
	{
		public readonly Dictionary<char, List<SlotModel>> slots = new Dictionary<char, List<SlotModel>>();

		public PlayerSlotsData(AmfObject playerAmf)
		{
			// InitSlots must run first so the groups exist before FillPlayerSlots writes the AMF
			// "slots" array into them.
			SlotLogic.InitSlots(slots, false, false);

			var slotsAmf = (AmfArray)playerAmf.Properties["slots"];
			SlotLogic.FillPlayerSlots(slotsAmf, slots);
		}

		public bool TrySwapSlots(string slotACode, string slotBCode)
		{
			var slotA = SlotLogic.GetSlotByCode(slots, slotACode);
			var slotB = SlotLogic.GetSlotByCode(slots, slotBCode);
			if (slotA == null || slotB == null) 
				return false;

			var count = slotA.count;
			// Asks to move A's whole stack. Move moves the accepted count, which may be smaller
			// than asked; Swap exchanges the two slots; any other result changes nothing.
			var result = SlotLogic.CanMoveSwapSlot(slotA, slotB, slotA.count, out count);

			if (result == MoveSwapError.Move)
			{
				SlotLogic.MoveSlots(slotA, slotB, count);
				return true;
			}
			if (result == MoveSwapError.Swap)
			{
				SlotLogic.SwapSlots(slotA, slotB);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Move(Separate) Slots
		/// </summary>
		public bool TryMoveSlots(string slotACode, string slotBCode, int count)
		{
			var slotA = SlotLogic.GetSlotByCode(slots, slotACode);
			var slotB = SlotLogic.GetSlotByCode(slots, slotBCode);
			if (slotA == null || slotB == null)
				return false;

			var acceptedCount = count; // Может быть разбито
			// Unlike TrySwapSlots, a Swap verdict counts as failure here, so a split never
			// exchanges slots.
			var result = SlotLogic.CanMoveSwapSlot(slotA, slotB, count, out acceptedCount);

			if (result == MoveSwapError.Move)
			{
				SlotLogic.MoveSlots(slotA, slotB, acceptedCount);
				return true;
			}

			return false;
		}

		public bool TryAddToSlot(string slotCode, ushort artikul, int count)
		{
			var slot = SlotLogic.GetSlotByCode(slots, slotCode);

			return slot != null && SlotLogic.TryAddToSlot(slot, artikul, count);
		}

		public bool TryRemoveFromSlot(string slotCode, ushort artikul, int count)
		{
			var slot = SlotLogic.GetSlotByCode(slots, slotCode);

			return slot != null && SlotLogic.TryRemoveFromSlot(slot, artikul, count);
		}
	}
}
