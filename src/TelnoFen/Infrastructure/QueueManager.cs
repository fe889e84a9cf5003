using System;
using System.Collections.Generic;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Owns the task queues of a state and pumps them on the main thread at every Update. Tasks of
    /// one queue run in the order they were added; separate queues run side by side.
    /// </summary>
    public class QueueManager : Singleton
    {
        public readonly TaskQueue DefaultQueue = new TaskQueue();

        private readonly List<TaskQueue> queues_ = new List<TaskQueue>();
        private UnityEvent unityEvent_;

        public QueueManager()
        {
            queues_.Add(DefaultQueue);
        }

        public override void Init()
        {
            SingletonManager.Get(out unityEvent_);
            unityEvent_.Subscribe(UnityEventType.Update, Pump);
        }

        public TaskQueue AddUnityThreadQueue()
        {
            TaskQueue queue = new TaskQueue();
            queues_.Add(queue);
            return queue;
        }

        public void AddTask(Action action, TaskQueue queue = null)
        {
            AddTask(new ActionTask(action), queue);
        }

        /// <summary>
        /// Without a queue the task goes to the DefaultQueue.
        /// </summary>
        public void AddTask(ITask task, TaskQueue queue = null)
        {
            (queue ?? DefaultQueue).Add(task);
        }

        public override void Dispose()
        {
            if (unityEvent_ != null)
            {
                unityEvent_.Unsubscribe(UnityEventType.Update, Pump);
            }
            foreach (TaskQueue queue in queues_)
            {
                queue.Clear();
            }
            queues_.Clear();
        }

        private void Pump()
        {
            // By index: a task may add a queue while the queues are pumped.
            for (int i = 0; i < queues_.Count; ++i)
            {
                queues_[i].Pump();
            }
        }

        /// <summary>
        /// A plain method queued as a task: it completes as soon as it returns.
        /// </summary>
        private class ActionTask : ProgressableTask
        {
            private readonly Action action_;

            public ActionTask(Action action)
            {
                action_ = action;
            }

            public override void Start()
            {
                action_();
                Complete();
            }
        }
    }
}
