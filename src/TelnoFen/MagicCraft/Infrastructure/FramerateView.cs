/*
 * Counts frames on every Update and, once half a second of unscaled time has passed, turns the
 * count into a rounded rate and writes it to a label. The label is created on the first reading,
 * under the HUD's top right container. Init subscribes to Update and Dispose unsubscribes.
 */
using TelnoFen.Infrastructure;
using UnityEngine;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// Shows the frames per second in the HUD's top right corner, measured over half a second.
    /// </summary>
    public class FramerateView : Singleton
    {
        private const float interval = 0.5f;

        private UnityEvent unityEvent_;
        private NGUIManager nguiManager_;
        private UILabel label_;
        private float since_;
        private int frames_;

        public int Framerate { get; private set; }

        public override void Init()
        {
            SingletonManager.Get(out unityEvent_);
            SingletonManager.Get(out nguiManager_);
            since_ = Time.unscaledTime;
            unityEvent_.Subscribe(UnityEventType.Update, Update);
        }

        public override void Dispose()
        {
            unityEvent_.Unsubscribe(UnityEventType.Update, Update);
        }

        private void Update()
        {
            frames_++;
            // Uses unscaled time, so the measurement keeps running when the time scale is 0.
            float elapsed = Time.unscaledTime - since_;
            if (elapsed < interval)
                return;
            // Rounds to nearest: 31 frames in 0.52 s give 59.6, plus 0.5 is 60.1, floored to 60.
            Framerate = Mathf.FloorToInt(frames_ / elapsed + 0.5f);
            frames_ = 0;
            since_ = Time.unscaledTime;
            // No label exists during the first interval, so nothing is shown until the first
            // reading.
            if (label_ == null)
            {
                var go = new GameObject("Framerate");
                go.transform.SetParent(nguiManager_.UiRoot.TopRightContainer.transform, false);
                label_ = go.AddComponent<UILabel>();
            }
            label_.text = Framerate + " FPS";
        }
    }
}
