using TelnoFen.Data;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// Another player on the island: a body of the player's size (its collider is what a click
    /// targets) with the item in its hand, glided toward the position the server last reported.
    /// </summary>
    public class RemotePlayerActor : ActorBase
    {
        /// <summary>Share of the way to the reported position covered per second.</summary>
        public const float Smoothing = 10f;

        public string Nickname;
        public string PersId;
        public int SkinId;
        public bool IsDigging;

        private readonly Transform hand_;
        private ArtikulItemView handView_;
        private Vector3 targetPosition_;
        private Quaternion targetRotation_ = Quaternion.identity;

        public ushort HandArtikul { get; private set; }

        public RemotePlayerActor(ActorData data) : base(new GameObject("Player:" + data.userId), data.userId)
        {
            Nickname = data.nickname;
            PersId = data.persId;
            SkinId = data.skinId;
            GameObject.AddComponent<PlayerHierarchy>().Actor = this;

            ClientSettingsEntries settings = ContentMap.ClientSettings;
            GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Body";
            body.transform.SetParent(GameObject.transform, false);
            // Raising the cube by half its height puts its base at the root, so the root's
            // position is the feet; height 2 and radius 0.5 give a 1 x 2 x 1 cube centred at y =
            // 1.
            body.transform.localPosition = new Vector3(0, settings.playerHeight / 2, 0);
            body.transform.localScale = new Vector3(settings.playerRadius * 2, settings.playerHeight, settings.playerRadius * 2);

            hand_ = new GameObject("Hand").transform;
            hand_.SetParent(GameObject.transform, false);
            hand_.localPosition = new Vector3(settings.playerRadius, settings.playerHeight * 0.5f, settings.playerRadius);

            // The target starts at the spawn point so the first Update does not glide the body
            // toward the origin.
            GameObject.transform.position = targetPosition_ = data.spawnPosition;
            SetHand(data.handArtikul);
        }

        public void SetStatus(Vector3 position, Vector3 rotation, bool isDigging)
        {
            targetPosition_ = position;
            // Only the yaw is kept, so the body turns but stays upright whatever pitch the player
            // looks at.
            targetRotation_ = Quaternion.Euler(0, rotation.y, 0);
            IsDigging = isDigging;
        }

        /// <summary>
        /// Shows the item (an artikul id; 0 for an empty hand).
        /// </summary>
        public void SetHand(ushort artikul)
        {
            // An empty or unknown item leaves no view, so repeating it skips this shortcut and
            // runs the reset and lookup again.
            if (handView_ != null && artikul == HandArtikul)
                return;
            HandArtikul = artikul;
            if (handView_ != null)
                handView_.Dispose();
            handView_ = null;
            ArtikulsEntries entry;
            if (artikul != 0 && ContentMap.Artikuls.TryGetValue(artikul, out entry))
                handView_ = new ArtikulItemView(hand_, entry);
        }

        public void Update(float deltaTime)
        {
            // The step is a share of the remaining gap per frame, capped at 1: at 60 fps
            // (deltaTime about 0.0167) t is about 0.17, and any frame of 0.1 s or longer snaps
            // straight to the target.
            float t = Mathf.Min(1f, deltaTime * Smoothing);
            Transform transform = GameObject.transform;
            transform.position = Vector3.Lerp(transform.position, targetPosition_, t);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation_, t);
        }

        public void Dispose()
        {
            if (handView_ != null)
                handView_.Dispose();
            // Destroying the root also destroys the body and hand beneath it.
            Object.Destroy(GameObject);
        }
    }
}
