using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// Server time in seconds: the last server timestamp received plus the time run since, and the
    /// end of the current round (0: none).
    /// </summary>
    public class TimeManager : Singleton
    {
        public int EndTimestamp;

        private int startTimestamp_;
        private float startTime_;

        public event EventHandler OnEndTimeReceived;

        public int CurrentTimestamp
        {
            get { return startTimestamp_ + (int)(Time.unscaledTime - startTime_); }
        }

        public void SetStartTime(int serverTime)
        {
            startTimestamp_ = serverTime;
            startTime_ = Time.unscaledTime;
        }

        public void SetEndTime(int endTime)
        {
            EndTimestamp = endTime;
            if (OnEndTimeReceived != null)
                OnEndTimeReceived(this, EventArgs.Empty);
        }
    }
}
