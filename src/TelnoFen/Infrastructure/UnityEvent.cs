using System;
using System.Collections.Generic;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Per-frame and application events for code that is not a MonoBehaviour. A handler is kept
    /// once per event type; a second Subscribe of the same handler is ignored.
    /// </summary>
    public class UnityEvent : Singleton
    {
        /// <summary>
        /// True while the application is paused; set before ApplicationPause is raised.
        /// </summary>
        public bool Paused;

        private readonly Dictionary<UnityEventType, List<Action>> handlers_ = new Dictionary<UnityEventType, List<Action>>();

        public void Subscribe(UnityEventType type, Action handler)
        {
            List<Action> list;
            if (!handlers_.TryGetValue(type, out list))
            {
                list = new List<Action>();
                handlers_[type] = list;
            }
            if (!list.Contains(handler))
            {
                list.Add(handler);
            }
        }

        public void Unsubscribe(UnityEventType type, Action handler)
        {
            List<Action> list;
            if (handlers_.TryGetValue(type, out list))
            {
                list.Remove(handler);
            }
        }

        /// <summary>
        /// Calls the handlers subscribed when the event starts, so they may subscribe and
        /// unsubscribe while it runs.
        /// </summary>
        protected void Raise(UnityEventType type)
        {
            List<Action> list;
            if (handlers_.TryGetValue(type, out list) && list.Count > 0)
            {
                foreach (Action handler in list.ToArray())
                {
                    handler();
                }
            }
        }

        public override void Dispose()
        {
            handlers_.Clear();
        }
    }
}
