/*
 * Tracks dropped loot by loot id, each entry holding its article, count and world position.
 * AddLoot replaces any entry with the same id. MoveLoot and RemoveLoot act only when the stored
 * article matches, and RemoveLoot also needs the exact count, so a partial pickup leaves the entry
 * in place and returns false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.MagicCraft.Data
{
	public class PlayerLootItem
	{
		public int lootId;
		public ushort artikulId;
		public int count;
		public Vector3 position;
		public PlayerLootItem (int lootId, ushort artikulId, int count, Vector3 position)
		{
			this.lootId = lootId;
			this.artikulId = artikulId;
			this.position = position;
			this.count = count;
		}
	}

	public class PlayerLootData 
	{
		public Dictionary<int, PlayerLootItem> lootItems = new Dictionary<int, PlayerLootItem>();

		public void AddLoot(int lootId, ushort artikul, int count, Vector3 position)
		{
			lootItems[lootId] = new PlayerLootItem(lootId, artikul, count, position);
		}

		public void MoveLoot(int lootId, ushort artikul, Vector3 position)
		{
			PlayerLootItem loot;
			// An unknown id leaves loot null, which the check below turns into a silent no-op.
			lootItems.TryGetValue(lootId, out loot);
			if (loot != null && loot.artikulId == artikul)
			{
				loot.position = position;
			} 
		}
	
		public bool RemoveLoot(int lootId, ushort artikul, int count)
		{
			PlayerLootItem loot;
			lootItems.TryGetValue(lootId, out loot);
			if (loot != null && loot.artikulId == artikul && loot.count == count)
			{
				lootItems.Remove(lootId);
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
