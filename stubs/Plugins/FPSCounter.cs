// Stand-in for the Standard Assets FPSCounter (headless, modified as the game has it): FPS counts frames per second of the engine's Time.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class FPSCounter : MonoBehaviour
    {
        const float MeasurePeriod = 0.5f;

        int frames_;
        float periodStart_;

        /// <summary>Frames per second over the last finished half second.</summary>
        public int FPS { get; private set; }

        void Start()
        {
            periodStart_ = Time.unscaledTime;
        }

        void Update()
        {
            frames_++;
            float elapsed = Time.unscaledTime - periodStart_;
            if (elapsed >= MeasurePeriod)
            {
                FPS = Mathf.RoundToInt(frames_ / elapsed);
                frames_ = 0;
                periodStart_ = Time.unscaledTime;
            }
        }
    }
}
