using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{ ///
  ///  Don't Treat as a STATIC class (util file) we should reference it only on non-static ways !!!!!!!!!!!!!
  ///
	public class InstrumentInteraction
	{
		/// <summary>
		/// Enabled only on PrivateIsland, where every block with real durability takes FixedTime.
		/// </summary>
		public bool FixedTimeEnabled = false;
		public float FixedTime;
		public float DurabilityTimeSpan;

        public float HandDPS;

        public float MinimumTime;


        // Constructor to Initalize Voxel Related Content 

        public InstrumentInteraction()
		{
			DurabilityTimeSpan = ContentMap.VoxelSettings.DurabilityTimeSpan;
			FixedTime = ContentMap.VoxelSettings.FixedTime;
			MinimumTime = ContentMap.VoxelSettings.MinimumTime;
			HandDPS = ContentMap.VoxelSettings.defaultDamage;
            // Check Current occupied state either in which Island , e.g CastleIsalnd , personal , dungeon 
            SingletonManager.Get(out GameState gameState);
            FixedTimeEnabled = false;

            if (gameState.type == GameStateType.PrivateIsland)
                FixedTimeEnabled = true;
        }

		/// <summary>
		/// Returns seconds to break a block. Blocks at or below hand damage take 0.3; unknown
		/// blocks take FixedTime. Otherwise the time is max(durability / dps * DurabilityTimeSpan,
		/// MinimumTime); for example durability 10, damage 5 and span 0.5 give 1.0.
		/// </summary>
		public float GetDigTime(int voxelID, int articulID) {

			float DigTime = FixedTime;

            VoxelsEntries voxel;

            if (!ContentMap.Voxels.TryGetValue(voxelID, out voxel))
                return DigTime;

            float voxelDurability = voxel.durability;

            // This check comes before FixedTimeEnabled, so weak blocks break in 0.3 even on a
            // private island.
            if (voxelDurability <= ContentMap.VoxelSettings.defaultDamage)
            {
                //For No Durability items (flower and seeds)
                return 0.3f;
            }
            if (FixedTimeEnabled)
            {
                // private Island and  4 part related mine time

                return DigTime;
            }

            // Get Instrument Item ID
           ArtikulsEntries item;
            if (!ContentMap.Artikuls.TryGetValue(articulID, out item))
            {
                // No instrument selected , that is hand selected 

               float attackTime = voxelDurability / HandDPS; //sounds like attack time

                DigTime =Mathf.Max(attackTime * DurabilityTimeSpan, MinimumTime);
                return DigTime ;
            }

            // Get Instrument 
            InstrumentsEntries  instrument;
            // An item that is not an instrument is treated as bare hand.
            if (!ContentMap.Instruments.TryGetValue(item.instrument_id, out instrument))
            {
                //Implement Hand Mining 
                float attackTime = voxelDurability / HandDPS;
                DigTime = Mathf.Max(attackTime * DurabilityTimeSpan, MinimumTime);

                return DigTime;
            }

            int damage = instrument.damage_common;

            // The full damage applies only when the tool matches the block's durability type;
            // otherwise the lower common damage is used.
            if (voxel.durability_type_id == instrument.durability_type_id)
                damage = instrument.damage;

            //tools DPS 
            voxelDurability /= damage;

            DigTime = Mathf.Max(voxelDurability * DurabilityTimeSpan, MinimumTime);
            return DigTime;
		}
	}
}
