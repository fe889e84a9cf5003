/*
 * Wraps a new GameObject on layer 8 that owns one Mesh and, when addRenderer is set, draws it
 * through a MeshFilter and MeshRenderer. The caller fills Mesh, then calls RefreshMesh to
 * recompute bounds, attach the mesh and show the object; Clear detaches the mesh and hides the
 * object.
 */
using UnityEngine;

namespace TelnoFen.CloudEngine
{
	public class CloudView
	{
		private MeshFilter                      meshFilter_;
		public GameObject GameObject { get; private set; }
		public Mesh       Mesh       { get; private set; }


		public CloudView(Material material, Transform parent, Vector3 position, bool addRenderer)
		{
			GameObject       = new GameObject();
			GameObject.layer = 8;
			this.Mesh        = new Mesh();

			// Without a renderer, meshFilter_ stays null, so Clear and RefreshMesh only switch the
			// object off and on.
			if (addRenderer)
			{
				var renderer = GameObject.AddComponent<MeshRenderer>();
				meshFilter_ = GameObject.AddComponent<MeshFilter>();

				renderer.sharedMaterial = material;
				meshFilter_.sharedMesh  = this.Mesh;
			}

			GameObject.transform.SetParent(parent, false);
			GameObject.transform.localPosition = position;
		}


		internal void Clear() 
		{
			if (meshFilter_ != null)
			{
				meshFilter_.sharedMesh = null;
			}

			if (GameObject != null)
			{
				GameObject.SetActive(false);
			}
		}


		internal void RefreshMesh(bool clear = false) 
		{
			if (meshFilter_ != null)
			{
				// Vertex edits do not update the mesh bounds by themselves, and culling uses these
				// bounds.
				Mesh.RecalculateBounds();
				meshFilter_.sharedMesh = Mesh;
			}

			GameObject.SetActive(true);
		}
	}
}
