/*
 * Reads voxel tuning values from a content record into typed fields: death height, default damage,
 * timing spans, private-island sizing, resource type and per-platform visibility distances.
 * Deserialize fills each field by key through the base TryGet helpers, with the base Deserialize
 * run both before and after.
 */
namespace TelnoFen.MagicCraft.Content
{
	public class VoxelSettingsEntries : ContentItem
	{
		public float DeathHeight;
		public int defaultDamage;
		public int dirtVoxelId;
		public float DurabilityTimeSpan;
		public float FixedTime;
		public float MinimumTime;
		/// <summary>
		/// Chunk size and scale are kept as the raw strings read from the record; no parsing into
		/// numbers is done here.
		/// </summary>
		public string privateIslandChunkSize;
		public string privateIslandScale;
		public int resourceType;
		public int visibilityDistanceMobile;
		public int visibilityDistancePC;

		public override void Deserialize()
		{
			base.Deserialize();
			DeathHeight = TryGetFloat("DeathHeight");
			defaultDamage = TryGetInt("defaultDamage");
			dirtVoxelId = TryGetInt("dirtVoxelId");
			DurabilityTimeSpan = TryGetFloat("DurabilityTimeSpan");
			FixedTime = TryGetFloat("FixedTime");
			MinimumTime = TryGetFloat("MinimumTime");
			privateIslandChunkSize = TryGetString("privateIslandChunkSize");
			privateIslandScale = TryGetString("privateIslandScale");
			resourceType = TryGetInt("resourceType");
			visibilityDistanceMobile = TryGetInt("visibilityDistanceMobile");
			visibilityDistancePC = TryGetInt("visibilityDistancePC");
			base.Deserialize();
		}
	}
}
