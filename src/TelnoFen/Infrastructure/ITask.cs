using System;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// A step a TaskQueue runs: Start begins it, Completed tells the queue to go on.
    /// </summary>
    public interface ITask
    {
        void Start();

        event EventHandler<EventArgs> Completed;
    }
}
