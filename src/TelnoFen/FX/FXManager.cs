/*
 * Prepares particle rendering in two steps. OnDataLoaded gets the file and prefab managers,
 * creates the ParticleController and queues the texture bundle load. InitParticleSystem must run
 * only after that bundle has loaded. It copies a material from the VoxelMaterialHolder prefab,
 * sets the bundle's "atlas" texture on the copy and gives the copy to the controller.
 */
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using UnityEngine;

namespace TelnoFen.FX
{
	public class FXManager : Singleton
	{
		private FilesManager filesManager_;
		private PrefabsManager prefabsManager_;


		public ParticleController ParticleController { get; private set; }


		private FileHolder textureBundleFile_;

		private Material paticleMaterial_;

		public override void OnDataLoaded()
		{
			SingletonManager.Get<FilesManager>(out filesManager_);
			SingletonManager.Get<PrefabsManager>(out prefabsManager_);

			this.ParticleController = new ParticleController(10, 20, 40, 60);

			string url      = ContentMap.Atlases[6].GetFullBundlePath();
			textureBundleFile_ = filesManager_.AddLoadBundleTask(url, null, true, true);
		}

		public void InitParticleSystem()
		{
			GameObject obj = prefabsManager_.GetPrefab(PrefabNames.VoxelMaterialHolder);
			Material[] mats = obj.GetComponent<Renderer>().sharedMaterials;
			// The new Material is a copy, so setting mainTexture does not change the material
			// shared by the prefab.
			paticleMaterial_ = new Material(mats[5]);
		   
			// loadedAssetBundle is read directly, so this step depends on the queued load having
			// finished.
			Texture2D particleTexture = textureBundleFile_.loadedAssetBundle.LoadAsset<Texture2D>("atlas");
			paticleMaterial_.mainTexture = particleTexture;

			this.ParticleController.SetMaterial(paticleMaterial_);
		}
	}
}
