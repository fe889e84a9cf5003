/*
 * TaskQueue.TaskAdded feeds each new task into a list, and the observer watches it until its
 * Completed event fires. That event may fire on any thread, so the completed set is locked. Start
 * hooks Observe to the per-frame Update and also runs it at once. Observe recomputes the weighted
 * fraction and raises Progressed only when the value changed. Once every listed task is done, it
 * unsubscribes and raises Completed.
 */
using System;
using System.Collections.Generic;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Follows the tasks added to the queues between AddQueue and RemoveQueue. After Start it
    /// reports their progress, weighted by ProgressableTask.Weight, once per frame until all of
    /// them have completed.
    /// </summary>
    public class QueueObserver
    {
        public event EventHandler<ProgressEventArguments> Progressed;
        public event EventHandler<EventArgs> Completed;

        public float Progress { get; private set; }

        private readonly List<ITask> tasks_ = new List<ITask>();
        private readonly HashSet<ITask> completed_ = new HashSet<ITask>();
        private UnityEvent unityEvent_;

        public void AddQueue(TaskQueue queue)
        {
            queue.TaskAdded += HandleTaskAdded;
        }

        public void RemoveQueue(TaskQueue queue)
        {
            queue.TaskAdded -= HandleTaskAdded;
        }

        public void Start()
        {
            SingletonManager.Get(out unityEvent_);
            unityEvent_.Subscribe(UnityEventType.Update, Observe);
            // Observing at once means an observer with no tasks reports progress 1 and completes
            // inside this call, without waiting a frame.
            Observe();
        }

        private void HandleTaskAdded(ITask task)
        {
            tasks_.Add(task);
            task.Completed += HandleTaskCompleted;
        }

        private void HandleTaskCompleted(object sender, EventArgs e)
        {
            ITask task = (ITask)sender;
            task.Completed -= HandleTaskCompleted;
            lock (completed_)
            {
                completed_.Add(task);
            }
        }

        private void Observe()
        {
            float total = 0, done = 0;
            bool finished;
            lock (completed_)
            {
                foreach (ITask task in tasks_)
                {
                    ProgressableTask progressable = task as ProgressableTask;
                    // A task that is not a ProgressableTask counts with weight 1, and its share
                    // goes from 0 to full only on completion.
                    float weight = progressable != null ? progressable.Weight : 1;
                    total += weight;
                    if (completed_.Contains(task))
                    {
                        done += weight;
                    }
                    else if (progressable != null)
                    {
                        done += weight * Math.Min(1, progressable.Progress);
                    }
                }
                finished = completed_.Count == tasks_.Count;
            }
            // Example: with weights 2 and 1, the first done and the second at 0.5, progress is (2
            // + 0.5) / 3 ≈ 0.83. With no weight at all it is 1.
            float progress = total > 0 ? done / total : 1;
            if (progress != Progress)
            {
                Progress = progress;
                if (Progressed != null)
                {
                    Progressed(this, new ProgressEventArguments(progress));
                }
            }
            if (finished)
            {
                unityEvent_.Unsubscribe(UnityEventType.Update, Observe);
                if (Completed != null)
                {
                    Completed(this, EventArgs.Empty);
                }
            }
        }
    }
}
