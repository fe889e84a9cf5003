/*
 * Per-player appearance data holding a single ushort item id.
 */
using UnityEngine;

namespace TelnoFen.MagicCraft.Data
{
	public class PlayerLookData 
	{
		// Вещь которую держим в руке
		public ushort hand;
	}
}
