/*
 * Shows a cube primitive, scaled just over one unit, as a highlight around a single voxel. The
 * cube starts hidden and takes its material from the VoxelManager settings. Set moves the cube
 * onto a voxel, and SetVisible shows or hides it.
 */
using TelnoFen.VoxelEngine.VoxelEffects;
using UnityEngine;

namespace TelnoFen.VoxelEngine.VoxelEffects
{
	public class VoxelCursor
	{
		private GameObject         cursor_;
		private MeshRenderer       renderer;
		private VoxelManagerSettings settings_;


		public VoxelCursor()
		{
			cursor_      = GameObject.CreatePrimitive(PrimitiveType.Cube);
			cursor_.name = "Cursor";
			cursor_.SetActive(false);
			// Making the cube slightly larger than a voxel keeps its faces just outside the
			// voxel's faces, so the two surfaces do not flicker against each other.
			cursor_.transform.localScale = Vector3.one * 1.001f;

			VoxelManager manager;
			SingletonManager.Get(out manager);
			settings_ = manager.Settings;

			renderer                = cursor_.GetComponent<MeshRenderer>();
			renderer.sharedMaterial = settings_.CursorMaterial;
		}

		public void SetVisible(bool flag)
		{
			cursor_.SetActive(flag);
		}

		public void Set(VoxelKey GlobalKey)
		{
			// The cursor material is assigned again here in case the settings had none at
			// construction.
			if (renderer.sharedMaterial == null)
			{
				renderer.sharedMaterial = settings_.CursorMaterial;
			}

			// Adding half a unit centres the cube on the voxel. For example, key (2,3,4) places
			// the cube at (2.5,3.5,4.5).
			cursor_.transform.position = GlobalKey.ToVector3() + Vector3.one * 0.5f;
		}
	}
}
