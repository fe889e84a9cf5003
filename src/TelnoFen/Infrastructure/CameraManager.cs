using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// The state's cameras: the player's view, tagged MainCamera, and the hand camera that follows
    /// it. The view renders only while no owner asks to hide it.
    /// </summary>
    public class CameraManager : Singleton
    {
        public Camera PlayerCamera;
        public Camera WeaponCamera;

        private readonly HashSet<object> hiders_ = new HashSet<object>();

        public override void Init()
        {
            PlayerCamera = new GameObject("PlayerCamera").AddComponent<Camera>();
            PlayerCamera.tag = "MainCamera";
            WeaponCamera = new GameObject("WeaponCamera").AddComponent<Camera>();
            WeaponCamera.transform.SetParent(PlayerCamera.transform, false);
        }

        public void SetVisiblePlease(object owner, bool visible)
        {
            if (visible)
            {
                hiders_.Remove(owner);
            }
            else
            {
                hiders_.Add(owner);
            }
            PlayerCamera.enabled = WeaponCamera.enabled = hiders_.Count == 0;
        }

        /// <summary>
        /// Screen-space ambient occlusion on the player's view; nothing is drawn headless, so only
        /// the choice is logged.
        /// </summary>
        public void ToggleSSAO(bool enabled)
        {
            Log.Info("CameraManager: SSAO {0}", enabled);
        }
    }
}
