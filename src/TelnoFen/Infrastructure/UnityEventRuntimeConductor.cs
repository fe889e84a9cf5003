/*
 * Init makes a GameObject named after the runtime type, with a private Relay component that holds
 * the conductor and forwards each engine callback to Raise. Dispose clears the handlers before
 * destroying that object. PermanentUnityEvent builds on this by keeping the object through scene
 * loads.
 */
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// UnityEvent driven by a MonoBehaviour on its own GameObject: the engine's frame and
    /// application messages become UnityEventType events, and a change of the screen size raises
    /// ScreenResize. The object lives until Dispose or the next scene load.
    /// </summary>
    public class UnityEventRuntimeConductor : UnityEvent
    {
        protected GameObject gameObject_;

        public override void Init()
        {
            gameObject_ = new GameObject(GetType().Name);
            gameObject_.AddComponent<Relay>().owner = this;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (gameObject_ != null)
            {
                Object.Destroy(gameObject_);
            }
            // Cleared after Destroy so that a second Dispose skips it.
            gameObject_ = null;
        }

        private void HandlePause(bool paused)
        {
            Paused = paused;
            Raise(UnityEventType.ApplicationPause);
        }

        private class Relay : MonoBehaviour
        {
            public UnityEventRuntimeConductor owner;

            private int width_;
            private int height_;

            /// <summary>
            /// Awake runs inside AddComponent, before owner is set, so the first Update raises
            /// ScreenResize only for a real change since creation.
            /// </summary>
            private void Awake()
            {
                width_ = Screen.width;
                height_ = Screen.height;
            }

            private void Update()
            {
                // ScreenResize is raised before Update in the same frame, so Update handlers
                // already see the new size.
                if (width_ != Screen.width || height_ != Screen.height)
                {
                    width_ = Screen.width;
                    height_ = Screen.height;
                    owner.Raise(UnityEventType.ScreenResize);
                }
                owner.Raise(UnityEventType.Update);
            }

            private void FixedUpdate()
            {
                owner.Raise(UnityEventType.FixedUpdate);
            }

            private void LateUpdate()
            {
                owner.Raise(UnityEventType.LateUpdate);
            }

            private void OnApplicationQuit()
            {
                owner.Raise(UnityEventType.ApplicationQuit);
            }

            private void OnApplicationPause(bool paused)
            {
                owner.HandlePause(paused);
            }

            private void OnApplicationFocus(bool focused)
            {
                // Gaining and losing focus raise the same event, and the flag is not kept.
                owner.Raise(UnityEventType.ApplicationFocus);
            }
        }
    }
}
