using System;
using System.Collections.Generic;
using System.Threading;

namespace TelnoFen
{
    /// <summary>
    /// Hands out a bounded number of worker-thread slots. Start runs an action on a new thread of
    /// its own; the slot stays reserved until Release, which may come from the running action.
    /// </summary>
    public class ThreadManager : Singleton
    {
        /// <summary>
        /// Profiling switch read by the voxel loaders.
        /// </summary>
        public static bool profilerMode;

        /// <summary>
        /// Number of slots: one per processor, at least two.
        /// </summary>
        public readonly int TotalCount = Math.Max(2, Environment.ProcessorCount);

        /// <summary>
        /// Objects that declare work in progress outside the threads (SetEnable(owner, true)).
        /// </summary>
        public readonly Owners inProgressBy = new Owners();

        private readonly HashSet<ThreadHolder> reserved_ = new HashSet<ThreadHolder>();
        private int running_;

        /// <summary>
        /// True while a started action runs or an owner has declared work.
        /// </summary>
        public bool InProgress
        {
            get { return Volatile.Read(ref running_) > 0 || inProgressBy.Any; }
        }

        public bool TryReserve(out ThreadHolder holder)
        {
            return TryReserve(out holder, false);
        }

        /// <summary>
        /// With force a slot is given even when all TotalCount slots are taken.
        /// </summary>
        public bool TryReserve(out ThreadHolder holder, bool force)
        {
            lock (reserved_)
            {
                if (reserved_.Count >= TotalCount && !force)
                {
                    holder = null;
                    return false;
                }
                holder = new ThreadHolder();
                reserved_.Add(holder);
                return true;
            }
        }

        /// <summary>
        /// Runs the action on a new thread named name; background threads don't keep the process
        /// alive. An exception of the action is logged.
        /// </summary>
        public void Start(ThreadHolder holder, Action action, bool background, string name)
        {
            Interlocked.Increment(ref running_);
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
                finally
                {
                    Interlocked.Decrement(ref running_);
                }
            });
            thread.IsBackground = background;
            thread.Name = name;
            thread.Start();
        }

        public void Release(ThreadHolder holder)
        {
            lock (reserved_)
            {
                reserved_.Remove(holder);
            }
        }

        /// <summary>
        /// Frees every slot without waiting for the running actions.
        /// </summary>
        public void ReleaseAll()
        {
            lock (reserved_)
            {
                reserved_.Clear();
            }
        }

        public override void Dispose()
        {
            ReleaseAll();
            inProgressBy.Clear();
        }

        public class Owners
        {
            private readonly HashSet<object> owners_ = new HashSet<object>();

            public bool Any
            {
                get { lock (owners_) return owners_.Count > 0; }
            }

            public void SetEnable(object owner, bool enable)
            {
                lock (owners_)
                {
                    if (enable)
                    {
                        owners_.Add(owner);
                    }
                    else
                    {
                        owners_.Remove(owner);
                    }
                }
            }

            internal void Clear()
            {
                lock (owners_)
                {
                    owners_.Clear();
                }
            }
        }
    }
}
