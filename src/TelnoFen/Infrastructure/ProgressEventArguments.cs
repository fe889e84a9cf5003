/*
 * Event data holding one progress value, raised by QueueObserver's Progressed event when progress
 * changes.
 */
using System;

namespace TelnoFen.Infrastructure
{
    public class ProgressEventArguments : EventArgs
    {
        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float Progress;

        public ProgressEventArguments(float progress)
        {
            Progress = progress;
        }
    }
}
