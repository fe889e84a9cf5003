using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// Walks the local player through the voxel world: the mouse turns the view (while
    /// CamControlEnabled), the Horizontal and Vertical axes walk, Space jumps, gravity pulls, and
    /// solid blocks stop the body (a box of playerRadius and playerHeight from the feet). It moves
    /// only while nobody asks it to stand still (SetEnabledPlease), and writes where it is into
    /// PlayerStatus every frame.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public const float MouseSensitivity = 3f;

        public bool CamControlEnabled = true;
        public HandController handController;

        private readonly HashSet<object> stoppers_ = new HashSet<object>();
        private VoxelManager voxelManager_;
        private PlayerStatus playerStatus_;
        private Transform camera_;
        private float pitch_;
        private float fallSpeed_;
        private bool grounded_;

        public Vector3 position
        {
            get { return transform.position; }
        }

        public bool Enabled
        {
            get { return stoppers_.Count == 0; }
        }

        /// <summary>
        /// Carries the player's camera and starts using the world.
        /// </summary>
        public void Init(Camera camera)
        {
            SingletonManager.Get(out voxelManager_);
            SingletonManager.TryGet(out playerStatus_);
            camera_ = camera.transform;
            camera_.SetParent(transform, false);
            camera_.localRotation = Quaternion.identity;
        }

        public void SetEnabledPlease(object owner, bool enabled)
        {
            if (enabled)
                stoppers_.Remove(owner);
            else
                stoppers_.Add(owner);
        }

        /// <summary>
        /// Stands the player at the position (feet), looking along rotation (Euler angles), the
        /// camera at eye height.
        /// </summary>
        public void Place(Vector3 feet, Vector3 rotation)
        {
            camera_.localPosition = new Vector3(0, ContentMap.ClientSettings.playerCameraHeight, 0);
            transform.position = feet;
            transform.rotation = Quaternion.Euler(0, rotation.y, 0);
            pitch_ = rotation.x;
            camera_.localRotation = Quaternion.Euler(pitch_, 0, 0);
            fallSpeed_ = 0;
        }

        private void Update()
        {
            if (Enabled && camera_ != null)
            {
                ClientSettingsEntries settings = ContentMap.ClientSettings;
                float dt = Time.deltaTime;
                if (CamControlEnabled)
                {
                    transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + Input.GetAxis("Mouse X") * MouseSensitivity, 0);
                    pitch_ = Mathf.Clamp(pitch_ - Input.GetAxis("Mouse Y") * MouseSensitivity, -89f, 89f);
                    camera_.localRotation = Quaternion.Euler(pitch_, 0, 0);
                }
                Vector3 walk = transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical");
                if (walk.sqrMagnitude > 1)
                    walk.Normalize();
                walk *= settings.playerMoveSpeed * dt;

                if (grounded_ && Input.GetKeyDown(KeyCode.Space))
                    fallSpeed_ = -Mathf.Sqrt(2 * settings.gravity * settings.playerJumpHeight);
                fallSpeed_ = Mathf.Min(fallSpeed_ + settings.gravity * dt, settings.playerMaxFallSpeed);

                TryMove(new Vector3(walk.x, 0, 0));
                TryMove(new Vector3(0, 0, walk.z));
                grounded_ = false;
                if (!TryMove(new Vector3(0, -fallSpeed_ * dt, 0)))
                {
                    grounded_ = fallSpeed_ > 0;
                    fallSpeed_ = 0;
                }
            }
            if (playerStatus_ != null)
            {
                playerStatus_.position = transform.position;
                playerStatus_.rotation = new Vector3(pitch_, transform.rotation.eulerAngles.y, 0);
            }
        }

        /// <summary>
        /// Moves by step unless the body would then overlap a solid block.
        /// </summary>
        private bool TryMove(Vector3 step)
        {
            if (step == Vector3.zero)
                return true;
            Vector3 feet = transform.position + step;
            if (Blocked(feet))
                return false;
            transform.position = feet;
            return true;
        }

        private bool Blocked(Vector3 feet)
        {
            ClientSettingsEntries settings = ContentMap.ClientSettings;
            float r = settings.playerRadius;
            int x0 = Mathf.FloorToInt(feet.x - r), x1 = Mathf.FloorToInt(feet.x + r);
            int y0 = Mathf.FloorToInt(feet.y), y1 = Mathf.FloorToInt(feet.y + settings.playerHeight - 0.01f);
            int z0 = Mathf.FloorToInt(feet.z - r), z1 = Mathf.FloorToInt(feet.z + r);
            if (y0 < 0)
                return true;
            VoxelWrap wrap = VoxelWrap.Get();
            bool blocked = false;
            for (int y = y0; y <= y1 && !blocked; y++)
                for (int z = z0; z <= z1 && !blocked; z++)
                    for (int x = x0; x <= x1 && !blocked; x++)
                    {
                        voxelManager_.GetVoxel(wrap, new VoxelKey(x, y, z));
                        blocked = !wrap.isNull && wrap.Value != 0;
                    }
            VoxelWrap.Release(wrap);
            return blocked;
        }
    }
}
