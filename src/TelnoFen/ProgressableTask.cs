using System;
using TelnoFen.Infrastructure;

namespace TelnoFen
{
    /// <summary>
    /// A task that reports how far it is. Complete and ReportProgress may be called from any
    /// thread; the queue and the observer pick the result up on the main thread.
    /// </summary>
    public abstract class ProgressableTask : ITask
    {
        public event EventHandler<EventArgs> Completed;
        public event EventHandler<ProgressEventArguments> Progressed;
        public event EventHandler<ErrorEventArguments> Error;

        /// <summary>
        /// Last reported progress, 0 to 1.
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// Share of this task in the progress of a queue.
        /// </summary>
        public virtual float Weight
        {
            get { return 1; }
        }

        public abstract void Start();

        public void ReportProgress(float progress)
        {
            Progress = progress;
            if (Progressed != null)
            {
                Progressed(this, new ProgressEventArguments(progress));
            }
        }

        public void Complete()
        {
            Progress = 1;
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reports the error to the Error listeners and then completes, so a queue goes on.
        /// </summary>
        public void CompleteWithError(string message, int errorCode)
        {
            Log.Error("{0} failed ({1}): {2}", GetType().Name, errorCode, message);
            if (Error != null)
            {
                Error(this, new ErrorEventArguments(message, errorCode));
            }
            Complete();
        }
    }
}
