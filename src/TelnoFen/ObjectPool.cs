using System;
using System.Collections.Generic;

namespace TelnoFen
{
    /// <summary>
    /// Every ObjectPool&lt;T&gt; and ThreadObjectPool&lt;T&gt; made so far, so they can be emptied together.
    /// </summary>
    public static class ObjectPool
    {
        private static readonly List<Action> clears_ = new List<Action>();

        internal static void Register(Action clear)
        {
            lock (clears_)
            {
                clears_.Add(clear);
            }
        }

        /// <summary>
        /// Empties every pool: objects released before this call are never handed out again.
        /// </summary>
        public static void ClearAll()
        {
            Action[] clears;
            lock (clears_)
            {
                clears = clears_.ToArray();
            }
            foreach (Action clear in clears)
            {
                clear();
            }
        }
    }
}
