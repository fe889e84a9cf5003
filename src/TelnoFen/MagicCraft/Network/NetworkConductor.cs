/*
 * Raises NetworkUpdate every DataStorage.updateRate seconds by checking Time.time in Unity's
 * Update, which Init hooks through the UnityEvent singleton.
 */
using TelnoFen.Infrastructure;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public abstract class NetworkConductor : Singleton
    {
        public event EventHandler<EventArgs> NetworkUpdate;
        private float nextUpdateTime;

        protected NetworkConductor()
        {
        }

        protected ConnectionConfig GetConfig()
        {
            return new ConnectionConfig();
        }

        public override void Init()
        {
            nextUpdateTime = Time.time + DataStorage.updateRate;

            UnityEvent unityEvent = SingletonManager.Get<UnityEvent>();
            unityEvent.Subscribe(UnityEventType.Update, Update);
        }

        private void Update()
        {
            if (Time.time >= nextUpdateTime)
            {
                // Advancing from the due time keeps ticks on a fixed grid. With rate 0.1 and Init
                // at time 0, a frame at 0.13 moves the next tick from 0.1 to 0.2, and at most one
                // tick fires per frame.
                nextUpdateTime += DataStorage.updateRate;

                if (NetworkUpdate != null)
                    NetworkUpdate(this, null);
            }
        }
    }
}
