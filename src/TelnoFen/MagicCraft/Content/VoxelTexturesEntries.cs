/*
 * Links a voxel side to a texture, reading each field by key and reusing the record's id as its
 * intKey for lookups.
 */
namespace TelnoFen.MagicCraft.Content
{
	public class VoxelTexturesEntries : ContentItem
	{
		public int id;
		public int voxel_id;
		public int texture_num;
		public int texture_id;
		public int side;

		public override void Deserialize()
		{
			base.Deserialize();
			id = TryGetInt("id");
			intKey = id;
			voxel_id = TryGetInt("voxel_id");
			texture_num = TryGetInt("texture_num");
			texture_id = TryGetInt("texture_id");
			side = TryGetInt("side");
			base.Deserialize();
		}
	}
}
