using System;
using System.Collections.Generic;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Tasks run one after another, each after the previous one completed. The QueueManager pumps
    /// the queue every frame on the main thread; a task may complete on any thread.
    /// </summary>
    public class TaskQueue
    {
        /// <summary>
        /// If true, a task that completes at once is followed by the next one in the same frame;
        /// if false, at most one task starts per frame.
        /// </summary>
        public bool allowSync = true;

        /// <summary>
        /// Raised when a task is added, before it can start.
        /// </summary>
        internal event Action<ITask> TaskAdded;

        private readonly Queue<ITask> tasks_ = new Queue<ITask>();
        private ITask current_;

        internal void Add(ITask task)
        {
            lock (tasks_)
            {
                tasks_.Enqueue(task);
            }
            if (TaskAdded != null)
            {
                TaskAdded(task);
            }
        }

        internal void Pump()
        {
            while (true)
            {
                ITask task;
                lock (tasks_)
                {
                    if (current_ != null || tasks_.Count == 0)
                    {
                        return;
                    }
                    task = tasks_.Dequeue();
                    current_ = task;
                }
                task.Completed += HandleCompleted;
                task.Start();
                if (!allowSync)
                {
                    return;
                }
            }
        }

        internal void Clear()
        {
            lock (tasks_)
            {
                tasks_.Clear();
                current_ = null;
            }
        }

        private void HandleCompleted(object sender, EventArgs e)
        {
            ITask task = (ITask)sender;
            task.Completed -= HandleCompleted;
            lock (tasks_)
            {
                if (current_ == task)
                {
                    current_ = null;
                }
            }
        }
    }
}
