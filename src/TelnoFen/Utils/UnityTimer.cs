using System;
using TelnoFen.Infrastructure;
using UnityEngine;

namespace TelnoFen.Utils
{
    /// <summary>
    /// Raises Completeted once the given seconds of game time have passed after Start, checked on
    /// every Update of the state's UnityEvent; with repeat set it goes on firing at that interval
    /// until Stop.
    /// </summary>
    public class UnityTimer
    {
        public bool repeat;

        public event Action Completeted;

        private readonly float interval_;
        private float endTime_;
        private bool running_;
        private UnityEvent unityEvent_;

        public UnityTimer(float seconds, bool autoStart = false)
        {
            interval_ = seconds;
            if (autoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// Starts counting from now; a running timer starts over.
        /// </summary>
        public void Start()
        {
            endTime_ = Time.time + interval_;
            if (!running_)
            {
                SingletonManager.Get(out unityEvent_);
                unityEvent_.Subscribe(UnityEventType.Update, HandleUpdate);
                running_ = true;
            }
        }

        public void Stop()
        {
            if (running_)
            {
                unityEvent_.Unsubscribe(UnityEventType.Update, HandleUpdate);
                running_ = false;
            }
        }

        private void HandleUpdate()
        {
            if (Time.time < endTime_)
            {
                return;
            }
            if (repeat)
            {
                endTime_ += interval_;
            }
            else
            {
                Stop();
            }
            if (Completeted != null)
            {
                Completeted();
            }
        }
    }
}
