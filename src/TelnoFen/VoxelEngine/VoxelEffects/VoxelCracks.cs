using UnityEngine;

namespace TelnoFen.VoxelEngine.VoxelEffects
{
    /// <summary>
    /// The cracks drawn over the block being dug: a box just larger than the block's model (a
    /// full block, a slab or a carpet), with the settings' cursor-destroy material, whose "_Step"
    /// the digging sets from 10 (whole) down towards 0 (broken). Hidden until Set.
    /// </summary>
    public class VoxelCracks
    {
        private readonly GameObject cracks_;
        private readonly MeshRenderer renderer_;
        private readonly VoxelManagerSettings settings_;

        public VoxelCracks()
        {
            cracks_ = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cracks_.name = "Cracks";
            Object.Destroy(cracks_.GetComponent<Collider>());
            cracks_.SetActive(false);
            settings_ = SingletonManager.Get<VoxelManager>().Settings;
            renderer_ = cracks_.GetComponent<MeshRenderer>();
            renderer_.sharedMaterial = settings_.CursorDestroyMaterial;
        }

        /// <summary>
        /// The material is the settings' one, taken on first use when it was not there yet.
        /// </summary>
        public Material SharedMaterial
        {
            get
            {
                if (renderer_.sharedMaterial == null)
                    renderer_.sharedMaterial = settings_.CursorDestroyMaterial;
                return renderer_.sharedMaterial;
            }
        }

        public void Set(VoxelKey globalKey, int modelId, byte rotation)
        {
            float height = modelId == 10 ? 0.5f : modelId == 11 ? 1f / 16f : 1f;
            Quaternion turn = VoxelMath.GetRotation(rotation);
            Vector3 centre = new Vector3(0, height / 2 - 0.5f, 0);
            cracks_.transform.rotation = turn;
            cracks_.transform.localScale = new Vector3(1.002f, height + 0.002f, 1.002f);
            cracks_.transform.position = globalKey.ToVector3() + Vector3.one * 0.5f + turn * centre;
            cracks_.SetActive(true);
        }

        public void Hide()
        {
            cracks_.SetActive(false);
        }
    }
}
