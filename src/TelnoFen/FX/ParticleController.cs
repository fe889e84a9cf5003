/*
 * Emit takes each piece from the free stack or makes a new one, places it near the point with an
 * upward throw, a random lifetime and UVs inside the atlas cell, then adds it to the alive list.
 * Update, subscribed in the constructor, applies gravity and moves expired pieces, hidden, back to
 * the stack. Pieces stay pooled once made and keep their mesh; only their UVs, material and motion
 * change with each emit.
 */
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using UnityEngine;

namespace TelnoFen.FX
{
    /// <summary>
    /// Block debris: small textured cubes thrown up from a point, falling under gravity and gone
    /// after a short life. A small burst (a hit) has smallMin..smallMax pieces, a big one (a block
    /// broken) bigMin..bigMax; each piece shows a corner of the block's atlas cell. Pieces are
    /// pooled and moved every frame.
    /// </summary>
    public class ParticleController
    {
        /// <summary>
        /// Size is the quad's edge in world units; each piece lives 0.5 to 1 times LifeTime.
        /// </summary>
        public const float Size = 0.1f;
        public const float LifeTime = 0.8f;
        public const float Gravity = 9.8f;
        public const float UvSize = 1f / 64f;

        private class Particle
        {
            public GameObject gameObject;
            public Mesh mesh;
            public Vector3 velocity;
            public float dieTime;
        }

        private readonly int smallMin_, smallMax_, bigMin_, bigMax_;
        private readonly List<Particle> alive_ = new List<Particle>();
        private readonly Stack<Particle> free_ = new Stack<Particle>();
        private Material material_;
        private GameObject root_;

        public ParticleController(int smallMin, int smallMax, int bigMin, int bigMax)
        {
            smallMin_ = smallMin;
            smallMax_ = smallMax;
            bigMin_ = bigMin;
            bigMax_ = bigMax;
            root_ = new GameObject("Particles");
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);
        }

        public void SetMaterial(Material material)
        {
            material_ = material;
        }

        public void Emit(Vector3 point, bool big, Vector2 atlasUv)
        {
            // Integer Random.Range leaves out its maximum, hence the + 1: bigMin 8 and bigMax 12
            // give 8 to 12 pieces.
            int count = big ? Random.Range(bigMin_, bigMax_ + 1) : Random.Range(smallMin_, smallMax_ + 1);
            for (int i = 0; i < count; i++)
            {
                Particle particle = free_.Count > 0 ? free_.Pop() : Create();
                // The starting spread is up to 0.4 units per axis for a big burst and 0.1 for a
                // small one.
                particle.gameObject.transform.position = point + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * (big ? 0.4f : 0.1f);
                particle.velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(1f, 3f), Random.Range(-1f, 1f));
                particle.dieTime = Time.time + LifeTime * Random.Range(0.5f, 1f);
                // The integer range gives 0 to 3 steps of UvSize per axis from atlasUv, so one of
                // 16 squares.
                Vector2 corner = atlasUv + new Vector2(Random.Range(0, 4), Random.Range(0, 4)) * UvSize;
                // The UV order follows the vertex order made in Create.
                particle.mesh.uv = new Vector2[] { corner, corner + new Vector2(UvSize, 0), corner + new Vector2(0, UvSize), corner + new Vector2(UvSize, UvSize) };
                // The material is set at each emit, so a reused piece picks up a changed material.
                particle.gameObject.GetComponent<MeshRenderer>().sharedMaterial = material_;
                particle.gameObject.SetActive(true);
                alive_.Add(particle);
            }
        }

        private Particle Create()
        {
            var particle = new Particle { gameObject = new GameObject("Particle"), mesh = new Mesh() };
            float s = Size / 2;
            particle.mesh.vertices = new Vector3[] { new Vector3(-s, -s, 0), new Vector3(s, -s, 0), new Vector3(-s, s, 0), new Vector3(s, s, 0) };
            particle.mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
            particle.gameObject.transform.SetParent(root_.transform, false);
            particle.gameObject.AddComponent<MeshFilter>().sharedMesh = particle.mesh;
            particle.gameObject.AddComponent<MeshRenderer>();
            return particle;
        }

        private void Update()
        {
            // Unity's == is true for a destroyed object, so the frame is skipped once the root is
            // gone.
            if (root_ == null)
            {
                return;
            }
            float dt = Time.deltaTime;
            // Going backwards keeps RemoveAt from skipping the next piece.
            for (int i = alive_.Count - 1; i >= 0; i--)
            {
                Particle particle = alive_[i];
                // A destroyed piece leaves the alive list without going back to the pool.
                if (Time.time >= particle.dieTime || particle.gameObject == null)
                {
                    alive_.RemoveAt(i);
                    if (particle.gameObject != null)
                    {
                        particle.gameObject.SetActive(false);
                        free_.Push(particle);
                    }
                    continue;
                }
                // Velocity changes first, then position, each with the frame's time step.
                particle.velocity.y -= Gravity * dt;
                particle.gameObject.transform.position += particle.velocity * dt;
            }
        }
    }
}
