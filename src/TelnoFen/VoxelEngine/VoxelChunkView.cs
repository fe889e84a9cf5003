/*
 * Wraps a pooled GameObject with its mesh, renderer and optional collider for one chunk. Create
 * reuses a view from the static pool: the GameObject and Mesh are built once, and the renderer,
 * filter and collider are added only when missing, so a recycled view keeps what it had.
 * CreatePrerendered instead adopts a source object and destroys the pooled one. The Prerendered
 * flag records whether the mesh came from a source, and Create swaps such a mesh for a new one.
 * Release deactivates the object and returns the view to the pool.
 */
using UnityEngine;
using TelnoFen.Infrastructure;
using TelnoFen.Utils;

namespace TelnoFen.VoxelEngine
{
    public class VoxelChunkView
    {
        public GameObject GameObject { get; private set; }

        public Mesh Mesh { get; private set; }

        /// <summary>
        /// True while GameObject and Mesh came from a source object through CreatePrerendered.
        /// </summary>
        public bool Prerendered { get; private set; }

        private MeshFilter meshFilter_;
        private MeshCollider collider_;

        public VoxelChunkView()
        {
        }

        /// <summary>
        /// The new mesh is made only when a filter exists, but the flag is cleared either way.
        /// </summary>
        public void CreateNewMesh()
        {
            if (meshFilter_ != null)
            {
                Mesh = new Mesh();
                meshFilter_.sharedMesh = Mesh;
            }
            Prerendered = false;
        }

        /// <summary>
        /// Shared by every chunk; Release returns views here and both factories take from it.
        /// </summary>
        private static ObjectPool<VoxelChunkView> pool = new ObjectPool<VoxelChunkView>();
        private static bool allowDebug_ = false;

        internal static VoxelChunkView Create(VoxelChunk chunk, Material material, Transform parent, Vector3 position, bool addRenderer, bool addCollider)
        {
                var view = pool.Get();

            // Only a never-used view gets a new GameObject on layer 8 and a mesh; a recycled view
            // keeps its previous object.
            if (view.GameObject == null)
            {

                view.GameObject = new GameObject();
                view.GameObject.layer = 8;
                view.Mesh = new Mesh();
            }

            // Added once per view; a view first made without a renderer gains one on a later call
            // that asks for it.
            if(addRenderer && view.meshFilter_ == null)
            {
                MeshRenderer renderer = view.GameObject.AddComponent<MeshRenderer>();
                view.meshFilter_ = view.GameObject.AddComponent<MeshFilter>();
                view.meshFilter_.sharedMesh = view.Mesh;

                SetupRenderer(material, renderer);
            }


            // A view last used as prerendered still holds the source object's shared mesh;
            // CreateNewMesh gives its filter a new Mesh.
            if (view.Prerendered)
            {
                view.CreateNewMesh();
                view.Prerendered = false;
            }

            if(addCollider && view.collider_ == null)
            {
                view.collider_ = view.GameObject.AddComponent<MeshCollider>();
                view.collider_.convex = false;
            }

            view.GameObject.transform.SetParent(parent, false);
            // Parenting keeps local values, then the position is set in world space.
            view.GameObject.transform.position = position;
            view.GameObject.SetActive(true);
            SetupDebug(chunk, view);

            return view;
        }

        private static void SetupDebug(VoxelChunk chunk, VoxelChunkView view)
        {
            // The DebugView component is added or reused only when allowDebug_ is set and the
            // build is an editor build.
            if (allowDebug_ && CompileConstants.EDITOR)
            {
                var viewBehaviour = view.GameObject.GetComponent<DebugView>();
                if (viewBehaviour == null)
                {
                    viewBehaviour = view.GameObject.AddComponent<DebugView>();
                }
                viewBehaviour.chunk = chunk;
            }
        }

        private static void SetupRenderer(Material material, MeshRenderer renderer)
        {
            if (material != null)
            {
                renderer.sharedMaterial = material;
            }
            // Shadows, light probes and reflection probes are turned off on every chunk renderer.
            renderer.receiveShadows = false;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.useLightProbes = false;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }

        internal void Release()
        {
            if (GameObject != null)
            {
                GameObject.SetActive(false);
            }
            // The GameObject is only deactivated, not destroyed, so Create can reuse it with its
            // components.
            pool.Release(this);
        }

        internal static VoxelChunkView CreatePrerendered(VoxelChunk chunk, GameObject source, Material material, Transform parent, int v1, bool renderGraphics, bool v2)
        {
            var view = pool.Get();
            // A mesh made at runtime, not taken from a source, is not destroyed with its object.
            if (view.GameObject != null && !view.Prerendered)
                UnityEngine.Object.Destroy(view.Mesh);
            view.Prerendered = true;
            if(view.GameObject != null)
                UnityEngine.Object.Destroy(view.GameObject);

            view.GameObject = source;
            view.GameObject.layer = 8;
            // The source must carry a MeshFilter and a MeshRenderer; their results are used
            // without null checks.
            view.meshFilter_ = source.GetComponent<MeshFilter>();
            view.Mesh = view.meshFilter_.sharedMesh;
            MeshRenderer renderer = view.GameObject.GetComponent<MeshRenderer>();
            SetupRenderer(material, renderer);
            // Parenting keeps the source's local transform; no position is assigned.
            view.GameObject.transform.SetParent(parent, false);
            view.GameObject.SetActive(true);
            SetupDebug(chunk, view);

            return view;
        }

        internal void SetName(VoxelChunk chunk, bool prerendered)
        {
            // The count comes from chunk.views; both callers invoke this before adding the view.
            GameObject.name = string.Format("VoxelChunk {0} ({1}) {2}", chunk.ChunkKey.ToString(), chunk.views.Count, prerendered ? "prerendered" : "normal");
        }
    }
}
