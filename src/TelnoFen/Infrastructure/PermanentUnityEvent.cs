using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// The UnityEvent that outlives game states: its object is kept through scene loads, so the
    /// state switcher can poll a scene load and hear ApplicationQuit.
    /// </summary>
    public class PermanentUnityEvent : UnityEventRuntimeConductor
    {
        public override void Init()
        {
            base.Init();
            Object.DontDestroyOnLoad(gameObject_);
        }
    }
}
